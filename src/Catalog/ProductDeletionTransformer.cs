/*
 * Turns incoming deletion records into the catalog products and variations to delete, working
 * through the records in chunks. For each chunk it resolves every record's code as both a product
 * code and a variation code, then loads the matching catalog entries in the import language. It
 * also picks up any product whose variations are all being deleted in that same chunk. Each record
 * then yields at most one item, and a product match takes precedence over a variation match.
 * Transform stores the profiling item and language selector in fields that the lazily run chunk
 * code reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class ProductDeletionTransformer<TProductDeletionDto, TProduct, TVariant> : ITransformer<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : ProductContent
        where TVariant : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IRelationRepository _relationRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IPipelineSettings _pipelineSettings;
        /// <summary>
        /// Both fields are set by each Transform call and read by TransformChunk while the returned
        /// sequence is enumerated. A second Transform on the same instance before that enumeration
        /// ends swaps in its own values.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private LanguageSelector _languageSelector;

        public ProductDeletionTransformer(IContentRepository contentRepository,
            ReferenceConverter referenceConverter,
            IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver,
            IRelationRepository relationRepository,
            LanguageSelectorFactory languageSelectorFactory,
            IPipelineSettings pipelineSettings)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ??
                                     throw new ArgumentNullException(nameof(variationCodeResolver));
            _relationRepository = relationRepository ?? throw new ArgumentNullException(nameof(relationRepository));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
        }

        /// <summary>
        /// This is zero unless a subclass overrides it, and any value of zero or below falls back
        /// to the pipeline paging size.
        /// </summary>
        protected virtual int PagingSize { get; }

        public IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>> Transform(ImportContext context, IEnumerable<TProductDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;
            _languageSelector = _languageSelectorFactory.Create(context.Language);
            // An override returning 50 gives 50 even when the pipeline setting is 200, while an
            // override returning 0 gives 200.
            var size = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            // Nothing here runs until the result is enumerated, because SelectMany calls
            // TransformChunk one chunk at a time; the null check above fires at once.
            return items.ToChunks(size).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>> TransformChunk(IReadOnlyCollection<TProductDeletionDto> deletions)
        {
            var contentReferences = _profilingItem.Monitor(() => GetContentReferences(deletions));
            // Distinct drops a reference reached twice, by both resolvers or by repeated records,
            // so each entry is loaded once.
            var entries = _profilingItem.Monitor(() => _contentRepository.GetItems(contentReferences.Distinct(), _languageSelector.Language).ToArray());
            // Entries that are neither TProduct nor TVariant are dropped here.
            var products = entries.OfType<TProduct>().ToArray();
            var variations = entries.OfType<TVariant>().ToArray();
            // This maps each variation that completes a product's deletion to the products that go
            // with it.
            var productsToDeleteBasedOnVariations = _profilingItem.Monitor(() => ProductsToDeleteBasedOnVariations(variations));
            // Products found through their variations are loaded and added to those named
            // directly, so the same product may now appear twice.
            products = products.Concat(LoadAllProducts(productsToDeleteBasedOnVariations)).ToArray();
            // Keeping one product per code stops ToDictionary from throwing when a product was
            // both named directly and found through its variations.
            var productsByCode = products.Distinct(x => x.Code).ToDictionary(x => x.Code);
            var variationsByCode = variations.ToDictionary(x => x.Code);
            // A record that matches neither lookup yields nothing.
            foreach (var deletion in deletions)
            {
                // A product match wins, so a code that resolves to both a product and a variation
                // is handled only as a product.
                var productResult = GetTransformedItemForProduct(deletion, productsByCode);
                if (productResult != null)
                {
                    yield return productResult;
                    continue;
                }

                var variationResult = GetTransformedItemForVariation(
                    deletion,
                    variationsByCode,
                    productsToDeleteBasedOnVariations,
                    productsByCode);

                if (variationResult != null)
                {
                    yield return variationResult;
                }
            }
        }

        /// <summary>
        /// Flattens the product lists from the variation map and loads those products in the import
        /// language, dropping anything that is not a TProduct.
        /// </summary>
        private IEnumerable<TProduct> LoadAllProducts(Dictionary<ContentReference, List<ContentReference>> productsToDeleteBasedOnVariations)
        {
            var productReferences = productsToDeleteBasedOnVariations.SelectMany(x => x.Value);
            return _contentRepository.GetItems(productReferences, _languageSelector.Language).OfType<TProduct>();
        }

        /// <summary>
        /// Each code is tried twice, once through the product code resolver and once through the
        /// variation code resolver. The references keep record order and may repeat.
        /// </summary>
        private List<ContentReference> GetContentReferences(IEnumerable<TProductDeletionDto> deletions)
        {
            var contentReferences = new List<ContentReference>();
            foreach (var code in deletions.Select(x => x.Code))
            {
                ResolveContentReferences(contentReferences, _productCodeResolver.ResolveCode(code));
                ResolveContentReferences(contentReferences, _variationCodeResolver.ResolveCode(code));
            }
            return contentReferences;
        }

        private void ResolveContentReferences(ICollection<ContentReference> contentReferences, string code)
        {
            var contentReference = _referenceConverter.GetContentLink(code);

            // Codes the converter cannot find give a null or empty reference and are skipped, so
            // unknown codes add nothing.
            if (ContentReference.IsNullOrEmpty(contentReference))
            {
                return;
            }

            contentReferences.Add(contentReference);
        }

        /// <summary>
        /// Finds products whose every variation is in this chunk and files each product under the
        /// last of its variations. For example, product P has variations V1 and V2: with both in
        /// the chunk, P is filed under V2, and with only V1, P is left alone. Variations deleted in
        /// a different chunk do not count toward this.
        /// </summary>
        private Dictionary<ContentReference, List<ContentReference>> ProductsToDeleteBasedOnVariations(IReadOnlyCollection<TVariant> variations)
        {
            var contentReferenceEqualityComparer = new ContentReferenceEqualityComparer();
            var productsToDelete = new Dictionary<ContentReference, List<ContentReference>>();
            var groupedRelations = GetAllRelationsIncludingSiblingRelationsFromVariations(variations).ToArray().GroupBy(relation => relation.Parent);

            var variationContentReferences = variations.Select(variation => variation.ContentLink);

            foreach (var lastChildGroup in groupedRelations)
            {
                var allAreReferencedByDeletedVariations = lastChildGroup.All(relation => variationContentReferences.Contains(relation.Child, contentReferenceEqualityComparer));
                if (allAreReferencedByDeletedVariations)
                {      
                    // Last follows the order GetChildren returned, so the key is whichever
                    // variation of the group comes last there.
                    var lastChild = lastChildGroup.Last().Child;
                    var productContentReference = lastChildGroup.Key;
                    productsToDelete.AddOrInsert(lastChild, productContentReference);
                }
            }

            return productsToDelete;
        }

        /// <summary>
        /// Goes from each variation up to its parent products, removes repeated parents, then lists
        /// every variation relation of those products. The list includes variations not being
        /// deleted, which the all-deleted check above needs.
        /// </summary>
        private IEnumerable<Relation> GetAllRelationsIncludingSiblingRelationsFromVariations(IEnumerable<TVariant> variations)
        {
            return variations.SelectMany(variation => _relationRepository.GetParents<ProductVariation>(variation.ContentLink))
                .Select(relation => relation.Parent)
                .Distinct()
                .SelectMany(product => _relationRepository.GetChildren<ProductVariation>(product));
        }
    }
}
