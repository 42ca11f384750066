// Stand-in for EPiServer CMS (EPiServer.DataAbstraction.IContentTypeRepository): finds content types by model type.
using System;

namespace EPiServer.DataAbstraction
{
    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
    }
}
