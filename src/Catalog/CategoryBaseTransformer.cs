/*
 * Shared logic for turning category DTOs into catalog nodes ready to save under the store's
 * catalog. Initialize must run first for a language: it builds the language selector and finds the
 * store's catalog under the catalog root, keeping both in fields. TransformCategory then reuses an
 * existing node when the lookup finds one for the category's code. Otherwise it creates a default
 * node under that catalog. Either way it wraps the node with its parent reference and record id.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public abstract class CategoryBaseTransformer<TCategoryNodeDto, TCategory>
        where TCategoryNodeDto : ICategoryNodeDto
        where TCategory : NodeContent, new()
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly ILanguageInformation _languageInformation;

        /// <summary>
        /// Both fields are unset until Initialize runs; TransformCategory reads them when creating
        /// a new node, so calling it first fails with a NullReferenceException.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private CatalogContent _catalog;

        protected CategoryBaseTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository,
            IExistingCategoryLookup<TCategory> existingContentLookup, ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory, IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver, ILanguageInformation languageInformation)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _existingContentLookup = existingContentLookup ?? throw new ArgumentNullException(nameof(existingContentLookup));
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
        }

        protected CategoryToSave<TCategory> TransformCategory(string language, TCategoryNodeDto category)
        {
            var code = _categoryCodeResolver.ResolveCode(category.RecordId);
            var existingContent = _existingContentLookup.GetExistingOrNull(language, code);
            TCategory catalogNode;

            if (existingContent != null)
            {
                // Content returned from the lookup is treated as read-only, so a writable clone is
                // edited instead.
                catalogNode = (TCategory) existingContent.CreateWritableClone();
            }
            else
            {
                // New nodes use the language given to Initialize, which may differ from the
                // language argument here.
                catalogNode = _contentRepository.GetDefault<TCategory>(_catalog.ContentLink, _languageSelector.Language);
                catalogNode.Code = code;
            }

            // Default language validation
            if (string.IsNullOrEmpty(catalogNode.Name) || language.Equals(_languageInformation.DefaultLanguage))
            {
                // The name is taken from the DTO only in the default language or when the node has
                // none yet, so a run in another language never renames an existing node. The
                // language match is an ordinal, case-sensitive comparison.
                catalogNode.Name = category.Name;
            }

            // A missing parent is passed on as an empty string rather than null.
            return new CategoryToSave<TCategory>(catalogNode, category.ParentCategory ?? string.Empty, category.RecordId);
        }

        protected void Initialize(string language)
        {
            _languageSelector = _languageSelectorFactory.Create(language);

            var rootLink = _referenceConverter.GetRootLink();
            // Picks the first root child whose name equals, case-sensitively, the code resolved
            // from the configured store id; if there is none, a plain Exception stops the run.
            _catalog = _contentRepository.GetChildren<CatalogContent>(rootLink, _languageSelector.Language)
                           .FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)))
                       ?? throw new Exception($"Category base transformer failed, missing catalog {_channelConfiguration.StoreId}.");
        }
    }
}
