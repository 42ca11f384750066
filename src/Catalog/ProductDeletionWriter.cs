/*
 * Deletes the catalog products and the variation carried by each transformed deletion item,
 * passing the items on as it goes. Nothing is deleted until the caller enumerates the result, and
 * each item is yielded only after its deletions finish inside one monitored step. Products are
 * removed before the variation, and each successful removal is written to the progress log.
 * Content that is already gone is skipped without a log entry.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Security;
using log4net;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ProductDeletionWriter<TProductDeletionDto, TProduct, TVariation> : IWriter<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILog _log;

        public ProductDeletionWriter(
            IContentRepository contentRepository,
            IStorefrontLoggerFactory loggerFactory, 
            ILogMessageBuilder logMessageBuilder)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Only the progress log is kept; the factory itself is not stored.
            _log = loggerFactory.ProgressLog;
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Write is an iterator, so this check runs on first enumeration, not when Write is
            // called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var transformedItem in transformedItems)
            {
                var entity = transformedItem.Target;
                profilingItem.MonitorStep(() =>
                {
                    foreach (var product in entity.Products)
                    {
                        // A product already removed, for example one also listed by an earlier
                        // item, throws ContentNotFoundException. The loop then moves on to the
                        // next product without logging it.
                        try
                        {
                            DeleteProduct(product);
                            _log.Info(_logMessageBuilder.Delete(product));
                        }
                        catch (ContentNotFoundException)
                        {
                            continue;
                        }
                    }

                    // A null variation means the item removes only products.
                    if (entity.Variation != null)
                    {
                        try
                        {
                            DeleteVariation(entity.Variation);
                            _log.Info(_logMessageBuilder.Delete(entity.Variation));
                        }
                        catch (ContentNotFoundException)
                        {
                        }
                    }
                });

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Passes forceDelete true and AccessLevel.NoAccess, so the removal goes ahead even when
        /// the content is referenced elsewhere, and no access rights are required. Overrides can
        /// change how a single entry is removed.
        /// </summary>
        protected virtual void DeleteVariation(TVariation variation)
        {
            _contentRepository.Delete(variation.ContentLink, true, AccessLevel.NoAccess);
        }

        /// <summary>
        /// This uses the same delete call as DeleteVariation, applied to a product.
        /// </summary>
        protected virtual void DeleteProduct(TProduct product)
        {
            _contentRepository.Delete(product.ContentLink, true, AccessLevel.NoAccess);
        }
    }
}
