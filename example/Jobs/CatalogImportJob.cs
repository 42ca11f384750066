using Prinerio.Storefront.Connector.Epi;

namespace Prinerio.Storefront.Example.Jobs
{
    // The site's scheduled job: imports the staged sets of the module "Catalog".
    public class CatalogImportJob : StorefrontJobBase
    {
        protected override string ModuleName => SiteDependencyRegistration.CatalogModuleName;
    }
}
