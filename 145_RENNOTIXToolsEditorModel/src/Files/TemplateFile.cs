/*
 * Narrows what a scene file saves so that it holds a template. GetSerializableEntities walks down
 * from the root entities one level at a time, keeping a child only when ShouldSerializeThisEntity
 * accepts it. That filter reads the reading context stored by PostLoad, so PostLoad must run
 * before a save reaches an entity that cannot be wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel.Serialization;

using G2 = RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model.Files {
    /// <summary>
    /// A file type that can be used in place of <see cref="SceneFile"/> to save a template instead of a scene.
    /// </summary>
    internal class TemplateFile : SceneFile {
        private SceneReadingContext readingContext;

        internal TemplateFile(G2.ResourceID resourceID) : base(resourceID) { }

        /// <summary>
        /// A wrapped entity is kept only when it has no local storage manager. An unwrapped entity
        /// is kept unless it is an include root or is absent from the brick entities of the load.
        /// </summary>
        private bool ShouldSerializeThisEntity(EntityData e) {
            var wrapped = Util.TryWrap(e);
            if (wrapped != null) {
                return wrapped.StorageManagerLocal == null;
            } else {
                G2Debug.Assert(wrapped == null);
                var includeRoots = readingContext.Includes.Select(irc => irc.IncludeRoot);
                if (wrapped == null && includeRoots.Contains(e)) return false;
                if (wrapped == null && !readingContext.AllBrickEntities.Contains(e)) return false;
                return true;
            }
        }

        protected override List<EntityData> GetSerializableEntities() {
            //Grab the small set of entities we should serialize.
            var retval = new List<EntityData>();
            var set = RootEntities.Select(e => e.EntityData);
            while(set.Any()) {
                retval.AddRange(set);
                // A rejected child is never expanded, so its whole subtree is left out of the
                // result.
                set = set.SelectMany(e1 => e1.Children.Where(ShouldSerializeThisEntity));
            }
            return retval;
        }

        internal override void PostLoad(ReadingContext context, IDictionary<G2.ResourceID, EntityFile> allLoadedFilesMap) {
            base.PostLoad(context, allLoadedFilesMap);
            readingContext = context as SceneReadingContext;
        }
    }
}
