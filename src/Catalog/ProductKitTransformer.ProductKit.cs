/*
 * Builds the bundle to save for one staged product kit, reusing the existing kit that has the same
 * resolved code.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public partial class ProductKitTransformer<TProductKitDto, TProductKit>
	{
		private TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>> TransformProductKit(TProductKitDto productKit, Dictionary<string, TProductKit> existingProductKits, ImportContext context)
		{
			var code = _productKitResolver.ResolveCode(productKit.ProductKitId);

			var bundle = existingProductKits.GetValueOrDefault(code);
			// An existing kit is edited through a writable clone. Otherwise a new bundle is
			// created under the catalog and given the resolved code.
			if (bundle != null)
			{
				bundle = (TProductKit)bundle.CreateWritableClone();
			}
			else
			{
				bundle = _contentRepository.GetDefault<TProductKit>(_catalog.ContentLink, _languageSelector.Language);
				bundle.Code = code;
			}

			// The name is written only when it is empty or the import is in the default language.
			// A kit named "Set" in the default language keeps that name through an import in any
			// other language.
			if (string.IsNullOrEmpty(bundle.Name) || context.Language.Equals(_languageInformation.DefaultLanguage))
			{
				bundle.Name = productKit.ProductKitName;
			}

			// The kit's groups become the bundle's entries.
			var entries = GetProductKitOptions(bundle, productKit.ProductKitGroups);

			return TransformedItem.Create(productKit, new ProductKitToSave<TProductKit>(bundle, entries));
		}
	}
}
