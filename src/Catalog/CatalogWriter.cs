/*
 * Final pipeline stage that publishes each transformed catalog and logs its progress. Write is
 * lazy: each catalog is saved only when the consumer pulls it, inside a profiling step. A save
 * message and then a done message go to the progress log before the item is yielded unchanged.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using log4net;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CatalogWriter<TStoreDto, TCatalogContent> : IWriter<TStoreDto, TCatalogContent>
        where TStoreDto : IStoreDto
        where TCatalogContent : CatalogContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILog _log;

        public CatalogWriter(IContentRepository contentRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _logMessageBuilder = logMessageBuilder;

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _log = loggerFactory.ProgressLog;
        }

        /// <summary>
        /// Because this is an iterator, the null check and all saves wait for enumeration; a caller
        /// that never enumerates the result writes nothing.
        /// </summary>
        public IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> Write(ImportContext context, IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }
            else
            {
                foreach (var transformedItem in transformedItems)
                {
                    profilingItem.MonitorStep(() =>
                    {
                        var catalogContent = transformedItem.Target;
                        SaveCatalog(catalogContent);

                        _log.Info(_logMessageBuilder.Save(catalogContent));

                        return;
                    });

                    // Logged outside the profiling step, so its time is not counted in the step.
                    _log.Info(_logMessageBuilder.Done(transformedItem.Target));

                    yield return transformedItem;
                }
            }
        }

        /// <summary>
        /// Publishes directly with AccessLevel.NoAccess, so no access right is demanded of the
        /// current user; subclasses can override this to change how a catalog is stored. Write
        /// ignores the returned reference.
        /// </summary>
        protected virtual ContentReference SaveCatalog(TCatalogContent catalogContent)
        {
            return _contentRepository.Save(catalogContent, SaveAction.Publish, AccessLevel.NoAccess);
        }
    }
}
