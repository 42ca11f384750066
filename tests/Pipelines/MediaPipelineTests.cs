/*
 * Each test starts from a site with a store, the categories Shoes and Boots below it, a product
 * with one variation in Boots and a kit in Shoes. Media documents point at an HttpListener on a
 * free loopback port. A background thread answers from _files and counts each request per file
 * name in _requests. The tests can therefore check both where media were stored and how often each
 * was downloaded. Helpers build media DTOs, load owners by code and assert the asset folder of
 * each media item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Job;
using Prinerio.Storefront.Example.Models;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Pipelines
{
    // Media pipelines of the site's module "Catalog": files served over http by a loopback server that counts requests.
    [Collection("ServiceLocator")]
    public class MediaPipelineTests : IDisposable
    {
        private readonly SiteFixture _site = new SiteFixture();
        /// <summary>
        /// Dispose closes it, which makes GetContext throw and ends the serving thread.
        /// </summary>
        private readonly HttpListener _server = new HttpListener();
        /// <summary>
        /// Bytes served per file name, filled by File(...) before a run and read by the serving
        /// thread.
        /// </summary>
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Requests per file name, counted by the serving thread; names without a file are counted
        /// as well.
        /// </summary>
        private readonly Dictionary<string, int> _requests = new Dictionary<string, int>();
        private readonly string _url;

        public MediaPipelineTests()
        {
            // Port 0 lets the OS choose a free port, which is read back, released, and then handed
            // to the HttpListener prefix.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            _server.Prefixes.Add(_url);
            _server.Start();
            // As a background thread it cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            _site.Stage(StagingType.CategoryTree, new CategoryTreeDto { Categories = new List<ICategoryNodeDto>
            {
                new CategoryNodeDto { RecordId = "c1", Name = "Shoes" }, new CategoryNodeDto { RecordId = "c2", Name = "Boots", ParentCategory = "c1" }
            } });
            // The product and its variation belong to Boots; the kit belongs to Shoes, and its one
            // group lists v1.
            _site.Stage(StagingType.Product, new ProductDto { ProductId = "p1", ProductName = "Boot", CategoryId = "c2",
                Variations = new List<IVariationDto> { new VariationDto { RecordId = "v1" } } });
            _site.Stage(StagingType.ProductKit, new ProductKitDto { ProductKitId = "k1", ProductKitName = "Kit", CategoryId = "c1",
                ProductKitGroups = new List<IProductKitGroup> { new ProductKitGroup { GroupName = "g", RecordIds = new[] { "v1" } } } });
        }

        public void Dispose()
        {
            _server.Close();
            _site.Dispose();
        }

        [Fact]
        public void Media_of_products_variations_categories_and_kits_lands_in_folders_mirroring_the_categories_linked_with_group_type_and_order()
        {
            // A localized AltText property that must end up on the stored media item.
            var alt = new PropertyDto { KeyName = "AltText", PropertyType = PropertyType.Text, Value = new LocalizedValue { ["en"] = "Side view" } };
            // b.jpg has no type and no order and reads back with an empty AssetType and SortOrder
            // 0; a.jpg keeps image, gallery and 1.
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg", "image", "gallery", 1, alt), File("b.jpg", null, "gallery")));
            _site.Stage(StagingType.VariationMedia, Media("v1", false, File("c.jpg")));
            _site.Stage(StagingType.CategoryMedia, Media("c2", false, File("d.jpg")));
            _site.Stage(StagingType.ProductKitMedia, Media("k1", false, File("e.jpg")));

            _site.RunModule();

            // Asset folders mirror the catalog: a root named after the store under global assets,
            // with Shoes and then Boots inside it.
            var shoes = Folder(Folder(Repository.GlobalAssetsLink, "store1"), "Shoes");
            var boots = Folder(shoes, "Boots");
            var product = Get<SiteProduct>("p1").CommerceMediaCollection;
            // File(x, boots) also asserts that each product media item sits in Boots, the folder
            // of the product's category.
            Assert.Equal(new[] { "a.jpg image gallery 1", "b.jpg  gallery 0" }, product.OrderBy(x => x.AssetLink.ID).Select(x => $"{File(x, boots).Name} {x.AssetType} {x.GroupName} {x.SortOrder}"));
            Assert.Equal("Side view", File(product.First(), boots).AltText);
            Assert.Equal("c.jpg", File(Get<SiteVariation>("v1").CommerceMediaCollection.Single(), boots).Name);
            Assert.Equal("d.jpg", File(Get<SiteCategory>("c2").CommerceMediaCollection.Single(), boots).Name);
            // The kit's category is Shoes, so its file lies there, and the stored bytes equal the
            // served ones.
            var kitFile = File(Get<SiteProductKit>("k1").CommerceMediaCollection.Single(), shoes);
            Assert.Equal(_files["e.jpg"], Bytes(kitFile));
        }

        [Fact]
        public void A_later_full_set_unlinks_media_missing_from_it_a_partial_set_keeps_them_and_unchanged_files_are_not_downloaded_again()
        {
            // All four files carry content identifier "1" except x.jpg, which has none.
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg", id: "1"), File("b.jpg", id: "1"), File("c.jpg", id: "1"), File("x.jpg")));
            _site.RunModule();
            var before = Files("p1");

            // Set 2 is full: b.jpg is missing from it and gets unlinked, and c.jpg's identifier
            // moves to "2", so it is fetched again. Set 3 is partial, so d.jpg is added and
            // nothing is removed.
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg", id: "1"), File("c.jpg", id: "2"), File("x.jpg")), 2);
            _site.Stage(StagingType.ProductMedia, Media("p1", true, File("d.jpg", id: "1")), 3);
            _site.RunModule();

            var media = Files("p1");
            Assert.Equal(new[] { "a.jpg", "c.jpg", "d.jpg", "x.jpg" }, media.Keys.OrderBy(x => x));
            // Nothing comes back for b.jpg's old link, so the media item itself was deleted, not
            // only its link.
            Assert.Empty(Repository.GetItems(new[] { before["b.jpg"].ContentLink }, null));
            // Without a staged content identifier a file is fetched each time but stored again only when its hash changed.
            Assert.Equal(new[] { 1, 1, 2, 1, 4 }, new[] { "a.jpg", "b.jpg", "c.jpg", "d.jpg", "x.jpg" }.Select(x => _requests[x]));
            // x.jpg was fetched again but its bytes did not change, so it keeps the same binary
            // data.
            Assert.Equal(before["x.jpg"].BinaryData.ID, media["x.jpg"].BinaryData.ID);
            // c.jpg's new identifier changed its served bytes, and the stored bytes follow.
            Assert.Equal(_files["c.jpg"], Bytes(media["c.jpg"]));
        }

        [Fact]
        public void A_staged_sort_order_past_the_end_of_the_current_media_puts_the_media_last_and_new_media_take_their_staged_place()
        {
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("chair-front.jpg", order: 0, id: "front-v1")));
            _site.RunModule();
            // In set 2 the new side view asks for place 0 and the front view for 1; the front view
            // has no type or group and reads back as "" and "default".
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("chair-side.jpg", "image", "gallery", 0, id: "side-v2"), File("chair-front.jpg", order: 1, id: "front-v1")), 2);
            _site.RunModule();

            Assert.Equal(new[] { "chair-side.jpg image gallery 0", "chair-front.jpg  default 1" }, Get<SiteProduct>("p1").CommerceMediaCollection.OrderBy(x => x.SortOrder)
                .Select(x => $"{Repository.Get<SiteMedia>(x.AssetLink).Name} {x.AssetType} {x.GroupName} {x.SortOrder}"));
            // Two module sets were processed, one for each run.
            Assert.Equal(2, _site.Container.GetInstance<IStagingMigrationService>().GetCountFromTables().TotalModuleSetsProcessed);
        }

        [Fact]
        public void The_staged_sort_orders_of_several_media_all_hold_and_the_other_media_fill_the_free_places()
        {
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg", id: "1"), File("b.jpg", id: "1"), File("c.jpg", id: "1")));
            _site.RunModule();
            // Here a asks for 2 and b for 0, and c, which has no order, takes the free place 1.
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg", order: 2, id: "1"), File("b.jpg", order: 0, id: "1"), File("c.jpg", id: "1")), 2);
            _site.RunModule();

            Assert.Equal(new[] { "b.jpg 0", "c.jpg 1", "a.jpg 2" }, Get<SiteProduct>("p1").CommerceMediaCollection.OrderBy(x => x.SortOrder)
                .Select(x => $"{Repository.Get<SiteMedia>(x.AssetLink).Name} {x.SortOrder}"));
        }

        [Fact]
        public void A_new_root_folder_made_when_the_catalogs_url_segment_no_longer_matches_takes_the_new_category_folders()
        {
            // A run with only the initial staging creates the root folder named after the store.
            _site.RunModule();
            var root = Repository.GetChildren<ContentFolder>(Repository.GlobalAssetsLink, null).Single();
            // Changing the route segment makes this root no longer match the catalog's URL
            // segment.
            root.RouteSegment = "renamed";
            Repository.Save(root, SaveAction.Publish, AccessLevel.NoAccess);
            _site.Stage(StagingType.CategoryTree, new CategoryTreeDto { Categories = new List<ICategoryNodeDto>
            {
                new CategoryNodeDto { RecordId = "c1", Name = "Shoes" }, new CategoryNodeDto { RecordId = "c2", Name = "Boots", ParentCategory = "c1" },
                new CategoryNodeDto { RecordId = "c3", Name = "Hats" }
            } }, 2);
            _site.RunModule();

            // Made once a language: the old root is still the one found by name.
            var roots = Repository.GetChildren<ContentFolder>(Repository.GlobalAssetsLink, null).ToLookup(x => x.RouteSegment, x => x.ContentLink);
            // The renamed root keeps its existing Shoes folder, while every new "store1" root
            // holds only the new Hats folder.
            Assert.Equal(new[] { "Shoes" }, Repository.GetChildren<ContentFolder>(roots["renamed"].Single(), null).Select(x => x.Name));
            Assert.NotEmpty(roots["store1"]);
            Assert.All(roots["store1"], x => Assert.Equal(new[] { "Hats" }, Repository.GetChildren<ContentFolder>(x, null).Select(y => y.Name)));
        }

        [Fact]
        public void Media_that_cannot_be_downloaded_and_media_of_unknown_owners_are_skipped()
        {
            // gone.jpg is not in _files, so the server answers 404; p9 and c9 are owners that do
            // not exist.
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg"), new MediaDto { Url = _url + "gone.jpg" }));
            _site.Stage(StagingType.ProductMedia, Media("p9", false, File("b.jpg")));
            _site.Stage(StagingType.CategoryMedia, Media("c9", false, File("c.jpg")));

            _site.RunModule();

            Assert.Equal("a.jpg", Repository.Get<SiteMedia>(Get<SiteProduct>("p1").CommerceMediaCollection.Single().AssetLink).Name);
            // gone.jpg was requested but not stored, and b.jpg and c.jpg were never requested, so
            // unknown owners are skipped before any download.
            Assert.Equal(new[] { "a.jpg", "gone.jpg" }, _requests.Keys.OrderBy(x => x));
        }

        [Fact]
        public void Media_deletions_unlink_and_delete_the_files_of_products_variations_and_categories()
        {
            _site.Stage(StagingType.ProductMedia, Media("p1", false, File("a.jpg"), File("b.jpg")));
            _site.Stage(StagingType.VariationMedia, Media("v1", false, File("c.jpg")));
            _site.Stage(StagingType.CategoryMedia, Media("c2", false, File("d.jpg"), File("e.jpg")));
            _site.RunModule();
            var links = new[] { Get<SiteProduct>("p1").CommerceMediaCollection, Get<SiteVariation>("v1").CommerceMediaCollection, Get<SiteCategory>("c2").CommerceMediaCollection }
                .SelectMany(x => x).ToDictionary(x => Repository.Get<SiteMedia>(x.AssetLink).Name, x => x.AssetLink);

            // A deletion names the owner and the media URL; the one for the unknown p9 is skipped
            // without failing the run.
            _site.Stage(StagingType.ProductMediaDeletion, new MediaDeletionDto { ParentRecordId = "p1", Url = _url + "a.jpg" }, 2);
            _site.Stage(StagingType.ProductMediaDeletion, new MediaDeletionDto { ParentRecordId = "p9", Url = _url + "x.jpg" }, 2);
            _site.Stage(StagingType.VariationMediaDeletion, new MediaDeletionDto { ParentRecordId = "v1", Url = _url + "c.jpg" }, 2);
            _site.Stage(StagingType.CategoryMediaDeletion, new MediaDeletionDto { ParentRecordId = "c2", Url = _url + "e.jpg" }, 2);
            _site.RunModule();

            Assert.Equal(links["b.jpg"], Get<SiteProduct>("p1").CommerceMediaCollection.Single().AssetLink);
            Assert.Empty(Get<SiteVariation>("v1").CommerceMediaCollection);
            Assert.Equal(links["d.jpg"], Get<SiteCategory>("c2").CommerceMediaCollection.Single().AssetLink);
            // Of the five media items only b.jpg and d.jpg still exist, so a deletion removes the
            // file as well as its link.
            Assert.Equal(new[] { "b.jpg", "d.jpg" }, Repository.GetItems(links.Values, null).Select(x => x.Name));
        }

        private Dictionary<string, SiteMedia> Files(string product) =>
            Get<SiteProduct>(product).CommerceMediaCollection.Select(x => Repository.Get<SiteMedia>(x.AssetLink)).ToDictionary(x => x.Name);

        /// <summary>
        /// Reads at most 100 bytes, which covers the two-byte files served here.
        /// </summary>
        private static byte[] Bytes(SiteMedia media) => new BinaryReader(media.BinaryData.OpenRead()).ReadBytes(100);

        private InMemoryContentRepository Repository => _site.Container.GetInstance<InMemoryContentRepository>();

        private T Get<T>(string code) where T : IContent => Repository.Get<T>(_site.Container.GetInstance<ReferenceConverter>().GetContentLink(code));

        /// <summary>
        /// Single throws unless exactly one child folder has that name.
        /// </summary>
        private ContentReference Folder(ContentReference parent, string name) => Repository.GetChildren<ContentFolder>(parent, null).Single(x => x.Name == name).ContentLink;

        /// <summary>
        /// Loads the media item of a link and asserts on the way that it is stored in the given
        /// folder.
        /// </summary>
        private SiteMedia File(CommerceMedia link, ContentReference folder)
        {
            var media = Repository.Get<SiteMedia>(link.AssetLink);
            Assert.Equal(folder, media.ParentLink);
            return media;
        }

        // Served bytes change with the content identifier.
        private MediaDto File(string name, string type = null, string group = null, int? order = null, IPropertyDto property = null, string id = null)
        {
            // For example, c.jpg with id "2" serves 'c' and '2', and without an id the second byte
            // is '0'.
            _files[name] = new[] { (byte)name[0], (byte)(id ?? "0")[0] };
            // Properties is an empty array rather than null when no property is given.
            return new MediaDto { Url = _url + name, AssetType = type, GroupName = group, SortOrder = order, Identifier = name, ContentIdentifier = id,
                Properties = property == null ? new IPropertyDto[0] : new[] { property } };
        }

        /// <summary>
        /// With partial false the document lists all of the owner's media, so a later full set
        /// unlinks the ones it leaves out.
        /// </summary>
        private static EntryMediaDto Media(string owner, bool partial, params MediaDto[] media) =>
            new EntryMediaDto { ParentRecordId = owner, IsPartial = partial, Media = media };

        private void Serve()
        {
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives and throws once the listener is
                    // closed, which ends this loop.
                    context = _server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // The path without its leading slash is the key; "/a.jpg" becomes "a.jpg".
                var name = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (_requests)
                {
                    _requests[name] = _requests.TryGetValue(name, out var count) ? count + 1 : 1;
                }

                if (_files.TryGetValue(name, out var bytes))
                {
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    // Names with no file, such as gone.jpg, get 404.
                    context.Response.StatusCode = 404;
                }

                // Closing the response sends it to the client.
                context.Response.Close();
            }
        }
    }
}
