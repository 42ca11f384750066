/*
 * Exception for a catalog that cannot be found, with the standard constructor set so callers can
 * pass a message, wrap an inner exception, or have it serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    [Serializable]
    public class CatalogNotFoundException : Exception
    {
        public CatalogNotFoundException()
        {
        }

        public CatalogNotFoundException(string message) : base(message)
        {
        }

        public CatalogNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CatalogNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
