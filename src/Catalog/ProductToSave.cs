/*
 * Carries one catalog product and its variations through import as a single unit, together with
 * the category relations to save for each. The product and variations are fixed at construction.
 * Both relation sets start empty and can be replaced afterwards through their setters.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ProductToSave<TProduct, TVariation>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly TProduct _product;
        private readonly IReadOnlyCollection<TVariation> _variations;
        private IReadOnlyCollection<NodeEntryRelation> _productCategoryRelations;
        /// <summary>
        /// Keyed by a string per variation, in whatever form the code that fills it uses. It starts
        /// as an empty dictionary, so readers can look up entries without a null check.
        /// </summary>
        private IDictionary<string, IReadOnlyCollection<NodeEntryRelation>> _variationCategoryRelations;

        public ProductToSave(TProduct product, IReadOnlyCollection<TVariation> variations)
        {
            _product = product;
            _variations = variations;
            _productCategoryRelations = new List<NodeEntryRelation>();
            _variationCategoryRelations = new Dictionary<string, IReadOnlyCollection<NodeEntryRelation>>();
        }

        public TProduct Product => _product;

        public IReadOnlyCollection<NodeEntryRelation> ProductCategoryRelations { get => _productCategoryRelations; set => _productCategoryRelations = value; }

        public IReadOnlyCollection<TVariation> Variations => _variations;

        public IDictionary<string, IReadOnlyCollection<NodeEntryRelation>> VariationCategoryRelations { get => _variationCategoryRelations; set => _variationCategoryRelations = value; }
    }
}
