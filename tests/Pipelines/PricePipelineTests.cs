/*
 * Runs staged price sets and price deletions through the Catalog module and checks what the price
 * service holds afterwards. The constructor wraps the container's IPriceDetailService in Recorder
 * and registers the wrapper in its place. The module therefore saves through it, and every saved
 * value is kept in Recorder.Prices, while List and Delete pass straight through. Tests stage JSON
 * built by Set and P, often with a later set 2, and call Run once or twice. They then read prices
 * back per entry code through Prices and compare them as "code:price" text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Job;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Pipelines
{
    // Prices and price deletions through the site's module "Catalog", on a catalog, a category and product p1 (variations v1, v2) staged in set 1.
    [Collection("ServiceLocator")]
    public class PricePipelineTests : IDisposable
    {
        /// <summary>
        /// A new fixture for each test, since xUnit builds a fresh class instance per test; Dispose
        /// releases it.
        /// </summary>
        private readonly SiteFixture _site = new SiteFixture();
        private readonly Recorder _saved;

        public PricePipelineTests()
        {
            // The inner service is resolved before the next line replaces the registration, so
            // Recorder delegates to the site's own service and not to itself.
            _saved = new Recorder(_site.Container.GetInstance<IPriceDetailService>());
            _site.Container.Configure(x => x.For<IPriceDetailService>().Use(_saved));
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            _site.Stage(StagingType.CategoryTree, new CategoryTreeDto { Categories = new List<ICategoryNodeDto> { new CategoryNodeDto { RecordId = "c1", Name = "Shirts" } } });
            _site.Stage(StagingType.Product, new ProductDto { ProductId = "p1", ProductName = "Shirt", CategoryId = "c1", Variations = new List<IVariationDto> {
                new VariationDto { RecordId = "v1" }, new VariationDto { RecordId = "v2" } } });
        }

        public void Dispose() => _site.Dispose();

        [Fact]
        public void Prices_of_a_second_set_are_added_updated_left_alone_and_deleted()
        {
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("AllCustomers", "", 10, "USD"),
                P("PriceGroup", "VIP", 8, "eur", ",\"MinQuantity\":5,\"ValidUntil\":\"2024-12-31\""), P("UserName", "bob", 7, "USD")));
            Run();

            var first = Prices("v1");
            // The AllCustomers price has an empty price code, hence the leading colon; the
            // lowercase "eur" comes back as EUR.
            Assert.Equal(new[] { ":10 USD", "VIP:8 EUR", "bob:7 USD" }, first.Select(Text));
            Assert.Equal(3, _saved.Prices.Count);
            var vip = first[1];
            // No market is staged, yet the VIP price lands in market DEFAULT; MinQuantity and
            // ValidUntil come from the extra JSON and ValidFrom from P.
            Assert.Equal(new object[] { "v1", "DEFAULT", CustomerPricing.PriceType.PriceGroup, 5m, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31) },
                new object[] { vip.CatalogKey.CatalogEntryCode, vip.MarketId.Value, vip.CustomerPricing.PriceTypeId, vip.MinQuantity, vip.ValidFrom, vip.ValidUntil });
            Assert.Equal(CustomerPricing.PriceType.UserName, first[2].CustomerPricing.PriceTypeId);

            // Cleared so that the last assertion sees only what the second run saves.
            _saved.Prices.Clear();
            // Set 2 is not partial: it raises the AllCustomers price, repeats VIP, adds Staff and
            // leaves out bob.
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("AllCustomers", "", 12, "USD"), P("PriceGroup", "VIP", 8, "EUR", ",\"MinQuantity\":5"), P("PriceGroup", "Staff", 6, "USD")), 2);
            Run();

            // bob's price is gone because the full set 2 no longer lists it.
            Assert.Equal(new[] { ":12 USD", "VIP:8 EUR", "Staff:6 USD" }, Prices("v1").Select(Text));
            // The first two keep their PriceValueIds, so the AllCustomers price was updated in
            // place rather than replaced.
            Assert.Equal(new[] { first[0].PriceValueId, first[1].PriceValueId }, Prices("v1").Take(2).Select(x => x.PriceValueId));
            // Only the new Staff price and the changed AllCustomers price are saved, in that
            // order; VIP is not saved again.
            Assert.Equal(new[] { "Staff:6 USD", ":12 USD" }, _saved.Prices.Select(Text));
        }

        [Fact]
        public void Prices_with_one_price_code_in_other_currencies_or_quantities_are_added_beside_it()
        {
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("PriceGroup", "VIP", 8, "USD")));
            // Both sets go through the single Run below.
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("PriceGroup", "VIP", 8, "USD"), P("PriceGroup", "VIP", 9, "EUR"),
                P("PriceGroup", "VIP", 7, "USD", ",\"MinQuantity\":10"), P("UserName", "VIP", 6, "USD")), 2);
            Run();

            // With the same price code, a different currency, minimum quantity or price type each
            // makes a separate price beside the first.
            Assert.Equal(new[] { "VIP:8 USD", "VIP:9 EUR", "VIP:7 USD", "VIP:6 USD" }, Prices("v1").Select(Text));
            // One save from set 1 plus three from set 2; the repeated VIP 8 USD is not saved
            // again, so 1 + 3 = 4.
            Assert.Equal(4, _saved.Prices.Count);
        }

        [Fact]
        public void Price_deletion_removes_the_staged_price_of_the_entry_and_keeps_the_others()
        {
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("AllCustomers", "", 10, "USD"), P("PriceGroup", "VIP", 8, "USD")));
            _site.Stage(StagingType.PriceSet, Set("v2", false, P("PriceGroup", "VIP", 9, "USD")));
            _site.Stage(StagingType.PriceDeletion, new PriceDeletionDto { VariationCode = "v1", PriceCode = "VIP" }, 2);
            Run();

            // The deletion matches only v1 with price code VIP: v1's AllCustomers price and v2's
            // VIP price stay.
            Assert.Equal(new[] { ":10 USD" }, Prices("v1").Select(Text));
            Assert.Equal(new[] { "VIP:9 USD" }, Prices("v2").Select(Text));
        }

        [Fact]
        public void Unknown_codes_are_skipped_an_unknown_variation_falls_back_to_the_product_and_a_partial_set_deletes_nothing()
        {
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("AllCustomers", "", 10, "USD"), P("PriceGroup", "VIP", 8, "USD")));
            // A partial set: its AllCustomers price updates v1, and VIP, which it omits, is kept.
            _site.Stage(StagingType.PriceSet, Set("v1", true, P("AllCustomers", "", 11, "USD")), 2);
            // Variation "nope" has no entry, so this set is skipped.
            _site.Stage(StagingType.PriceSet, Set("nope", false, P("AllCustomers", "", 1, "USD")), 2);
            // Written by hand because it carries ProductCode; v9 does not exist, so the price goes
            // onto product p1.
            _site.Stage(StagingType.PriceSet, "{\"ProductCode\":\"p1\",\"VariationCode\":\"v9\",\"Prices\":[" + P("AllCustomers", "", 20, "USD") + "]}", 2);
            // These two deletions name an unknown variation and an unknown price code, and remove
            // nothing.
            _site.Stage(StagingType.PriceDeletion, new PriceDeletionDto { VariationCode = "nope", PriceCode = "VIP" }, 2);
            _site.Stage(StagingType.PriceDeletion, new PriceDeletionDto { VariationCode = "v1", PriceCode = "none" }, 2);
            Run();

            Assert.Equal(new[] { ":11 USD", "VIP:8 USD" }, Prices("v1").Select(Text));
            Assert.Equal(new[] { ":20 USD" }, Prices("p1").Select(Text));
            // Two saves from set 1, then :11 on v1 and :20 on p1; the skipped set and the
            // deletions add none.
            Assert.Equal(4, _saved.Prices.Count);
        }

        [Fact]
        public void A_price_without_currency_takes_the_default_markets_currency_and_without_a_default_market_the_run_fails()
        {
            // The live market collection, kept so that it can be emptied before the second run.
            var markets = _site.Container.GetInstance<MarketService>().Markets;
            _site.Stage(StagingType.PriceSet, Set("v1", false, P("AllCustomers", "", 10, null), P("PriceGroup", "VIP", 8, "sek")));
            Run();

            // The null currency became USD, the default market's currency here, and "sek" was
            // upper-cased.
            Assert.Equal(new[] { ":10 USD", "VIP:8 SEK" }, Prices("v1").Select(Text));

            // With no markets left, the next run has no default market to take a currency from,
            // and it throws.
            markets.Clear();
            Assert.Contains("DefaultMarket", Assert.Throws<Exception>(() => Run()).Message);
        }

        /// <summary>
        /// Every run repeats the catalog, category and product steps, so p1, v1 and v2 exist when
        /// the price steps look up their codes.
        /// </summary>
        private void Run() => _site.RunModule("Catalog", "Category tree", "Products", "Prices", "Price deletions");

        /// <summary>
        /// Example: Set("v1", true, p) gives {"VariationCode":"v1","IsPartial":true,"Prices":[p]}.
        /// </summary>
        private static string Set(string variation, bool partial, params string[] prices) =>
            $"{{\"VariationCode\":\"{variation}\",\"IsPartial\":{(partial ? "true" : "false")},\"Prices\":[{string.Join(",", prices)}]}}";

        /// <summary>
        /// A null currency is written as JSON null, not as a string. The more argument is raw JSON
        /// placed after ValidFrom, so it must start with a comma.
        /// </summary>
        private static string P(string type, string code, int price, string currency, string more = "") =>
            $"{{\"PriceType\":\"{type}\",\"PriceCode\":\"{code}\",\"Price\":{price},\"Currency\":{(currency == null ? "null" : "\"" + currency + "\"")},\"ValidFrom\":\"2024-01-01\"{more}}}";

        /// <summary>
        /// Relies on UnitPrice printing as amount and currency; for example, code VIP with 8 EUR
        /// gives "VIP:8 EUR".
        /// </summary>
        private static string Text(IPriceDetailValue x) => x.CustomerPricing.PriceCode + ":" + x.UnitPrice;

        /// <summary>
        /// Ordered by PriceValueId; the tests rely on positions following the order in which prices
        /// were created.
        /// </summary>
        private IList<IPriceDetailValue> Prices(string code) =>
            _saved.List(_site.Container.GetInstance<ReferenceConverter>().GetContentLink(code)).OrderBy(x => x.PriceValueId).ToList();

        // The site's price service, noting what the writer saves.
        private sealed class Recorder : IPriceDetailService
        {
            private readonly IPriceDetailService _prices;

            public Recorder(IPriceDetailService prices) => _prices = prices;

            public List<IPriceDetailValue> Prices { get; } = new List<IPriceDetailValue>();

            public IList<IPriceDetailValue> List(ContentReference link) => _prices.List(link);

            /// <summary>
            /// Values are noted before they reach the inner service, so they are counted even if
            /// that save fails.
            /// </summary>
            public IList<IPriceDetailValue> Save(IEnumerable<IPriceDetailValue> values)
            {
                Prices.AddRange(values);
                return _prices.Save(values);
            }

            /// <summary>
            /// Deletions are not recorded; tests see them only through List.
            /// </summary>
            public void Delete(IEnumerable<long> ids) => _prices.Delete(ids);
        }
    }
}
