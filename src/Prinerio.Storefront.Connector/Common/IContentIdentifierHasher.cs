/*
 * Contract for turning a stream's content into a hash string.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Common
{
    public interface IContentIdentifierHasher
    {
        string GenerateHash(Stream stream);
    }
}
