// Stand-in for EPiServer CMS (EPiServer.DataAbstraction.ContentTypeRepository): registers each concrete content class on first load.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.DataAbstraction
{
    public class ContentTypeRepository : IContentTypeRepository
    {
        private readonly List<ContentType> _contentTypes = new List<ContentType>();

        public ContentType Load(Type modelType)
        {
            if (modelType.IsAbstract || !typeof(IContent).IsAssignableFrom(modelType))
            {
                return null;
            }

            lock (_contentTypes)
            {
                var contentType = _contentTypes.FirstOrDefault(x => x.ModelType == modelType);
                if (contentType == null)
                {
                    // IDs run 1, 2, 3 in order of first load, so they depend on call order rather
                    // than on stored definitions.
                    contentType = new ContentType(_contentTypes.Count + 1, modelType);
                    _contentTypes.Add(contentType);
                }

                return contentType;
            }
        }

        public ContentType Load(int id)
        {
            lock (_contentTypes)
            {
                return _contentTypes.FirstOrDefault(x => x.ID == id);
            }
        }
    }
}
