/*
 * Lets a sequence track accept drag-and-drop of camera entity references or value-source bindings
 * and turn them into active-camera items. CreateItemInfoFromDrag picks the drop effect and returns
 * an empty create-info. CanDragObjectTo then fills in its time and length. DropObject builds the
 * item inside a change bracket and an undoable command. Entity references go through CreateSource,
 * which creates a source entity and wraps it. Bindings go to the binding service's item factory.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.Editor.View.SequenceEditor.Items;

using RENNOTIX.Tools.CommandSystem;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    internal sealed class RenderDestinationTrackWrapper : TrackBase
    {
        public RenderDestinationTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {

        }

        public override string Name
        {
            get
            {
                // The name is fixed and does not depend on the wrapped entity.
                return "Active Camera";
            }
        }

        public override TrackItemCreateInfo CreateItemInfoFromDrag(DragEventArgs e)
        {
            // Entity references get a Link effect and bindings get a Copy effect; any other
            // payload yields null, so the track offers no drop.
            if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
            {
                e.Effect = DragDropEffects.Link;
                // Time and Length stay unset here; CanDragObjectTo fills them in as the cursor
                // moves.
                var info = new TrackItemCreateInfo();
                return info;
            }
            else if(e.Data.GetDataPresent(typeof(ValueSourceWrapperBinding)))
            {
                e.Effect = DragDropEffects.Copy;
                var info = new TrackItemCreateInfo();
                return info;
            }

            return null;
        }

        public override bool CanDragObjectTo(TrackItemCreateInfo info, DragEventArgs e, double time)
        {
            if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
            {
                e.Effect = DragDropEffects.Link;
                info.Time = time;
                // Both accepted payloads get a default length of 5 starting at the hovered time.
                info.Length = 5;
                return true;
            }
            else if (e.Data.GetDataPresent(typeof(ValueSourceWrapperBinding)))
            {
                var vsrBinding = e.Data.GetData(typeof(ValueSourceWrapperBinding)) as ValueSourceWrapperBinding;
                if (vsrBinding == null || vsrBinding.EntityType == null)
                    return false;

                // A binding that would produce any other item type is refused, so only
                // active-camera items land on this track.
                if (vsrBinding.TrackItemType != typeof(ActiveCameraItem))
                    return false;

                e.Effect = DragDropEffects.Copy;
                info.Time = time;
                info.Length = 5;

                return true;
            }

            return false;
        }

        private ITrackItem CreateSource(EntityReference cameraReference, double start, double duration)
        {
            var properties = new Dictionary<string, object>();
            // Keys are the source entity's field names; the start and duration doubles are wrapped
            // in GameTime.
            properties.Add("m_pCamera", cameraReference);
            properties.Add("m_startTime", new GameTime(start));
            properties.Add("m_duration", new GameTime(duration));

            var typeRef = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZSingleActiveCameraSource.class].entitytype");

            var source = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, typeRef, "Camera Source", properties, false);
            // If entity creation fails, nothing is added to the track and the caller receives
            // null.
            if (source == null)
                return null;

            var item = new ActiveCameraItem(this, source);
            AddItem(item);
            // Runs after AddItem so the entity's item list includes the new item.
            UpdateEntityItemsProperty();

            return item;
        }

        public override ITrackItem DropObject(TrackItemCreateInfo info, DragEventArgs e)
        {
            try
            {
                // If the change cannot begin, the method returns null; the finally block still
                // calls RaiseEndedChanges.
                if (!SequenceEntityWrapper.RaiseBeginningChanges("RenderDestinationTrackWrapper.DropObject"))
                    return null;

                // A drop that would overlap an existing span returns null without opening a
                // command.
                if (CanFitNewItem(info.Time, info.Time + info.Length))
                {
                    CommandManager.BeginCommand("Sequence editor: Create camera selection item");

                    if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
                    {
                        var references = e.Data.GetData(typeof(List<EntityReference>)) as List<EntityReference>;
                        if (references == null || references.Count == 0)
                        {
                            // Cancelling keeps an empty command off the undo history.
                            CommandManager.CancelCommand();
                            return null;
                        }

                        // Only the first reference is used, so dragging three cameras creates one
                        // item for the first.
                        var item = CreateSource(references[0], info.Time, info.Length);
                        CommandManager.EndCommand();
                        return item;
                    }
                    else if (e.Data.GetDataPresent(typeof(ValueSourceWrapperBinding)))
                    {
                        var vsrBinding = e.Data.GetData(typeof(ValueSourceWrapperBinding)) as ValueSourceWrapperBinding;
                        if (vsrBinding == null || vsrBinding.EntityType == null)
                        {
                            CommandManager.CancelCommand();
                            return null;
                        }

                        // The binding service builds the item from the entity type at the given
                        // time and length.
                        var item = SequenceEditorService.Instance.Bindings.CreateItemFromType(vsrBinding.EntityType, this, info.Time, info.Length);
                        AddItem(item);
                        UpdateEntityItemsProperty();

                        CommandManager.EndCommand();
                        return item;
                    }
                }

                return null;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so each begin is paired
                // with an end.
                SequenceEntityWrapper.RaiseEndedChanges();
            }
        }
    }
}
