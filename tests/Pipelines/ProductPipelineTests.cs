/*
 * Stages product, kit, deletion and related-product JSON, runs the Catalog module, and then checks
 * content, category relations, bundle entries and associations through the container's
 * repositories. JSON is written with single quotes, which Stage turns into double quotes before
 * staging. Every Run puts "Catalog" and "Category tree" ahead of the named steps, so the store and
 * category tree from StageCatalog are written before any product. Entries are found by code
 * through ReferenceConverter. Link gives ID 0 for a code with no entry, which Get turns into null
 * and the deletion test reads as "gone".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Tests.Job;
using Prinerio.Storefront.Example.Models;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Pipelines
{
    // Products, variations, kits, deletions and related products from staged JSON through the module "Catalog".
    [Collection("ServiceLocator")]
    public class ProductPipelineTests : IDisposable
    {
        /// <summary>
        /// Product p1 has primary category c1 and extra categories c2 and c9; c9 is absent from the
        /// staged tree. Its properties are typed and keyed by language, and IsDiscontinued is given
        /// only under 'sv'. Variation v1 carries all four options and two typed properties, while
        /// v2 has only a colour.
        /// </summary>
        private const string Shirt = "{'ProductId':'p1','ProductName':'Shirt','CategoryId':'c1','Categories':['c2','c9']," +
            "'Properties':[{'KeyName':'Brand','PropertyType':'Text','Value':{'en':'Acme'}},{'KeyName':'LaunchDate','PropertyType':'DateTime','Value':{'en':'2021-03-04'}}," +
            "{'KeyName':'IsDiscontinued','PropertyType':'YesNo','Value':{'sv':'1'}}],'Variations':[" +
            "{'RecordId':'v1','Color':'Red','Size':'M','Style':'Slim','Configuration':'A'," +
            "'Properties':[{'KeyName':'Weight','PropertyType':'Decimal','Value':{'en':'2.5'}},{'KeyName':'MinQuantity','PropertyType':'Integer','Value':{'en':3}}]}," +
            "{'RecordId':'v2','Color':'Blue'}]}";

        /// <summary>
        /// A second product, p2 in c2, whose only variation is v3.
        /// </summary>
        private const string Cap = "{'ProductId':'p2','ProductName':'Cap','CategoryId':'c2','Variations':[{'RecordId':'v3','Color':'Black'}]}";

        private readonly SiteFixture _site = new SiteFixture();

        public void Dispose() => _site.Dispose();

        [Fact]
        public void Products_with_variations_are_saved_under_their_categories_and_a_dropped_variation_is_deleted()
        {
            StageCatalog();
            Stage(StagingType.Product, Shirt);

            Run("Products");

            var product = Get<SiteProduct>("p1");
            var v1 = Get<SiteVariation>("v1");
            // Name and DisplayName both come from ProductName, and the YesNo value '1' reads as
            // true.
            Assert.Equal(new[] { "Shirt", "Shirt", "Acme", "2021-03-04", "True" },
                new[] { product.Name, product.DisplayName, product.Brand, product.LaunchDate.ToString("yyyy-MM-dd"), product.IsDiscontinued.ToString() });
            // A variation's name joins the product name and its option values with spaces: Shirt,
            // Red, M, Slim and A give "Shirt Red M Slim A".
            Assert.Equal(new[] { "Shirt Red M Slim A", "Shirt Red M Slim A", "Red", "M", "Slim", "A" },
                new[] { v1.Name, v1.DisplayName, v1.Color, v1.Size, v1.Style, v1.Configuration });
            // The Decimal value arrives as the string '2.5' and the Integer as the number 3; both
            // end up in typed properties.
            Assert.Equal((2.5m, 3), (v1.Weight, v1.MinQuantity));
            // Options that v2 lacks are left out of its name rather than leaving blanks.
            Assert.Equal("Shirt Blue", Get<SiteVariation>("v2").Name);
            foreach (var code in new[] { "p1", "v1", "v2" })
            {
                // The product and both variations sit under the primary category c1; c2 adds a
                // non-primary relation and c9 adds none.
                Assert.Equal(Link("c1"), Get<IContent>(code).ParentLink);
                Assert.Equal(new[] { "c1 True", "c2 False" }, Parents<NodeEntryRelation>(code).Select(x => Code(x.Parent) + " " + x.IsPrimary).OrderBy(x => x));
            }
            var finder = _site.Container.GetInstance<ProductVariationFinder>();
            // Variations come back in staged order.
            Assert.Equal(new[] { Link("v1"), Link("v2") }, finder.GetVariations(product));

            // Set 2 renames the product and drops v2 from the variation list; replacing the quoted
            // 'Shirt' touches only ProductName.
            Stage(StagingType.Product, Shirt.Replace("'Shirt'", "'Tee'").Replace(",{'RecordId':'v2','Color':'Blue'}", ""), 2);
            Run("Products");

            Assert.Equal("Tee", Get<SiteProduct>("p1").Name);
            // v2 is deleted because the product in set 2 no longer lists it.
            Assert.Null(Get<SiteVariation>("v2"));
            Assert.Equal(new[] { Link("v1") }, finder.GetVariations(product));
        }

        [Fact]
        public void Deletions_remove_products_and_variations_and_a_product_goes_with_its_last_variation()
        {
            // p3 has no variations; set 2 then stages deletions for v2, v3, p3 and the unknown
            // code zz.
            StageProducts("{'ProductId':'p3','ProductName':'Hat','CategoryId':'c1'}");
            foreach (var code in new[] { "v2", "v3", "p3", "zz" })
            {
                Stage(StagingType.ProductDeletion, "{'Code':'" + code + "'}", 2);
            }

            Run("Products", "Product deletions");

            // p2 went with v3, its last variation, and p3 was deleted by code; zz matched nothing
            // and did not stop the run.
            Assert.Equal(new[] { "p1", "v1" }, new[] { "p1", "p2", "p3", "v1", "v2", "v3" }.Where(x => Link(x).ID != 0));
        }

        [Fact]
        public void Product_kits_are_bundles_of_their_groups_variations_with_display_name_matrix_categories_and_properties()
        {
            // Kit k1 has primary category c2 and extra category c1, with groups Shirt (v1, v2) and
            // Cap (v3).
            StageProducts("{'ProductKitId':'k1','ProductKitName':'Outfit','CategoryId':'c2','Categories':['c1']," +
                "'Properties':[{'KeyName':'Description','PropertyType':'Text','Value':{'en':'Two pieces'}}]," +
                "'ProductKitGroups':[{'GroupName':'Shirt','RecordIds':['v1','v2']},{'GroupName':'Cap','RecordIds':['v3']}]}", StagingType.ProductKit);

            Run("Products", "Product kits");

            var kit = Get<SiteProductKit>("k1");
            // The map JSON keeps the groups in staged order, each with its variation codes.
            Assert.Equal(new[] { "Outfit", "Outfit", "Two pieces", "{\"Shirt\":[\"v1\",\"v2\"],\"Cap\":[\"v3\"]}" },
                new[] { kit.Name, kit.DisplayName, kit.Description, kit.ProductKitToVariationMapJson });
            Assert.Equal(Link("c2"), kit.ParentLink);
            // The primary flag follows CategoryId, not the order of the category lists.
            Assert.Equal(new[] { "c1 False", "c2 True" }, Parents<NodeEntryRelation>("k1").Select(x => Code(x.Parent) + " " + x.IsPrimary).OrderBy(x => x));
            // Bundle entries follow group and variation order and carry their group name.
            Assert.Equal(new[] { "Shirt v1", "Shirt v2", "Cap v3" },
                _site.Container.GetInstance<IRelationRepository>().GetChildren<BundleEntry>(kit.ContentLink).Select(x => x.GroupName + " " + Code(x.Child)));
        }

        [Fact]
        public void Related_products_replace_the_entrys_associations()
        {
            // Set 1 relates p1 to p2 and v3; set 2 relates it to v3 and v2.
            StageProducts("{'RecordId':'p1','ProductRelations':[{'RelatedProductRecordId':'p2'},{'RelatedProductRecordId':'v3'}]}", StagingType.RelatedProduct);
            Stage(StagingType.RelatedProduct, "{'RecordId':'p1','ProductRelations':[{'RelatedProductRecordId':'v3'},{'RelatedProductRecordId':'v2'}]}", 2);

            Run("Products", "Related products");

            // p2 is gone, so set 2's relations replace those of set 1 rather than adding to them;
            // the result is sorted because the order is not fixed.
            Assert.Equal(new[] { "v2", "v3" }, _site.Container.GetInstance<IAssociationRepository>().GetAssociations(Link("p1")).Select(x => Code(x.Target)).OrderBy(x => x));
        }

        [Fact]
        public void Missing_catalog_fails_missing_category_leaves_the_product_in_the_catalog_unknown_ids_are_skipped_and_an_unknown_kit_variation_fails()
        {
            Stage(StagingType.Product, "{'ProductId':'p4','ProductName':'Sock','CategoryId':'c9','Variations':[{'RecordId':'v4'}]}");
            // No store or category tree is staged yet, so the Products step throws.
            Assert.Contains("missing catalog store1", Assert.Throws<Exception>(() => Run("Products")).Message);

            StageCatalog(); // set 1 completed: it runs again, now with its catalog
            // Source zz has no entry, so this relation document is skipped.
            Stage(StagingType.RelatedProduct, "{'RecordId':'zz','ProductRelations':[{'RelatedProductRecordId':'p4'}]}");
            // Target zz is skipped and v4 is kept, so p4 gets a single association.
            Stage(StagingType.RelatedProduct, "{'RecordId':'p4','ProductRelations':[{'RelatedProductRecordId':'zz'},{'RelatedProductRecordId':'v4'}]}");
            Run("Products", "Related products");

            var repository = _site.Container.GetInstance<IContentRepository>();
            // c9 is not in the tree, so p4 is placed directly under the catalog.
            Assert.IsType<CatalogContent>(repository.Get<IContent>(Get<SiteProduct>("p4").ParentLink));
            // Neither p4 nor v4 gets a category relation.
            Assert.Empty(Parents<NodeEntryRelation>("p4").Concat(Parents<NodeEntryRelation>("v4")));
            Assert.Equal(new[] { Link("v4") }, _site.Container.GetInstance<IAssociationRepository>().GetAssociations(Link("p4")).Select(x => x.Target));

            Stage(StagingType.ProductKit, "{'ProductKitId':'k1','ProductKitName':'Kit','ProductKitGroups':[{'GroupName':'G','RecordIds':['v4','v9']}]}", 2);
            // v9 has no entry, so the kit step throws and names it.
            Assert.Contains("Variation v9 was missing", Assert.Throws<InvalidOperationException>(() => Run("Product kits")).Message);
            // The failing kit is not created.
            Assert.Equal(0, Link("k1").ID);
        }

        /// <summary>
        /// Every apostrophe becomes a double quote, so staged values cannot contain one.
        /// </summary>
        private void Stage(StagingType type, string json, int set = 1) => _site.Stage(type, json.Replace('\'', '"'), set);

        private void StageCatalog()
        {
            Stage(StagingType.Store, "{'StoreId':'store1'}");
            // c2 is a child of c1.
            Stage(StagingType.CategoryTree, "{'Categories':[{'RecordId':'c1','Name':'Shirts'},{'RecordId':'c2','Name':'Sale','ParentCategory':'c1'}]}");
        }

        // The catalog, its category tree, the shirt and the cap, and one more document, in set 1.
        private void StageProducts(string json, StagingType type = StagingType.Product)
        {
            StageCatalog();
            Stage(StagingType.Product, Shirt);
            Stage(StagingType.Product, Cap);
            Stage(type, json);
        }

        private void Run(params string[] steps) => _site.RunModule(new[] { "Catalog", "Category tree" }.Concat(steps).ToArray());

        private ContentReference Link(string code) => _site.Container.GetInstance<ReferenceConverter>().GetContentLink(code);

        private string Code(ContentReference link) => _site.Container.GetInstance<ReferenceConverter>().GetCode(link);

        /// <summary>
        /// Returns default(T), null for the classes used here, instead of calling Get with a code
        /// that has no entry.
        /// </summary>
        private T Get<T>(string code) where T : IContent => Link(code).ID == 0 ? default(T) : _site.Container.GetInstance<IContentRepository>().Get<T>(Link(code));

        /// <summary>
        /// Relations in which the entry is the child, filtered to type T.
        /// </summary>
        private IEnumerable<T> Parents<T>(string code) where T : Relation => _site.Container.GetInstance<IRelationRepository>().GetParents<T>(Link(code));
    }
}
