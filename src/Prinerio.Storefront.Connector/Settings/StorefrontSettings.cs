/*
 * Reads appSettings on each property access and caches nothing, so a missing key throws only when
 * the property using it is read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Settings
{
    // The host's appSettings: Storefront:StoreId, Storefront:Languages (comma-separated, the first is the default)
    // and Storefront:PagingSize.
    public class StorefrontSettings : IPipelineSettings, IChannelConfiguration, ILanguageInformation
    {
        /// <summary>
        /// Parsed with the invariant culture; a non-numeric value makes int.Parse throw
        /// FormatException.
        /// </summary>
        public int PagingSize => int.Parse(Get("Storefront:PagingSize"), CultureInfo.InvariantCulture);

        public string StoreId => Get("Storefront:StoreId");

        /// <summary>
        /// Split on commas and trimmed, with blank entries dropped, e.g. "en, ,de," gives en and
        /// de.
        /// </summary>
        public IReadOnlyCollection<string> Languages => Get("Storefront:Languages")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => x.Length > 0)
            .ToArray();

        /// <summary>
        /// Throws when no entry survives, e.g. a value made only of commas and spaces.
        /// </summary>
        public string DefaultLanguage => Languages.FirstOrDefault()
            ?? throw new ConfigurationErrorsException("The appSetting Storefront:Languages names no language.");

        private static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key]
                ?? throw new ConfigurationErrorsException($"The appSetting {key} is missing.");
        }
    }
}
