/*
 * Wraps the StructureMap configuration expression that module registrations receive; construction
 * throws ArgumentNullException for a null expression.
 */
using System;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class RegistrationContext
    {
        public RegistrationContext(ConfigurationExpression configurationExpression)
        {
            ConfigurationExpression = configurationExpression ?? throw new ArgumentNullException(nameof(configurationExpression));
        }

        public ConfigurationExpression ConfigurationExpression { get; }
    }
}
