using System.Collections;
using System.Reflection;
using System.Web.Caching;
using System.Web.Hosting;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Epi.Features
{
    /// <summary>
    /// Virtual path provider that serves embedded Features views ahead of files on disk. Each
    /// override asks the resource resolver first and falls back to the base provider when it finds
    /// no matching resource.
    /// </summary>
    public class StorefrontVirtualPathProvider : VirtualPathProvider
    {
        private IResourceResolver _resourceResolver;

        private IResourceResolver ResourceResolver
        {
            get
            {
                return _resourceResolver ?? (_resourceResolver = ServiceLocator.Current.GetInstance<IResourceResolver>());
            }
        }

        public override bool FileExists(string virtualPath)
        {
            return ResourceResolver.ResourceExists(virtualPath) || base.FileExists(virtualPath);
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, System.DateTime utcStart)
        {
            if (!ResourceResolver.ResourceExists(virtualPath))
            {
                return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
            }

            // Cached embedded views depend on the assembly file, so replacing that file
            // invalidates them. This reads the backing field directly, which works because the
            // ResourceExists call above has already filled it through the property.
            return new CacheDependency(Assembly.Load(_resourceResolver.AssemblyName).Location);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            if (!ResourceResolver.ResourceExists(virtualPath))
            {
                return base.GetFile(virtualPath);
            }

            // The file is read from the embedded resource even if a disk file exists at the same
            // path.
            return new StorefrontVirtualFile(virtualPath);
        }
    }
}
