using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.BrickGraph
{
    /// <summary>
    /// One brick of the graph: a brick file of the scene, or a global brick known only by its
    /// resource ID (its links then come from the metadata database).
    /// </summary>
    public class BrickViewModel
    {
        /* A global brick, not loaded into the scene. */
        public BrickViewModel(ResourceID resourceId)
        {
            ResourceId = resourceId;
            IsGlobal = true;
        }

        /* A brick file of the scene. */
        public BrickViewModel(BrickFile brickFile)
        {
            BrickFile = brickFile;
            ResourceId = brickFile.ResourceID;
            IsGlobal = false;
        }

        public ResourceID ResourceId { get; private set; }

        public bool IsGlobal { get; private set; }

        /* Null for a global brick. */
        public BrickFile BrickFile { get; private set; }

        public string Name
        {
            get { return BrickFile != null ? BrickFile.Name : ResourceId.DisplayName; }
        }

        /* Bricks this brick refers to. */
        public IList<ResourceID> References { get; set; }

        /* Bricks referring to this brick. */
        public IList<ResourceID> BackReferences { get; set; }
    }
}
