namespace Prinerio.Storefront.Connector.Catalog
{
    // Parent: parents before their children; Child: children before their parents (BaseContentLoader handles these two).
    public enum SortOrder
    {
        Parent = 0,
        Ascending = Parent,
        OrdinalSort = Parent,
        Child = 1,
        ChildrenFirst = Child
    }
}
