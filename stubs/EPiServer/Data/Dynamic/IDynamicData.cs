// Stand-in for EPiServer CMS (EPiServer.Data.Dynamic.IDynamicData): an object stored in the dynamic data store.
namespace EPiServer.Data.Dynamic
{
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }
}
