/*
 * Gives the sequence editor a track for audio events by plugging into the drag-and-drop flow of
 * EntityTrackWrapperBase. A dropped resource is accepted only when its resource info is a
 * RalbetroEventResourceHelper. The new item is created with one fixed entity type whatever the
 * resource, and then refers to a resource ID derived from the dropped one.
 */
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Misc;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    internal class AudioTrackWrapper : EntityTrackWrapperBase
    {
        public AudioTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        protected override void SetResourceProperty(Entity entity, ResourceID resource)
        {
            // The item stores the derived ID built with "wwisebank", not the dropped resource ID
            // itself.
            ResourceID nr = resource.CreateDerivedResourceID("wwisebank");
            CoreEntityCommands.SetProperty( entity, "m_RalbetroEventResource", nr );
        }

        public override string Name
        {
            get
            {
                return "Audio Track";
            }
        }

        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            var resInfo = ResourceHelperManager.Instance.GetResourceInfo(r);
            var ralbetroResInfo = resInfo as RalbetroEventResourceHelper;
            // Any other kind of resource info gives false, so the base class goes on to its entity
            // drag check.
            return ralbetroResInfo != null;
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            return new ResourceID( "[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceItem.class].entitytype" );
        }

    }
}
