// Stand-in for EPiServer CMS (EPiServer.Core.PropertyDataType): kinds of property data.
namespace EPiServer.Core
{
    /// <summary>
    /// Values 2 to 4 are absent in this stub; EPiServer's enum defines FloatNumber, PageType and
    /// PageReference there.
    /// </summary>
    public enum PropertyDataType
    {
        Boolean = 0,
        Number = 1,
        Date = 5,
        String = 6,
        LongString = 7
    }
}
