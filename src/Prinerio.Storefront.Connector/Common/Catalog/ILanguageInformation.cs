/*
 * The languages in use, as a read-only collection, and the default language.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ILanguageInformation
    {
        IReadOnlyCollection<string> Languages { get; }

        string DefaultLanguage { get; }
    }
}
