/*
 * Implements cut, copy and paste of sequence track items through the Windows text clipboard.
 * Copying serializes the selected items' entities into EntityCopyPasteData text and puts a fixed
 * marker string in front of it. Pasting runs these steps in order: it checks the marker, picks a
 * target track from the selection or from the last track used, and checks that the item types suit
 * the track. It then finds a time offset that places the items in a free gap at or after the
 * current time, checks bounds and overlaps, and inserts or moves the items inside one composite
 * command. Once RaiseBeginningChanges has been called, the finally block calls RaiseEndedChanges,
 * even when a later check stops the paste.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    class SequenceCopyPaste
    {
        /// <summary>
        /// Marker placed before the serialized data; Paste ignores any clipboard text that does not
        /// start with it.
        /// </summary>
        private const string SEQUENCE_ENTITY_CLIPBOARD_GUID = "0640EA0E-A6D7-4f15-80B2-9781196E71CC";
        /// <summary>
        /// Property names used to read timing from entities and from entity data; their values are
        /// GameTime.
        /// </summary>
        private const string START_TIME_PROPERTY_NAME = "m_startTime";
        private const string DURATION_PROPERTY_NAME = "m_duration";
        private readonly SequenceEditorControl sequenceEditor;
        /// <summary>
        /// Remembered between pastes so that a paste with no track selected goes to the previous
        /// target.
        /// </summary>
        private TrackBase lastUsedTrack;

        public SequenceCopyPaste( SequenceEditorControl sequenceEditor )
        {
            this.sequenceEditor = sequenceEditor;
        }

        public void CutSelection()
        {
            // Cut, copy and paste all require that the editor is not inside an active interaction
            // state.
            G2Debug.Require( !sequenceEditor.IsInsideActiveState );
            // A cut only records the method in the clipboard data; the items are moved when the
            // data is pasted, not removed here.
            CopySelectionToClipboard( CopyMethod.Cut );
        }

        public void CopySelection()
        {
            G2Debug.Require( !sequenceEditor.IsInsideActiveState );
            CopySelectionToClipboard( CopyMethod.Copy );
        }

        public void Paste()
        {
            G2Debug.Require( !sequenceEditor.IsInsideActiveState );

            // A null result and text without the marker both end the paste silently.
            string copyPasteText = (string)ClipboardUtil.SafeGetData( sequenceEditor, DataFormats.Text );
            if( copyPasteText == null || !copyPasteText.StartsWith( SEQUENCE_ENTITY_CLIPBOARD_GUID ) )
            {
                return;
            }

            // Strips the marker so only the serialized data is validated and parsed.
            copyPasteText = copyPasteText.Substring( SEQUENCE_ENTITY_CLIPBOARD_GUID.Length );
            if(!EntityCopyPasteData.IsValidCopyPasteData( copyPasteText ))
            {
                return;
            }

            TrackBase targetTrack = GetTargetForPasting();
            // Stored before the null check, so a failed lookup also resets the fallback track to
            // null.
            lastUsedTrack = targetTrack;
            if( targetTrack == null )
                return;

            // Pasted entities are created under the entity that owns the target track.
            global::RENNOTIX.Tools.Editor.Model.Entity hostSequence = targetTrack.EntityInstance;
            if(hostSequence == null )
                return;

            EntityCopyPasteData pasteData = EntityCopyPasteData.FromString( copyPasteText );

            // Only the host entity is reported as affected; if the editor refuses the change, an
            // error is shown and nothing is pasted.
            List<object> entitiesAffected = new List<object> { hostSequence };
            try
            {
                if( !sequenceEditor.RaiseBeginningChanges( "Paste", entitiesAffected ) )
                {
                    Dialog.ShowError( "Cannot paste selection. Target entities are not modifiable." );
                    return;
                }

                // Entity data is resolved against the host's scene before any entity is created,
                // so the checks below can reject the paste before anything changes.
                IEnumerable<EntityData> entityDataList = pasteData.GetEntityDataForStoredEntities( hostSequence.Scene );
                if( !CheckForCompatibilityWithTrack( entityDataList, targetTrack ) )
                    return;

                // The same offset is added to every item's start, so the group keeps its relative
                // spacing.
                double pasteOffset = GetPasteOffset( entityDataList );
                if( !CheckForOverlappingItems( entityDataList, targetTrack, pasteOffset, pasteData.CopyMethod ) )
                    return;

                string commandScopeName = pasteData.CopyMethod == CopyMethod.Cut ? "Cut/Paste" : "Paste";
                // minTime and maxTime collect the pasted time span for scrolling afterwards;
                // starting at MaxValue and 0 lets the first item set both.
                double minTime = double.MaxValue;
                double maxTime = 0.0;
                // All creations, moves and selection changes inside this scope are grouped as one
                // command, which is committed only if it holds anything.
                using( CompositeCommandScope commandScope = new CompositeCommandScope( commandScopeName ) )
                {
                    IEnumerable<global::RENNOTIX.Tools.Editor.Model.Entity> newEntities = pasteData.PasteInto( hostSequence.Scene, hostSequence );

                    // Ensure that all items are of a type that is handled by this editor. If not, the copy and paste will not work with
                    // a cut. That would destroy data.
                    if( pasteData.CopyMethod == CopyMethod.Cut )
                    {
                        foreach( global::RENNOTIX.Tools.Editor.Model.Entity entity in newEntities )
                        {
                            if( ItemBase.GetItemFromEntity( entity ) == null )
                            {
                                Dialog.ShowError(
                                    "It is currently not supported to cut/paste across editors or sequences.\nPlease use copy/paste instead." );
                                return;
                            }
                        }
                    }

                    // A copy replaces the selection with the new items; a cut leaves the selection
                    // as it is.
                    if( pasteData.CopyMethod == CopyMethod.Copy )
                    {
                        sequenceEditor.Selection.Clear();
                    }

                    foreach( global::RENNOTIX.Tools.Editor.Model.Entity newEntity in newEntities )
                    {
                        // The new entity still has the copied start time; adding the offset moves
                        // it into the free region.
                        double startTime = ((GameTime)newEntity.GetPropertyValue( START_TIME_PROPERTY_NAME )).Time;
                        double duration = ((GameTime)newEntity.GetPropertyValue( DURATION_PROPERTY_NAME )).Time;
                        double pasteStart = startTime + pasteOffset;
                        double pasteEnd = pasteStart + duration;

                        // We can't just move the original item, since at this point the pasted entities are properly
                        // paired with their source and target tracks.
                        if( pasteData.CopyMethod == CopyMethod.Cut )
                        {
                            // For a cut, the pasted entity maps to an item that is still on its
                            // source track, and that item is moved to the target instead of a new
                            // one being inserted.
                            ItemBase newItem = ItemBase.GetItemFromEntity( newEntity );
                            ((TrackBase)newItem.Track).MoveItemToTrack( newItem, targetTrack, pasteStart );
                        }
                        else
                        {
                            ItemBase newItem = targetTrack.InsertNewItemFromEntity( newEntity );
                            // The bindings may make no item for the entity.
                            if( newItem == null )
                            {
                                continue;
                            }
                            targetTrack.MoveItemTo( newItem, pasteStart );
                            // Pasted copies are detached from any master item link carried over
                            // from their source.
                            newItem.MasterItemToFollow = null;
                            newItem.IsMasterItem = false;

                            sequenceEditor.Selection.Add( newItem );
                        }

                        if( pasteStart < minTime )
                        {
                            minTime = pasteStart;
                        }
                        if( pasteEnd > maxTime )
                        {
                            maxTime = pasteEnd;
                        }
                    }
                    commandScope.CommitIfNonEmpty();
                }

                if( pasteData.CopyMethod == CopyMethod.Cut )
                {
                    // Clearing the clipboard after a cut stops the same moved items from being
                    // pasted a second time.
                    ClipboardUtil.SafeClear( sequenceEditor );
                }

                // Runs only when the paste got this far; an early return skips the scrolling.
                EnsureVisibleInTimeline( minTime, maxTime );
            }
            finally
            {
                // Runs on every exit after the begin call, including a refused change and failed
                // checks.
                sequenceEditor.RaiseEndedChanges();
            }
        }

        /// <summary>
        /// Scrolls so the pasted span is on screen with a 20-pixel margin. If the span starts left
        /// of the view, the view starts just before minTime. Otherwise, if it ends right of the
        /// view, the view shifts right by the overrun plus the margin. Example: a view of 10–20 s
        /// and a pasted span of 18–24 s shift the view by 4 s plus the margin.
        /// </summary>
        private void EnsureVisibleInTimeline( double minTime, double maxTime )
        {
            double firstVisible = sequenceEditor.Time.TimeLinePixelXToSeconds( 0 );
            double lastVisible = sequenceEditor.Time.ClientPixelXToSeconds( sequenceEditor.DisplayWidth );
            if( minTime < firstVisible )
            {
                sequenceEditor.Time.FirstVisibleTimeInSeconds = minTime - sequenceEditor.Time.ConvertPixelsToSeconds( 20 );
            }
            else if( maxTime > lastVisible )
            {
                sequenceEditor.Time.FirstVisibleTimeInSeconds =
                    sequenceEditor.Time.FirstVisibleTimeInSeconds + maxTime - lastVisible + sequenceEditor.Time.ConvertPixelsToSeconds( 20 );
            }
        }

        private void CopySelectionToClipboard( CopyMethod copyMethod )
        {
            // Requires a non-empty selection of track items; node and handle selections cannot be
            // copied.
            G2Debug.Require( !sequenceEditor.Selection.IsEmpty );
            G2Debug.Require( sequenceEditor.Selection.Type != SelectionType.Node );
            G2Debug.Require( sequenceEditor.Selection.Type != SelectionType.Handle );

            IEnumerable<ItemBase> items = sequenceEditor.Selection.TrackItems.Cast<ItemBase>();

            // Every item must be on the same track as the first one; otherwise a warning is shown
            // and nothing is put on the clipboard.
            ITrack source = items.First().Track;
            foreach( ITrackItem item in items )
            {
                if( item.Track != source )
                {
                    Dialog.ShowWarning( "You can only cut/copy items on the same track." );
                    return;
                }
            }

            List<global::RENNOTIX.Tools.Editor.Model.Entity> entities = new List<global::RENNOTIX.Tools.Editor.Model.Entity>( items.Select( item => item.EntityInstance ) );

            // This needs to be kept in sync with ClipboardUtil.IsClipboardFromAnotherApplication
            string copyPasteText = SEQUENCE_ENTITY_CLIPBOARD_GUID + EntityCopyPasteData.Create( entities, copyMethod, true ).ToString();
            try
            {
                // Passing true keeps the data on the clipboard after the application exits.
                Clipboard.SetDataObject( copyPasteText, true );
            }
            catch( ExternalException e )
            {
                // Clipboard access throws ExternalException when the clipboard cannot be used; the
                // error is shown instead of being thrown on.
                Dialog.ShowError( string.Format( "Copy failed expectantly due to COM error:\n {0}", e.ToString() ) );
            }
        }

        /// <summary>
        /// Maps each selected item to a track: a handle through its editor's item, a track item
        /// through its own track, or the item itself if it is a track. All items must agree, so a
        /// second, different track (including null from an item with no track) shows a warning and
        /// returns null. With nothing selected, it falls back to lastUsedTrack.
        /// </summary>
        private TrackBase GetTargetForPasting()
        {
            Selection selection = sequenceEditor.Selection;
            ITrack target = null;
            foreach( ISelectionItem item in selection.Items )
            {
                ITrackItemHandle handle = item as ITrackItemHandle;
                ITrackItem trackItem = handle != null ? handle.Editor.Item : item as ITrackItem;
                ITrack track = trackItem != null ? trackItem.Track : item as ITrack;
                if( target != null && target != track )
                {
                    Dialog.ShowWarning( "It is not possible to paste to multiple tracks." );
                    return null;
                }
                target = track;
            }

            if( target == null )
            {
                return lastUsedTrack;
            }
            else
            {
                return (TrackBase)target;
            }
        }

        /// <summary>
        /// Finds the earliest copied start and the latest copied end, then searches forward from
        /// the current time for a gap that fits the whole span.
        /// </summary>
        private double GetPasteOffset( IEnumerable<EntityData> entityDataList )
        {
            double startTimeMin = double.MaxValue;
            double startTimeMax = 0.0;
            foreach( EntityData entityData in entityDataList )
            {
                double startTime = GetEntityDataStartTime( entityData );
                double duration = GetEntityDataDuration( entityData );

                if( startTime < startTimeMin )
                {
                    startTimeMin = startTime;
                }
                if( startTime + duration > startTimeMax )
                {
                    startTimeMax = startTime + duration;
                }
            }

            double freeRegionStartTime = sequenceEditor.CurrentTime;
            double totalDuration = startTimeMax - startTimeMin;

            // Resolved again here; Paste has already checked that this is not null.
            TrackBase target = GetTargetForPasting();

            bool foundStableOffset = false;
            // Each pass either accepts the gap or jumps to the end of a blocking item. A gap is
            // accepted when the previous item ends by its start and the next item starts no
            // earlier than its start plus the span. Example: with a span of 2 s and a start at 5
            // s, a previous item ending at 6 s overlaps; if the next item is clear, the start
            // moves to 6 s.
            while( !foundStableOffset )
            {
                ITrackItem previousItem = target.GetItemBeforeTime( freeRegionStartTime );
                ITrackItem nextItem = target.GetItemAfterTime( freeRegionStartTime );

                bool noPreviousOverlap = previousItem == null  ||  previousItem.Start + previousItem.Length <= freeRegionStartTime;
                bool noNextOverlap = nextItem == null  ||  nextItem.Start >= freeRegionStartTime + totalDuration;

                foundStableOffset = noPreviousOverlap && noNextOverlap;
                if( !foundStableOffset )
                {
                    // Insert new entities immediately after whichever entity is closest to the cursor.
                    ITrackItem trackItem = previousItem != null && noNextOverlap ? previousItem : nextItem;

                    freeRegionStartTime = trackItem.Start + trackItem.Length;
                }
            }
            // The offset is measured from the earliest copied start, so that item lands exactly at
            // the start of the free region.
            return freeRegionStartTime - startTimeMin;
        }

        /// <summary>
        /// Each entity's type must match a binding whose value source the track accepts; the first
        /// entity without such a binding stops the paste with an error.
        /// </summary>
        private bool CheckForCompatibilityWithTrack( IEnumerable<EntityData> entityDataList, TrackBase track )
        {
            SequenceBindings bindings = SequenceEditorService.Instance.Bindings;
            foreach( EntityData entityData in entityDataList )
            {
                bool match = false;
                foreach( ValueSourceWrapperBinding vsw in bindings.Items )
                {
                    if( vsw.EntityType == entityData.TypeResource &&
                        track.IsValueSourceCompatible( vsw ) )
                    {
                        match = true;
                    }
                }

                if( !match )
                {
                    Dialog.ShowError( "Sequence item '" + entityData.Name + "' is not compatible with selected track." );
                    return false;
                }
            }
            return true;
        }

        private double GetEntityDataStartTime( EntityData entityData )
        {
            object startTime;
            if( !entityData.PropertyValues.TryGetValue( START_TIME_PROPERTY_NAME, out startTime ) )
            {
                // A missing start time counts as 0.
                return 0.0;
            }

            return ((GameTime)startTime).Time;
        }

        private double GetEntityDataDuration( EntityData entityData )
        {
            object duration;
            if( !entityData.PropertyValues.TryGetValue( DURATION_PROPERTY_NAME, out duration ) )
            {
                // A missing duration counts as 0, which CheckForOverlappingItems then rejects.
                return 0.0;
            }

            return ((GameTime)duration).Time;
        }

        /// <summary>
        /// First checks each item's new range: it must not start before zero, must have a positive
        /// duration and must not run past the sequence's maximum play length. It then tests the
        /// remaining items against every existing item on the track.
        /// </summary>
        private bool CheckForOverlappingItems( IEnumerable<EntityData> entityDataList, TrackBase track, double pasteOffset, CopyMethod copyMethod )
        {
            foreach( EntityData entityData in entityDataList )
            {
                double newStartTime = GetEntityDataStartTime( entityData ) + pasteOffset;
                if( newStartTime < 0.0 )
                {
                    Dialog.ShowError( "Cannot paste at negative time positions." );
                    return false;
                }

                double duration = GetEntityDataDuration( entityData );
                if( duration <= 0.0 )
                {
                    Dialog.ShowError( "Sequence item had negative duration." );
                    return false;
                }

                if( newStartTime + duration > sequenceEditor.Sequence.MaxPlayLength )
                {
                    Dialog.ShowError( "Sequence items cannot be pasted beyond the maximum play length." );
                    return false;
                }
            }

            // Don't compare with the data of entities that are being cut.
            List<EntityData> filteredEntityData;
            // For a cut, data belonging to items still on the target track is skipped, because
            // those items are about to move and must not block themselves.
            if( copyMethod == CopyMethod.Cut )
            {
                filteredEntityData = new List<EntityData>();
                foreach( EntityData entityData in entityDataList )
                {
                    bool isMatch = false;
                    foreach( ItemBase trackItem in track.Items )
                    {
                        if( trackItem.EntityInstance.EntityData == entityData )
                        {
                            isMatch = true;
                            break;
                        }
                    }
                    if( !isMatch )
                    {
                        filteredEntityData.Add( entityData );
                    }
                }
            }
            else
            {
                filteredEntityData = new List<EntityData>( entityDataList );
            }

            foreach( EntityData entityData in filteredEntityData )
            {
                double newStartTime = GetEntityDataStartTime( entityData ) + pasteOffset;
                // A new item that starts before an existing one must end by that item's start. One
                // that starts at or after it must start at or after its end. Example: against an
                // existing item at 4–6 s, a new item at 3 s lasting 1.5 s ends at 4.5 s and is
                // rejected, while one at 6 s passes.
                foreach( ITrackItem trackItem in track.Items )
                {
                    if( newStartTime < trackItem.Start )
                    {
                        double duration = GetEntityDataDuration( entityData );
                        if( newStartTime + duration > trackItem.Start )
                        {
                            Dialog.ShowError( "Sequence item overlapped existing sequence item. Paste aborted." );
                            return false;
                        }
                    }
                    else if( newStartTime < trackItem.Start + trackItem.Length )
                    {
                        Dialog.ShowError( "Sequence item overlapped existing sequence item. Paste aborted." );
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
