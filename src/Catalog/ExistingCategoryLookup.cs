/*
 * Finds an existing category by code in a given language. On the first request for a language it
 * loads every category in that language, and later requests in that language are served from the
 * per-instance cache. Categories created after that first load are therefore not seen by this
 * instance.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Commerce.Catalog.ContentTypes;
	using EPiServer.Core;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Prinerio.Storefront.Connector.Extensions;

	public class ExistingCategoryLookup<T> : IExistingCategoryLookup<T>
		where T : NodeContent
	{
		private readonly ICategoryLoader<T> _categoryLoader;
		private readonly LanguageSelectorFactory _languageSelectorFactory;
		/// <summary>
		/// Outer keys use the default case-sensitive string comparison, so "en" and "EN" are loaded
		/// separately; inner maps are keyed by code ignoring case.
		/// </summary>
		private readonly IDictionary<string, IDictionary<string, T>> _cultureToCategoriesMap =
			new Dictionary<string, IDictionary<string, T>>();

		public ExistingCategoryLookup(ICategoryLoader<T> categoryLoader, LanguageSelectorFactory languageSelectorFactory)
		{
			if (categoryLoader == null)
			{
				throw new ArgumentNullException(nameof(categoryLoader));
			}

			if (languageSelectorFactory == null)
			{
				throw new ArgumentNullException(nameof(languageSelectorFactory));
			}

			_categoryLoader = categoryLoader;
			_languageSelectorFactory = languageSelectorFactory;
		}

		public T GetExistingOrNull(string language, string code)
		{
			if (language == null)
			{
				throw new ArgumentNullException(nameof(language));
			}

			if (code == null)
			{
				throw new ArgumentNullException(nameof(code));
			}

			return GetExistingCategories(language).GetValueOrDefault(code);
		}

		private IDictionary<string, T> GetExistingCategories(string language)
		{
			return _cultureToCategoriesMap.GetOrAdd(language, LoadAllCategoriesInternal);
		}

		private IDictionary<string, T> LoadAllCategoriesInternal(string language)
		{
			var languageSelector = _languageSelectorFactory.Create(language);
			var allCategories = _categoryLoader.LoadAll(languageSelector);
			// ToDictionary throws if two categories share a code that differs only in case, such
			// as "Shoes" and "SHOES".
			return allCategories.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
		}
	}
}
