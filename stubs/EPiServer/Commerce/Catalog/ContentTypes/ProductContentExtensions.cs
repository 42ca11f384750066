// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.ProductContentExtensions): finds a product's variants.
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public static class ProductContentExtensions
    {
        public static IEnumerable<ContentReference> GetVariants(this ProductContent productContent, IRelationRepository relationRepository)
        {
            return relationRepository.GetChildren<ProductVariation>(productContent.ContentLink).Select(x => x.Child);
        }
    }
}
