// Stand-in for EPiServer CMS/Commerce (service registration): registers every stand-in service in a StructureMap container.
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using StructureMap;

namespace EPiServer.ServiceLocation
{
    public class EPiServerStandInRegistry : Registry
    {
        public EPiServerStandInRegistry()
        {
            For<ContentTypeRepository>().Singleton();
            Forward<ContentTypeRepository, IContentTypeRepository>();
            For<InMemoryContentRepository>().Singleton();
            Forward<InMemoryContentRepository, IContentRepository>();
            Forward<InMemoryContentRepository, IContentLoader>();
            For<SiteDefinitionRepository>().Singleton();
            Forward<SiteDefinitionRepository, ISiteDefinitionRepository>();
            For<SiteDefinition>().Use(c => SiteDefinition.Current);
            For<MarketService>().Singleton();
            Forward<MarketService, IMarketService>();
            For<ReferenceConverter>().Singleton();
            For<LanguageSelectorFactory>().Singleton();
            For<IRelationRepository>().Singleton().Use<RelationRepository>();
            For<IAssociationRepository>().Singleton().Use<AssociationRepository>();
            For<IPriceDetailService>().Singleton().Use<PriceDetailService>();
            For<IBlobFactory>().Singleton().Use<BlobFactory>();
            For<DynamicDataStoreFactory>().Singleton();
        }
    }
}
