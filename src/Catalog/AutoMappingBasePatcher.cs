/*
 * Copies DTO property values onto Episerver content properties for each transformed item in an
 * import pipeline. Patch lazily walks the items, wraps each one in a profiling step and calls the
 * subclass's PatchItem with the context language. Subclasses then call Map with the DTO properties
 * and the content to write into. Map looks up the target property by key, reads the value for that
 * language and hands it to the first converter that accepts it.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public abstract class AutoMappingBasePatcher<TSource, TTarget> : IPatcher<TSource, TTarget>
    {
        /// <summary>
        /// Snapshot taken in the constructor; its order decides which converter wins in Map when
        /// several accept the same value.
        /// </summary>
        public readonly IReadOnlyCollection<IPropertyValueConverter> PropertyValueConverters;

        protected AutoMappingBasePatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
        {
            if (propertyValueConverters == null)
            {
                throw new ArgumentNullException(nameof(propertyValueConverters));
            }

            PropertyValueConverters = propertyValueConverters.ToArray();
        }

        /// <summary>
        /// Iterator method: the null check and every PatchItem call run only as the result is
        /// enumerated, one item per MoveNext, and each item is changed in place and yielded back as
        /// the same instance.
        /// </summary>
        public IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }
            else
            {
                foreach (var transformedItem in transformedItems)
                {
                    yield return profilingItem.MonitorStep(
                        () =>
                        {
                            PatchItem(transformedItem, context.Language);
                            return transformedItem;
                        });
                }
            }
        }

        protected abstract void PatchItem(TransformedItem<TSource, TTarget> item, string language);

        protected void Map(IEnumerable<Common.Catalog.IPropertyDto> properties, ContentData target, string language)
        {
            foreach (var property in properties)
            {
                var epiProperty = target.Property[property.KeyName];

                if (epiProperty == null)
                {
                    continue;
                }

                // A null value for the requested language means the property is skipped, so an
                // existing value on the target is kept rather than cleared.
                var valueToConvert = property.Value.Get(language);

                if (valueToConvert == null)
                {
                    continue;
                }

                var converter = PropertyValueConverters.FirstOrDefault(x => x.CanConvert(property.PropertyType, valueToConvert, epiProperty));

                if (converter == null)
                {
                    continue;
                }

                var value = converter.Convert(property.PropertyType, valueToConvert, epiProperty);

                target.SetValue(epiProperty.Name, value);
            }
        }
    }
}
