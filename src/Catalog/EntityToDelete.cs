/*
 * Holds a variation together with a collection of products for a deletion step; both are set once
 * in the constructor, exposed read-only, and not checked for null.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Commerce.Catalog.ContentTypes;
	using EPiServer.Core;
	using System.Collections.Generic;

	public class EntityToDelete<TProduct, TVariation>
		where TProduct : ProductContent
		where TVariation : VariationContent
	{
		private readonly IEnumerable<TProduct> _products;
		private readonly TVariation _variation;

		public EntityToDelete(IEnumerable<TProduct> products, TVariation variation)
		{
			_products = products;
			_variation = variation;
		}

		public IEnumerable<TProduct> Products => _products;

		public TVariation Variation => _variation;
	}
}
