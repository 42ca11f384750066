using System;

namespace Prinerio.Storefront.Connector.Licensing
{
    // The licence server refused the site's hostnames or could not be asked: nothing is imported.
    public class LicenseException : Exception
    {
        public LicenseException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
