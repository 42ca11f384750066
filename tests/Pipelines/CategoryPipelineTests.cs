/*
 * Each test stages documents into a fresh SiteFixture database, runs the catalog module and reads
 * the result back from the in-memory content repository. Helpers find categories by code through
 * the ReferenceConverter and list all codes through the category loader. They also build tree,
 * node and English property DTOs. A second run on a higher set number checks updates, moves and
 * deletions against what the first run stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Tests.Job;
using Prinerio.Storefront.Example.Models;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Pipelines
{
    // The catalog and category pipelines of the site's module "Catalog": staged documents, a module run, the content stored.
    [Collection("ServiceLocator")]
    public class CategoryPipelineTests : IDisposable
    {
        private readonly SiteFixture _site = new SiteFixture();

        public void Dispose() => _site.Dispose();

        private InMemoryContentRepository Repository => _site.Container.GetInstance<InMemoryContentRepository>();

        [Fact]
        public void Catalog_is_created_from_the_store_then_updated_with_other_languages()
        {
            // The store document alone creates the catalog.
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            _site.RunModule();
            var created = Catalog();

            // The language service is swapped between runs; the update replaces the default
            // language and the catalog languages rather than merging them with "en,sv".
            _site.Container.Configure(x => x.For<ILanguageInformation>().Use(new OtherLanguages { Languages = new[] { "sv", "de" } }));
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" }, 2);
            _site.RunModule();
            var updated = Catalog();

            Assert.Equal("store1 SEK en en,sv", Describe(created));
            // Same content link: the second store document updates the existing catalog instead of
            // creating another.
            Assert.Equal(created.ContentLink, updated.ContentLink);
            Assert.Equal("store1 SEK sv sv,de", Describe(updated));
        }

        [Fact]
        public void Category_tree_is_saved_then_a_smaller_tree_moves_renames_and_deletes_the_missing_children_first()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            // SortIndex arrives as long 3 and IsFeatured as YesNo "1"; on the site's category they
            // read as int 3 and true.
            var a = Node("a", "Shoes", null, Property("SortIndex", PropertyType.Integer, 3L), Property("IsFeatured", PropertyType.YesNo, "1"));
            _site.Stage(StagingType.CategoryTree, Tree(a, Node("b", "Boots", "a"), Node("c", "Winter boots", "b"), Node("d", "Hats")));
            _site.RunModule();
            var shoes = Category("a");

            // Parentless nodes go under the catalog and the others under their parent's category:
            // a and d under the catalog, b under a, c under b.
            Assert.Equal(new[] { Catalog().ContentLink, shoes.ContentLink, Category("b").ContentLink, Catalog().ContentLink },
                new[] { "a", "b", "c", "d" }.Select(x => Category(x).ParentLink));
            Assert.Equal(new object[] { "Shoes", "Shoes", 3, true }, new object[] { shoes.Name, shoes.DisplayName, shoes.SortIndex, shoes.IsFeatured });
            Assert.Equal("Winter boots", Category("c").DisplayName);

            // Set 2 keeps only a and d: a is renamed to Footwear under the same content link, d
            // moves under a, and b and c are deleted.
            _site.Stage(StagingType.CategoryTree, Tree(Node("a", "Footwear"), Node("d", "Hats", "a")), 2);
            _site.RunModule();

            Assert.Equal(shoes.ContentLink, Category("a").ContentLink);
            Assert.Equal("Footwear Footwear", Category("a").Name + " " + Category("a").DisplayName);
            Assert.Equal(shoes.ContentLink, Category("d").ParentLink);
            Assert.Equal("a,d", Codes());
        }

        [Fact]
        public void Category_node_is_saved_under_its_parent_moved_to_a_new_parent_and_deleted()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            _site.Stage(StagingType.CategoryNode, Node("n1", "Shoes"));
            // The Description property ends up as the category's text, and n2 is placed under the
            // category stored for n1.
            _site.Stage(StagingType.CategoryNode, Node("n2", "Boots", "n1", Property("Description", PropertyType.Text, "Warm")));
            _site.RunModule();
            var boots = Category("n2");

            Assert.Equal(Catalog().ContentLink, Category("n1").ParentLink);
            Assert.Equal(Category("n1").ContentLink, boots.ParentLink);
            Assert.Equal("Boots Boots Warm", $"{boots.Name} {boots.DisplayName} {boots.Description}");

            // In set 2 n2 moves under the new n3 and n1 is deleted; n2 keeps its content link and
            // survives the deletion.
            _site.Stage(StagingType.CategoryNode, Node("n3", "Footwear"), 2);
            _site.Stage(StagingType.CategoryNode, Node("n2", "Boots", "n3"), 2);
            _site.Stage(StagingType.CategoryNodeDeletion, new CategoryNodeDeletionDto { RecordId = "n1" }, 2);
            _site.RunModule();

            Assert.Equal(boots.ContentLink, Category("n2").ContentLink);
            Assert.Equal(Category("n3").ContentLink, Category("n2").ParentLink);
            Assert.Equal("n2,n3", Codes());
        }

        [Fact]
        public void Without_the_catalog_category_steps_fail()
        {
            // No store is staged, so no catalog exists.
            _site.Stage(StagingType.CategoryTree, Tree(Node("a", "Shoes")));

            // Only the named step runs: the tree writer throws a plain Exception with this
            // message, and the deletion step throws CatalogNotFoundException.
            Assert.Equal("Category tree writer failed, missing catalog store1.", Assert.Throws<Exception>(() => _site.RunModule("Category tree")).Message);
            Assert.Throws<CatalogNotFoundException>(() => _site.RunModule("Category tree deletion"));
        }

        [Fact]
        public void Orphans_unknown_deletions_and_an_empty_tree_are_skipped_but_a_node_without_its_parent_fails()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            // The orphan x, the deletion of an unknown code and the empty tree in set 2 are all
            // skipped, and the empty tree does not remove a.
            _site.Stage(StagingType.CategoryTree, Tree(Node("a", "Shoes"), Node("x", "Orphan", "gone")));
            _site.Stage(StagingType.CategoryNodeDeletion, new CategoryNodeDeletionDto { RecordId = "unknown" });
            _site.Stage(StagingType.CategoryTree, Tree(), 2);
            _site.RunModule();

            Assert.Equal("a", Codes());

            // A standalone node with a missing parent is not skipped: the whole run fails with
            // this message and nothing is added.
            _site.Stage(StagingType.CategoryNode, Node("n", "Boots", "nope"), 3);
            var missing = Assert.Throws<InvalidOperationException>(() => _site.RunModule());
            Assert.Equal("Parent category nope was missing when we tried to create category n", missing.Message);
            Assert.Equal("a", Codes());
        }

        /// <summary>
        /// Name, default currency, default language and comma-joined catalog languages, for example
        /// "store1 SEK en en,sv".
        /// </summary>
        private static string Describe(CatalogContent c) => $"{c.Name} {c.DefaultCurrency} {c.DefaultLanguage} {string.Join(",", c.CatalogLanguages)}";

        private CatalogContent Catalog() => Repository.GetChildren<CatalogContent>(Repository.CatalogRootLink, null).Single();

        private SiteCategory Category(string code) => Repository.Get<SiteCategory>(_site.Container.GetInstance<ReferenceConverter>().GetContentLink(code));

        private string Codes()
        {
            // The codes are sorted, so the comparison does not depend on load order.
            var loader = (ICategoryLoader<SiteCategory>)_site.Container.GetInstance<CategoryLoader<SiteCategory>>();
            return string.Join(",", loader.LoadAll(new LanguageSelector("en")).Select(x => x.Code).OrderBy(x => x));
        }

        private static CategoryTreeDto Tree(params CategoryNodeDto[] nodes) => new CategoryTreeDto { Categories = nodes };

        private static CategoryNodeDto Node(string id, string name, string parent = null, params PropertyDto[] properties) =>
            new CategoryNodeDto { RecordId = id, Name = name, ParentCategory = parent, Properties = properties };

        private static PropertyDto Property(string key, PropertyType type, object value) =>
            new PropertyDto { KeyName = key, PropertyType = type, Value = new LocalizedValue { ["en"] = value } };

        private class OtherLanguages : ILanguageInformation
        {
            public IReadOnlyCollection<string> Languages { get; set; }

            /// <summary>
            /// The first entry is the default, so {"sv", "de"} gives "sv".
            /// </summary>
            public string DefaultLanguage => Languages.First();
        }
    }
}
