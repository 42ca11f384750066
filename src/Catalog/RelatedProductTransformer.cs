/*
 * Turns related-product records into RelatedProductToSave items in chunks. For each chunk it first
 * resolves every record id and every related id to a catalog link in one monitored pass. It then
 * transforms each record using that shared map and drops null results. The profiling item is kept
 * in a field because the chunk work runs lazily after Transform returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using log4net;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Common.Catalog;


namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public partial class RelatedProductTransformer<TRelatedProductDto> : ITransformer<TRelatedProductDto, RelatedProductToSave>
		where TRelatedProductDto : IRelatedProductDto
	{
		private readonly ReferenceConverter _referenceConverter;
		private readonly IProductCodeResolver _productResolver;
		private readonly IVariationCodeResolver _variationResolver;
		private readonly IProductKitCodeResolver _productKitCodeResolver;
		private readonly IPipelineSettings _pipelineSettings;
		private readonly IAssociationRepository _associationRepository;
		private readonly ILog _log;

		public RelatedProductTransformer(
			ReferenceConverter referenceConverter,
			IAssociationRepository associationRepository,
			IProductCodeResolver productResolver,
			IVariationCodeResolver variationResolver,
			IProductKitCodeResolver productKitCodeResolver,
			IPipelineSettings pipelineSettings,
			IStorefrontLoggerFactory loggerFactory)
		{
			_referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
			_productResolver = productResolver ?? throw new ArgumentNullException(nameof(productResolver));
			_variationResolver = variationResolver ?? throw new ArgumentNullException(nameof(variationResolver));
			_productKitCodeResolver = productKitCodeResolver ?? throw new ArgumentNullException(nameof(productKitCodeResolver));
			_pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
			_associationRepository = associationRepository ?? throw new ArgumentNullException(nameof(associationRepository));
			if (loggerFactory == null)
			{
				throw new ArgumentNullException(nameof(loggerFactory));
			}
			_log = loggerFactory.ProgressLog;
		}

		protected virtual int PagingSize { get; private set; }

		/// <summary>
		/// Set by Transform and read when the lazy chunks are enumerated, so it holds the profiling
		/// item of the most recent Transform call.
		/// </summary>
		private IRuntimeProfilingItem _profilingItem;

		public IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> Transform(ImportContext context,
			IEnumerable<TRelatedProductDto> items, IRuntimeProfilingItem profilingItem)
		{
			_profilingItem = profilingItem;

			// A derived class can supply PagingSize; zero or less falls back to the pipeline
			// setting. For example, PagingSize 0 with a setting of 500 gives chunks of 500.
			var chunkSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
			return items
				.ToChunks(chunkSize)
				.SelectMany(TransformChunk);
		}

		private IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> TransformChunk(IReadOnlyCollection<TRelatedProductDto> relatedProductDtos)
		{
			var contentReferences = _profilingItem.Monitor(() => GetContentReferences(relatedProductDtos));

			return relatedProductDtos
				.Select(relatedProductDto => _profilingItem.MonitorStep(() => TransformRelatedProduct(relatedProductDto, contentReferences)))
				.Where(transformedRelatedProduct => transformedRelatedProduct != null);
		}

		private Dictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<TRelatedProductDto> relatedProductDtos)
		{
			var contentReferences = new Dictionary<string, ContentReference>();
			// Own ids and related ids are merged and de-duplicated. Records 1 and 2, where 1
			// relates to 2 and 3, resolve ids 1, 2 and 3 once each.
			var ids = relatedProductDtos.Select(x => x.RecordId)
				.Concat(relatedProductDtos.SelectMany(x => x.ProductRelations.Select(y => y.RelatedProductRecordId)))
				.Distinct()
				.ToList();

			foreach (var id in ids)
			{
				var reference = TryResolveContentReference(id);
				// Ids with no catalog entry are left out of the map.
				if (!reference.IsEmpty())
				{
					contentReferences.Add(id, reference);
				}
			}

			return contentReferences;
		}

		/// <summary>
		/// Tries the id as a product code, then a variation code, then a product kit code, and
		/// takes the first link with a nonzero ID. If only the variation resolver finds ID 12, that
		/// link is returned without asking the kit resolver. When all three miss, the kit lookup's
		/// link is returned.
		/// </summary>
		private ContentReference TryResolveContentReference(string id)
		{
			var reference = _referenceConverter.GetContentLink(_productResolver.ResolveCode(id));
			if (reference.ID != 0)
			{
				return reference;
			}

			reference = _referenceConverter.GetContentLink(_variationResolver.ResolveCode(id));
			if (reference.ID == 0)
			{
				reference = _referenceConverter.GetContentLink(_productKitCodeResolver.ResolveCode(id));
			}

			return reference;
		}
	}
}
