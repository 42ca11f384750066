/*
 * Registers the connector's services with StructureMap in two containers. The global container
 * gets a singleton resource resolver and log message builder, the three Storefront tools, the
 * staging visualizer factory and the key/value storage. The tools are added as several
 * IStorefrontTool implementations, which the tools controller collects. The module container gets
 * the property value converters and the catalog, folder and media loading services.
 */
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Epi.Features;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Services;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Services;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using StructureMap;

namespace Prinerio.Storefront.Connector.Epi
{
    public class ProjectDependencyRegistration : IProjectDependencyRegistration
    {
        public virtual void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            // Singleton, so the resolver's cached resource list and assembly are shared by every
            // request and by the path provider.
            configuration.For<IResourceResolver>().Singleton().Use<ResourceResolver>();
            // Add, unlike Use, keeps the earlier registrations, so GetAllInstances returns all
            // three tools.
            configuration.For<Prinerio.Storefront.Connector.Tooling.IStorefrontTool>().Add<MigrationTool>();
            configuration.For<Prinerio.Storefront.Connector.Tooling.IStorefrontTool>().Add<StagingTool>();
            configuration.For<Prinerio.Storefront.Connector.Tooling.IStorefrontTool>().Add<StagingVisualizerTool>();
            configuration.For<IStagingVisualizerFactory>().Add<StagingVisualizerFactory>();
            configuration.For<IKeyValueStorage>().Use<KeyValueStorage>();

            configuration.For<ILogMessageBuilder>().Singleton().Use<LogMessageBuilder>();
        }

        public virtual void RegisterDependenciesInModuleContainer(RegistrationContext context)
        {
            // Each Use call replaces the default IPropertyValueConverter, so resolving a single
            // converter returns the last one registered, the long converter.
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<BooleanPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<DateTimePropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<DecimalPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<IntegerPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<TextPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<LongPropertyValueConverter>();

            // The Type overloads register these services, closed over NodeContent and
            // ContentFolder.
            context.ConfigurationExpression.For(typeof(ICategoryLoader<NodeContent>)).Use(typeof(CategoryLoader<NodeContent>));
            context.ConfigurationExpression.For(typeof(IContentFolderLoader<ContentFolder>)).Use(typeof(ContentFolderLoader<ContentFolder>));
            context.ConfigurationExpression.For(typeof(IMediaHierarchyService)).Use(typeof(MediaHierarchyService));
            context.ConfigurationExpression.For(typeof(IExistingCategoryLookup<NodeContent>)).Use(typeof(ExistingCategoryLookup<NodeContent>));
            context.ConfigurationExpression.For<IProductVariationFinder>().Use<ProductVariationFinder>();
        }
    }
}
