// Stand-in for EPiServer CMS (EPiServer.Core.LanguageSelector): selects one language branch.
using System.Globalization;

namespace EPiServer.Core
{
    public class LanguageSelector : ILanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            Language = CultureInfo.GetCultureInfo(languageBranch);
        }

        public CultureInfo Language { get; }
    }
}
