/*
 * Thrown by StorefrontRunner.RunModule when Initialize has not configured the given container.
 */
using System;

namespace Prinerio.Storefront.Connector
{
    public class StorefrontNotInitializedException : Exception
    {
        public StorefrontNotInitializedException()
            : base("The Storefront runner has not been initialized with this container.")
        {
        }
    }
}
