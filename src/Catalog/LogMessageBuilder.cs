/*
 * Builds log text for catalog content that was saved, done or deleted, naming the content's type
 * and identifying it. Entries are identified by their Code and other content by its Name. The
 * reference-only delete overload prints T's name and the reference instead.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Commerce.Catalog.ContentTypes;
	using EPiServer.Core;
	using System;

	public class LogMessageBuilder: ILogMessageBuilder
	{
		public string Save(CatalogContentBase content)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			return $"Content of type [{GetTypeName(content)}] with code [{GetCode(content)}] saved";
		}

		public string Done(CatalogContentBase content)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			return $"Content of type [{GetTypeName(content)}] with code [{GetCode(content)}] done";
		}

		public string Delete(CatalogContentBase content)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			return $"Content of type [{GetTypeName(content)}] with code [{GetCode(content)}] deleted";
		}

		public string Delete<T>(ContentReference contentReference)
			where T: CatalogContentBase
		{
			if (contentReference == null)
			{
				throw new ArgumentNullException(nameof(contentReference));
			}

			return string.Format("Content of type [{0}] with Content Reference [{1}] deleted", typeof(T).Name, contentReference);
		}

		private static string GetCode(IContent contentBase)
		{
			var entryContentBase = contentBase as EntryContentBase;
			if (entryContentBase != null)
			{
				return entryContentBase.Code;
			}

			return contentBase.Name;
		}

		private static string GetTypeName(Type type)
		{
			// Reports the base type's name when there is one, so a class FooProduct deriving from
			// ProductContent is logged as ProductContent; only a type without a base falls back to
			// its own name.
			return type.BaseType?.Name ?? type.Name;
		}

		private static string GetTypeName(CatalogContentBase content)
		{
			return GetTypeName(content.GetType());
		}
	}
}
