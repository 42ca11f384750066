using System;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class RegistrationContext
    {
        public RegistrationContext(ConfigurationExpression configurationExpression, string moduleName)
        {
            ConfigurationExpression = configurationExpression ?? throw new ArgumentNullException(nameof(configurationExpression));
            ModuleName = moduleName ?? throw new ArgumentNullException(nameof(moduleName));
        }

        public ConfigurationExpression ConfigurationExpression { get; }

        public string ModuleName { get; }
    }
}
