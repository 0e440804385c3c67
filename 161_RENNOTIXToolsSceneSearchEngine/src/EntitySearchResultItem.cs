/*
 * Holds one entity matched by a scene search: its ID, path, type, scene and storage resources, the
 * field values extracted while matching, and any error text. The constructor sets every value
 * once, and the public setters are private, so an item is only read after it is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Resource;


namespace RENNOTIX.Tools.SceneSearchEngine
{
    public sealed class EntitySearchResultItem
    {
        public EntityID EntityID { get; private set; }
        public string EntityPath { get; private set; }
        /// <summary>
        /// Returns the text after the last path separator, so a path of three segments yields only
        /// the last segment; a path with no separator is returned whole.
        /// </summary>
        public string EntityName
        {
            get
            {
                var lastSeparator = EntityPath.LastIndexOf(EntityData.EntityPathSeparator);
                if (lastSeparator < 0)
                    return EntityPath;
                return EntityPath.Substring(lastSeparator + 1);
            }
        }

        public ResourceID TypeResourceID { get; private set; }

        public ResourceID SceneResourceID { get; private set; }
        public ResourceID StoredInResourceID { get; private set; }

        private readonly List<FieldInfo> extractedValues;
        /// <summary>
        /// Each read wraps the private list in a new read-only view, so callers can see the values
        /// but cannot add or remove them.
        /// </summary>
        public IList<FieldInfo> ExtractedValues { get { return new ReadOnlyCollection<FieldInfo>(extractedValues); } }
        public string Errors { get; private set; }

        public EntitySearchResultItem(EntityID id, string path, ResourceID typeResourceID, ResourceID sceneResourceID, ResourceID storedInResourceID, IEnumerable<FieldInfo> extractedValues, string errors)
        {
            this.EntityID = id;
            this.EntityPath = path;
            this.TypeResourceID = typeResourceID;
            this.SceneResourceID = sceneResourceID;
            this.StoredInResourceID = storedInResourceID;
            this.extractedValues = new List<FieldInfo>(extractedValues);
            this.Errors = errors;
        }
    }
}
