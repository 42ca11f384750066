/*
 * Turns incoming product records into catalog products ready to save, reusing stored content where
 * a matching code already exists. Transform first resolves the target catalog and language
 * selector into fields, then lazily splits the records into chunks. Each chunk loads its stored
 * products in one batch and hands every record, with that lookup, to TransformProduct.
 * GetVariations does the same batched lookup for variation records and builds each one through
 * TransformVariation. Since Transform writes the shared fields _catalog, _languageSelector and
 * _profilingItem, the other methods depend on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Epi.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class ProductTransformer<TProductDto, TProduct, TVariation> : ITransformer<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
        where TProductDto : IProductDto
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IProductCodeResolver _productResolver;
        private readonly IVariationCodeResolver _variationResolver;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly ILanguageInformation _languageInformation;
        private readonly IVariationNameFormatter _variationNameFormatter;

        /// <summary>
        /// Set by Transform and read by the chunk and variation methods; new variations are created
        /// under this catalog's content link.
        /// </summary>
        private CatalogContent _catalog;
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;

        public ProductTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IProductCodeResolver productResolver,
            IVariationCodeResolver variationResolver,
            ICatalogCodeResolver catalogCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IPipelineSettings pipelineSettings,
            ILanguageInformation languageInformation,
             IVariationNameFormatter variationNameFormatter)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _productResolver = productResolver ?? throw new ArgumentNullException(nameof(productResolver));
            _variationResolver = variationResolver ?? throw new ArgumentNullException(nameof(variationResolver));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
            _variationNameFormatter = variationNameFormatter ?? throw new ArgumentNullException(nameof(variationNameFormatter));
        }

        /// <summary>
        /// Not assigned in this class, so it stays 0 unless a subclass overrides it, in which case
        /// the pipeline setting is used instead.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Transform(ImportContext context, IEnumerable<TProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;

            // The catalog and language lookup is done here, before the lazy chunk query below is
            // built, rather than per chunk.
            _profilingItem.Monitor(() =>
            {
                var rootLink = _referenceConverter.GetRootLink();

                _languageSelector = _languageSelectorFactory.Create(context.Language);

                // Picks the first root-level catalog whose Name equals the store's resolved code,
                // using plain string Equals, which is case-sensitive. If none matches, an
                // Exception naming the store id is thrown.
                _catalog = _contentRepository
                   .GetChildren<CatalogContent>(rootLink, _languageSelector.Language)
                   .FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(context.StoreId)))
                   ?? throw new Exception($"Product transformer failed, missing catalog {context.StoreId}.");

            });
            // Example: PagingSize 0 and a pipeline setting of 50 give chunks of 50 records; a
            // subclass returning 20 gives chunks of 20 instead.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            // Lazy: no chunk is loaded or transformed until the caller enumerates the result, and
            // enumerating it again repeats the lookups.
            return items
                .ToChunks(pagingSize)
                .SelectMany(x => TransformChunk(x, context));
        }

        private IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> TransformChunk(IReadOnlyCollection<TProductDto> products, ImportContext context)
        {
            var existingProducts = _profilingItem.Monitor(() =>
            {
                // Records whose code resolves to an empty link have no stored product yet and are
                // dropped. Distinct keeps a product listed twice in the chunk from being requested
                // twice.
                var productLinks = products
                    .Select(x => _referenceConverter.GetContentLink(_productResolver.ResolveCode(x.ProductId)))
                    .Where(link => !link.IsEmpty())
                    .Distinct();

                // Loads all stored products of the chunk in one call. The dictionary is keyed by
                // Code ignoring case, and Cast throws if a stored item is not a TProduct.
                return _contentRepository
                    .GetItems(productLinks, _languageSelector.Language)
                    .Cast<TProduct>()
                    .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            });

            // Each record is transformed only when enumerated, and all records of the chunk share
            // the same existingProducts lookup.
            return products.Select(product => _profilingItem.MonitorStep(() => TransformProduct(product, existingProducts, context)));
        }

        private IReadOnlyCollection<TVariation> GetVariations(TProductDto sourceProduct, ICollection<IVariationDto> variations, ImportContext context)
        {
            // Same pattern as the product lookup: resolve each record's code, keep only links to
            // stored variations, and fetch them in one batch.
            var variantLinks = variations
                .Select(variant => _variationResolver.ResolveCode(variant.RecordId))
                .Select(code => _referenceConverter.GetContentLink(code))
                .Where(link => !link.IsEmpty())
                .Distinct();

            var existingVariations = _contentRepository
                .GetItems(variantLinks, _languageSelector.Language)
                .Cast<TVariation>()
                .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);

            return variations.Select(variation => TransformVariation(sourceProduct, variation, existingVariations, context)).ToArray();
        }

        private TVariation TransformVariation(TProductDto sourceProduct, IVariationDto sourceVariation, IDictionary<string, TVariation> existingVariations, ImportContext context)
        {
            var code = _variationResolver.ResolveCode(sourceVariation.RecordId);

            var variation = existingVariations.GetValueOrDefault(code);
            if (variation != null)
            {
                // Loaded content is read-only, so an existing variation is cloned to a writable
                // copy before it is changed.
                variation = (TVariation)variation.CreateWritableClone();
            }
            else
            {
                // With no stored variation, a new default instance is created under the target
                // catalog in the import language and given the resolved code.
                variation = _contentRepository.GetDefault<TVariation>(_catalog.ContentLink, _languageSelector.Language);
                variation.Code = code;
            }

            // The name is written when empty or when importing the default language. For example,
            // with default language en, an import in de keeps a stored name and only fills a blank
            // one. The formatter always uses the default language.
            if (string.IsNullOrEmpty(variation.Name) || context.Language.Equals(_languageInformation.DefaultLanguage))
            {
                variation.Name = _variationNameFormatter.FormatVariationName(sourceVariation, sourceProduct, _languageInformation.DefaultLanguage);
            }

            return variation;
        }
    }
}
