/*
 * Plain data node for a media tree: a named item with its route segment, content link and child
 * nodes.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaHierarchyNode
    {
        public string Name { get; set; }
        public string RouteSegment { get; set; }
        public ContentReference ContentLink { get; set; }
        public List<MediaHierarchyNode> Children { get; set; }
    }
}
