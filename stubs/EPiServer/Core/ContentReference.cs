// Stand-in for EPiServer CMS (EPiServer.Core.ContentReference): link to a content item, compared by value.
using System.Globalization;

namespace EPiServer.Core
{
    public class ContentReference
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);

        public ContentReference(int contentId)
        {
            ID = contentId;
        }

        public int ID { get; }

        public static bool IsNullOrEmpty(ContentReference contentLink)
        {
            return ReferenceEquals(contentLink, null) || contentLink.ID == 0;
        }

        /// <summary>
        /// This stub has no work IDs, so this is plain ID equality; EPiServer's Equals also
        /// compares WorkID.
        /// </summary>
        public bool CompareToIgnoreWorkID(ContentReference contentReference)
        {
            return Equals(contentReference);
        }

        public override bool Equals(object obj)
        {
            return obj is ContentReference other && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }

        public override string ToString()
        {
            return ID.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(ContentReference x, ContentReference y)
        {
            return ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);
        }

        public static bool operator !=(ContentReference x, ContentReference y)
        {
            return !(x == y);
        }
    }
}
