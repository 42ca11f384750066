// Stand-in for EPiServer CMS (EPiServer.DataAbstraction.ContentType): a registered content type.
using System;

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public ContentType(int id, Type modelType)
        {
            ID = id;
            ModelType = modelType;
        }

        public int ID { get; }

        public Type ModelType { get; }
    }
}
