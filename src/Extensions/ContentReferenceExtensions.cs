/*
 * Adds an IsEmpty extension for content references that throws on a null reference and otherwise
 * defers to ContentReference.IsNullOrEmpty.
 */
using System;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Extensions
{
    public static class ContentReferenceExtensions
    {
        public static bool IsEmpty(this ContentReference contentReference)
        {
            // A null reference throws here instead of counting as empty.
            if (contentReference == null)
            {
                throw new ArgumentNullException("contentReference");
            }

            return ContentReference.IsNullOrEmpty(contentReference);
        }
    }
}
