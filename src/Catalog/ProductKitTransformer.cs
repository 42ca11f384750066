/*
 * Turns product kit DTOs into ProductKitToSave items for the import pipeline. Transform first
 * locates the target catalog under the catalog root and builds a language selector for the context
 * language. It stores these, with the profiling item, in fields that the later per-chunk and
 * per-option helpers read, so each Transform call overwrites the state used by the previous one.
 * Items are then split into chunks. For each chunk, the existing kits are batch-loaded into a
 * code-keyed dictionary before TransformProductKit runs on each DTO. GetProductKitOptions turns a
 * kit's groups of record ids into bundle entries, trying variation codes before product codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public partial class ProductKitTransformer<TProductKitDto, TProductKit> :
		ITransformer<TProductKitDto, ProductKitToSave<TProductKit>>
		where TProductKitDto : IProductKitDto
		where TProductKit : BundleContent, IBundleConfiguration
	{
		private readonly ReferenceConverter _referenceConverter;
		private readonly IContentRepository _contentRepository;
		private readonly IProductKitCodeResolver _productKitResolver;
		private readonly IVariationCodeResolver _variationResolver;
		private readonly ICatalogCodeResolver _catalogCodeResolver;
		private readonly IProductCodeResolver _productCodeResolver;
		private readonly LanguageSelectorFactory _languageSelectorFactory;
		private readonly IPipelineSettings _pipelineSettings;
		private readonly ILanguageInformation _languageInformation;
		/// <summary>
		/// These three fields are set by Transform and are only valid after it has run.
		/// TransformChunk and GetProductKitOptions depend on them.
		/// </summary>
		private CatalogContent _catalog;
		private ILanguageSelector _languageSelector;
		private IRuntimeProfilingItem _profilingItem;

		public ProductKitTransformer(ReferenceConverter referenceConverter,
			IContentRepository contentRepository,
			IProductKitCodeResolver productKitResolver,
			IVariationCodeResolver variationResolver,
			ICatalogCodeResolver catalogCodeResolver,
			IProductCodeResolver productCodeResolver,
			LanguageSelectorFactory languageSelectorFactory,
			IPipelineSettings pipelineSettings,
			ILanguageInformation languageInformation)
		{
			_referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
			_contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			_productKitResolver = productKitResolver ?? throw new ArgumentNullException(nameof(productKitResolver));
			_variationResolver = variationResolver ?? throw new ArgumentNullException(nameof(variationResolver));
			_catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
			_productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
			_languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
			_pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
			_languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
		}
		/// <summary>
		/// A derived class can override this to force a chunk size. Any value of zero or less falls
		/// back to the pipeline's PagingSize setting.
		/// </summary>
		protected virtual int PagingSize { get; private set; }

		public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Transform(ImportContext context, IEnumerable<TProductKitDto> items, IRuntimeProfilingItem profilingItem)
		{
			_profilingItem = profilingItem;
			_profilingItem.Monitor(() => {
				var rootlink = _referenceConverter.GetRootLink();
				_languageSelector = _languageSelectorFactory.Create(context.Language); 
				// The catalog is matched by an exact, case-sensitive comparison between its Name
				// and the resolved store code. If nothing matches, Transform throws before any
				// item is processed.
				_catalog = _contentRepository.GetChildren<CatalogContent>(rootlink, _languageSelector.Language).FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(context.StoreId))) ?? throw new Exception($"Product kit transformer failed, missing catalog {context.StoreId}.");
			});

			var size = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
			// SelectMany is lazy, so each chunk's repository load happens only when enumeration
			// reaches that chunk.
			return items.ToChunks(size).SelectMany(x => TransformChunk(x, context));
		}

		private IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> TransformChunk(IReadOnlyCollection<TProductKitDto> productKits, ImportContext context)
		{
			// Kit codes that do not resolve to a content link are filtered out, and duplicates are
			// removed, so new kits are simply absent from the dictionary. Keys are
			// case-insensitive. If two loaded kits share a code that differs only in case,
			// ToDictionary throws, and Cast throws if a loaded item is not TProductKit.
			var existingProductKits = _profilingItem.Monitor(() => _contentRepository
				.GetItems(productKits
						.Select(x => _productKitResolver.ResolveCode(x.ProductKitId))
						.Select(x => _referenceConverter.GetContentLink(x)).Where(link => !link.IsEmpty()).Distinct()
					, _languageSelector.Language)
				.Cast<TProductKit>()
				.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase));
			return productKits.Select(productKit =>
				_profilingItem.MonitorStep(() => TransformProductKit(productKit, existingProductKits, context)));
		}

		private IReadOnlyCollection<BundleEntry> GetProductKitOptions(TProductKit bundle, IReadOnlyCollection<IProductKitGroup> productKitGroups)
		{
			// Record ids are de-duplicated across all groups, so each is resolved once. For
			// example, groups G1 [r1, r2] and G2 [r2] resolve r1 and r2 once but produce three
			// entries: (G1, r1), (G1, r2), (G2, r2).
			var recordIdContentReferenceDic = productKitGroups.SelectMany(productKitGroup => productKitGroup.RecordIds).Distinct().ToDictionary(recordId => recordId, GetContentReference);
			// All options are loaded in one repository call and then matched by content link
			// below.
			var options = _contentRepository.GetItems(recordIdContentReferenceDic.Select(x => x.Value), _languageSelector.Language).Cast<EntryContentBase>().ToList();
			var productKitOptions = new List<BundleEntry>();
			foreach(var productKitGroup in productKitGroups)
			{
				foreach(var recordId in productKitGroup.RecordIds)
				{
					var contentReference = recordIdContentReferenceDic[recordId];
					// The match ignores the work ID because the loaded content may carry a
					// different version than the resolved link.
					var option = options.FirstOrDefault(x => x.ContentLink.CompareToIgnoreWorkID(contentReference));
					// Any record id whose content did not load fails the whole kit, not just that
					// entry.
					if(option == null)
					{
						throw new InvalidOperationException($"Variation {recordId} was missing when we tried to link it to Product Bundle {bundle.Code}");
					}
					productKitOptions.Add(new BundleEntry
					{
						GroupName = productKitGroup.GroupName,
						Child = option.ContentLink
					});
				}
			}
			return productKitOptions;
		}

		/// <summary>
		/// A record id is tried as a variation code first. Only when that yields an empty link or
		/// ID 0 is it tried as a product code, and that second link is returned without any check.
		/// </summary>
		private ContentReference GetContentReference(string recordId)
		{
			var code = _variationResolver.ResolveCode(recordId);
			var link = _referenceConverter.GetContentLink(code);
			if (!link.IsEmpty() && link.ID != 0)
				return link;

			code = _productCodeResolver.ResolveCode(recordId);
			return _referenceConverter.GetContentLink(code);
		}
	}
}
