// Stand-in for EPiServer CMS (EPiServer.Core.ILanguageSelector): the language content is read in.
using System.Globalization;

namespace EPiServer.Core
{
    public interface ILanguageSelector
    {
        CultureInfo Language { get; }
    }
}
