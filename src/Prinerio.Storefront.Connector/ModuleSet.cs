namespace Prinerio.Storefront.Connector
{
    // A complete set of staged documents ([storefront].[ModuleSets]); the module container of a run holds the current one.
    public class ModuleSet
    {
        public int Id { get; set; }

        public string Group { get; set; }

        public int Set { get; set; }
    }
}
