// Stand-in for EPiServer CMS (EPiServer.Data.Identity): id of an object in the dynamic data store.
using System;

namespace EPiServer.Data
{
    public class Identity
    {
        public Identity(Guid externalId)
        {
            ExternalId = externalId;
        }

        /// <summary>
        /// Only a Guid is held; Episerver's Identity also has a numeric StoreId.
        /// </summary>
        public Guid ExternalId { get; }

        public static Identity NewIdentity()
        {
            return new Identity(Guid.NewGuid());
        }

        public override bool Equals(object obj)
        {
            return obj is Identity other && other.ExternalId == ExternalId;
        }

        public override int GetHashCode()
        {
            return ExternalId.GetHashCode();
        }

        public override string ToString()
        {
            return ExternalId.ToString();
        }
    }
}
