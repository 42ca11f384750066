/*
 * Hashes a stream from its current position to its end with SHA-256, giving 64 lowercase hex
 * characters without separators. The stream is left open.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Prinerio.Storefront.Connector.Common
{
    public class Sha256ContentIdentifierHasher : IContentIdentifierHasher
    {
        public string GenerateHash(Stream stream)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
