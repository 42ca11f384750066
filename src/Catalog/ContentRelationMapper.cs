/*
 * Works out which catalog relations of type T to add and which to delete so that a stored set
 * matches a wanted set. Content links under one parent are first wrapped as new T relations. Both
 * sides are then matched with a comparer, which by default compares parent and child while
 * ignoring work IDs. The two differences are returned together in a RelationsWrapper.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	#region Using Directives

	using EPiServer.Commerce.Catalog.Linking;
	using EPiServer.Core;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Prinerio.Storefront.Connector.Extensions;

	#endregion

	public static class ContentRelationMapper<T> where T : Relation, new()
	{
		public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<ContentReference> contentLinks, ContentReference parent)
		{
			return GetRelations(oldRelations, contentLinks, parent, DefaultCompare);
		}

		/// <summary>
		/// Each link becomes a T with the given parent as Parent and the link as Child, built once
		/// by ToArray before the diff.
		/// </summary>
		public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<ContentReference> contentLinks, ContentReference parent, Func<T, T, bool> comparer)
		{
			var relations = contentLinks.Select(v => new T
			{
				Parent = parent,
				Child = v
			}).ToArray();

			return GetRelations(oldRelations, relations, comparer);
		}

		public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<T> newRelations)
		{
			return GetRelations(oldRelations, newRelations, DefaultCompare);
		}

		public static RelationsWrapper GetRelations(IEnumerable<Relation> oldRelations, IEnumerable<T> newRelations, Func<T, T, bool> comparer)
		{
			var allRelations = newRelations.ToArray();
			// Old relations that are not of type T are filtered out here, so they are never
			// scheduled for deletion.
			var existingRelations = oldRelations.OfType<T>().ToArray();
			
			var toAdd = allRelations.Where(x => !existingRelations.Any(y => comparer(x, y))).ToArray();
			var toDelete = existingRelations.Where(x => !allRelations.Any(y => comparer(x, y))).ToArray();
			return new RelationsWrapper(toAdd, toDelete);
		}

		public static bool DefaultCompare(T x, T y)
		{
			return x.Parent.CompareToIgnoreWorkID(y.Parent) && x.Child.CompareToIgnoreWorkID(y.Child);
		}

		public static bool CompareNodeEntryRelations(NodeEntryRelation x, NodeEntryRelation y)
		{
			// Because IsPrimary is included, a relation whose only change is its primary flag
			// comes out as one delete plus one add.
			return x.Parent.CompareToIgnoreWorkID(y.Parent) && x.Child.CompareToIgnoreWorkID(y.Child) && x.IsPrimary == y.IsPrimary;
		}

		public static bool CompareBundleEntries(BundleEntry x, BundleEntry y)
		{
			return x.Parent.CompareToIgnoreWorkID(y.Parent) && x.Child.CompareToIgnoreWorkID(y.Child) && x.GroupName == y.GroupName;
		}
	}
}
