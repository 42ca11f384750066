/*
 * Exercises the category auto-mapping patcher, which copies staged property values onto same-named
 * properties of a category content type. Patch turns (key, type, language, value) tuples into a
 * category DTO. It pairs the DTO with the target category as one transformed item and runs the
 * patcher from the test container with an English context. The tests pin down which conversions
 * succeed and which entries leave a property untouched.
 */
using System;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Epi
{
    public class AutoMappingTests
    {
        /// <summary>
        /// Its property types cover the conversions under test: bool, DateTime, int, two decimals
        /// and a string.
        /// </summary>
        public class Category : NodeContent
        {
            public bool Active { get; set; }
            public DateTime Launch { get; set; }
            public int Rank { get; set; }
            public decimal Weight { get; set; }
            public decimal Volume { get; set; }
            public string Material { get; set; }
        }

        private static Category Patch(Category category, params (string key, PropertyType type, string language, object value)[] properties)
        {
            var dto = new CategoryNodeDto
            {
                Properties = properties.Select(p => new PropertyDto { KeyName = p.key, PropertyType = p.type, Value = new LocalizedValue { [p.language] = p.value } }).ToList()
            };
            var patcher = EpiContainer.Create().GetInstance<CategoryNodeAutoMappingPatcher<CategoryNodeDto, Category>>();
            var item = TransformedItem.Create(dto, new CategoryToSave<Category>(category, "", "c1"));

            // A single item goes in, so Single takes the one result, and its node is the category
            // that was passed in.
            return patcher.Patch(new ImportContext("en", "store"), new[] { item }, new ProfilingItem("patch")).Single().Target.Node;
        }

        [Fact]
        public void Staged_values_are_converted_to_the_property_types()
        {
            // Each tuple crosses types: "1" becomes true, ISO text becomes a DateTime, long 7
            // becomes int 7, "2.5" becomes 2.5m, a Long 42 becomes 42m, and an Integer 42 becomes
            // the string "42".
            var category = Patch(new Category(),
                ("Active", PropertyType.YesNo, "en", "1"),
                ("Launch", PropertyType.DateTime, "en", "2021-03-04T05:06:07"),
                ("Rank", PropertyType.Integer, "en", 7L),
                ("Weight", PropertyType.Decimal, "en", "2.5"),
                ("Volume", PropertyType.Long, "en", 42L),
                ("Material", PropertyType.Integer, "en", 42L));

            Assert.True(category.Active);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), category.Launch);
            Assert.Equal(7, category.Rank);
            Assert.Equal(2.5m, category.Weight);
            Assert.Equal(42m, category.Volume);
            Assert.Equal("42", category.Material);
        }

        [Fact]
        public void Unknown_properties_unconvertible_values_and_other_languages_are_skipped()
        {
            // The starting values make each skip visible: "Colour" has no property, "true" is not
            // read into the int, the date leaves Material alone, "no" as Text leaves the bool
            // true, and the "sv" weight is ignored under the "en" context.
            var category = Patch(new Category { Rank = 1, Material = "wool", Active = true, Weight = 3m },
                ("Colour", PropertyType.Text, "en", "red"),
                ("Rank", PropertyType.Boolean, "en", "true"),
                ("Material", PropertyType.DateTime, "en", "2021-03-04"),
                ("Active", PropertyType.Text, "en", "no"),
                ("Weight", PropertyType.Decimal, "sv", "9"));

            Assert.Equal(1, category.Rank);
            Assert.Equal("wool", category.Material);
            Assert.True(category.Active);
            Assert.Equal(3m, category.Weight);
        }
    }
}
