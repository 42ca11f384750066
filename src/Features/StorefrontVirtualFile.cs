/*
 * Virtual file whose content comes from an embedded resource. Open asks the resource resolver for
 * the stream that matches the virtual path; the resolver is fetched from the service locator on
 * first use. StorefrontVirtualPathProvider creates this file only for paths the resolver reports
 * as existing.
 */
using System.IO;
using System.Web.Hosting;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Epi.Features
{
    /// <summary>
    /// The path kept here is the one GetResource turns into a resource name.
    /// </summary>
    public class StorefrontVirtualFile : VirtualFile
    {
        private IResourceResolver _resourceResolver;
        private readonly string _virtualPath;

        public StorefrontVirtualFile(string virtualPath) : base(virtualPath)
        {
            _virtualPath = virtualPath;
        }

        private IResourceResolver ResourceResolver
        {
            get
            {
                return _resourceResolver ?? (_resourceResolver = ServiceLocator.Current.GetInstance<IResourceResolver>());
            }
        }

        public override Stream Open()
        {
            return ResourceResolver.GetResource(_virtualPath);
        }
    }
}
