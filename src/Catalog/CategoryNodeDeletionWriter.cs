/*
 * Deletes from the content repository each category reference produced by the deletion
 * transformer, and passes the item on unchanged.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryNodeDeletionWriter<TCategoryNodeDeletionDto> : IWriter<TCategoryNodeDeletionDto, ContentReference>
        where TCategoryNodeDeletionDto : ICategoryNodeDeletionDto
    {
        private readonly IContentRepository _contentRepository;

        public CategoryNodeDeletionWriter(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        /// <summary>
        /// Each deletion runs before its item is yielded. A consumer that stops enumerating early
        /// leaves the remaining references undeleted, and nothing is deleted if the result is never
        /// enumerated.
        /// </summary>
        public IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> Write(ImportContext context, IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                profilingItem.MonitorStep(() => DeleteCategory(item.Target));

                yield return item;
            }
        }

        /// <summary>
        /// This is virtual so a subclass can change how one reference is removed. The base call
        /// passes true as the force flag and AccessLevel.NoAccess as the required access level.
        /// </summary>
        protected virtual void DeleteCategory(ContentReference category)
        {
            _contentRepository.Delete(category, true, AccessLevel.NoAccess);
        }
    }
}
