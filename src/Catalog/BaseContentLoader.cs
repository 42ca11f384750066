/*
 * Base for loaders that read a content subtree from Episerver and flatten it depth-first, in
 * either parent-before-child or child-before-parent order.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;
using EPiServer;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class BaseContentLoader<T> where T : IContent
    {
        private readonly IContentLoader _contentLoader;

        public BaseContentLoader(IContentLoader contentLoader)
        {
            if (contentLoader == null)
            {
                throw new ArgumentNullException(nameof(contentLoader));
            }

            _contentLoader = contentLoader;
        }

        /// <summary>
        /// Recursive, lazy depth-first walk; each level calls GetChildren on the content loader
        /// only when it is reached. For a node A with child B, SortOrder.Parent yields A then B,
        /// and SortOrder.Child yields B then A.
        /// </summary>
        protected IEnumerable<T> GetChildren(ContentReference parentLink, ILanguageSelector languageSelector, SortOrder sortOrder)
        {
            foreach (var child in _contentLoader.GetChildren<T>(parentLink, languageSelector.Language))
            {
                if (sortOrder == SortOrder.Parent)
                {
                    yield return child;
                }

                foreach (var x in GetChildren(child.ContentLink, languageSelector, sortOrder))
                {
                    yield return x;
                }

                if (sortOrder == SortOrder.Child)
                {
                    yield return child;
                }
            }
        }
    }
}
