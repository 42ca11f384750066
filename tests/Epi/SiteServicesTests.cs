/*
 * Checks two site services resolved from the test container: the key-value storage and the finder
 * that lists a product's variations from stored relations.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Epi.Features;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Epi
{
    public class SiteServicesTests
    {
        [Fact]
        public void Key_value_storage_sets_overwrites_lists_and_clears_keys()
        {
            var storage = EpiContainer.Create().GetInstance<IKeyValueStorage>();

            storage.Set("a", "1");
            storage.Set("b", "2");
            // Setting "a" again replaces its value instead of adding a second entry, as the
            // two-key dictionary from GetAll shows.
            storage.Set("a", "3");

            Assert.Equal("3", storage.Get("a"));
            Assert.Equal(new Dictionary<string, string> { ["a"] = "3", ["b"] = "2" }, storage.GetAll());

            storage.ClearAllKeys();

            // After clearing, a missing key reads as null rather than throwing.
            Assert.Null(storage.Get("a"));
            Assert.Empty(storage.GetAll());
        }

        [Fact]
        public void Variation_finder_returns_the_products_variations_only()
        {
            var container = EpiContainer.Create();
            var repository = container.GetInstance<InMemoryContentRepository>();
            // Publishes content directly under the catalog root and returns its new reference, so
            // every item below shares one parent.
            ContentReference Save(IContent content)
            {
                content.ParentLink = repository.CatalogRootLink;
                return repository.Save(content, SaveAction.Publish, AccessLevel.NoAccess);
            }

            var product = Save(new ProductContent { Name = "p1" });
            var other = Save(new ProductContent { Name = "p2" });
            var v1 = Save(new VariationContent { Name = "v1" });
            var v2 = Save(new VariationContent { Name = "v2" });
            var v3 = Save(new VariationContent { Name = "v3" });
            // v3 belongs to the other product and must be left out; the expected order is v1, then
            // v2.
            container.GetInstance<IRelationRepository>().UpdateRelations(new Relation[]
            {
                new ProductVariation { Parent = product, Child = v1 },
                new ProductVariation { Parent = product, Child = v2 },
                new ProductVariation { Parent = other, Child = v3 }
            });

            var variations = container.GetInstance<IProductVariationFinder>().GetVariations(repository.Get<ProductContent>(product));

            Assert.Equal(new[] { v1, v2 }, variations);
        }
    }
}
