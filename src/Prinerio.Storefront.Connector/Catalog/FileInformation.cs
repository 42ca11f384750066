/*
 * Immutable upload result: the original file name, its extension, and the url from which the
 * stored copy is read back.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public class FileInformation
    {
        public FileInformation(string name, string extension, string url)
        {
            Name = name;
            Extension = extension;
            Url = url;
        }

        public string Name { get; }

        public string Extension { get; }

        public string Url { get; }
    }
}
