// Stand-in for EPiServer CMS (EPiServer.Core.LanguageSelectorFactory): creates language selectors.
namespace EPiServer.Core
{
    public class LanguageSelectorFactory
    {
        public virtual LanguageSelector Create(string language)
        {
            return new LanguageSelector(language);
        }
    }
}
