/*
 * Base for sequence track items whose entity names a resource through a property and whose length
 * should match that resource's play length. The resource is read from the entity on each access;
 * existence and length come from ResourceHelperManager lookups, and a mismatch of the threshold or
 * more yields a warning plus context menu entries that resize the item inside a change transaction
 * on the sequence entity. A cached ResourceHelper subscription, refreshed when the resource
 * property changes and dropped on dispose, turns resource data changes into item change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    abstract class ResourceWithLengthItemBase : ItemBase
    {
        /// <summary>
        /// Differences below this many seconds count as equal in the length check, and overlaps or
        /// overruns up to it are accepted when correcting length.
        /// </summary>
        protected const double DIFFERENCE_THRESHOLD=0.001;

        public ResourceID Resource { get {
            object val = EntityInstance.GetPropertyValue(ResourcePropertyName);
            // Any value that is not a ResourceID, null included, is reported as ResourceID.Empty.
            ResourceID retVal = (val as ResourceID) ?? ResourceID.Empty;
            return retVal;
        } }
        public override bool AcceptsDraggedObjects { get { return false; } }

        // the play length of the positive action resource (animation, dialog)
        public double ResourceLength {
            get {
                // A missing resource counts as zero length, which also keeps the correction menu
                // entries hidden.
                if( !ResourceExists ) return 0;
                return GetResourceLength( Resource );
            }
        }

        public override string DisplayText { 
            get { 
                // AcceptsDraggedObjects is false here, so unless a subclass overrides it an empty
                // resource shows the no-resource text.
                if( ResourceID.IsNullOrEmpty(Resource) ){
                    if( AcceptsDraggedObjects ) {
                        return string.Format("<drag {0} resource here>", ResourceType);
                    }
                    return "<No resource in item!>";
                }
                return Resource.ToString(); 
            } 
        }
        
        public override TrackItemRangePaintInfo RangePaintInfo{ 
            get{
                var paint = base.RangePaintInfo;
                if( paint != null && !ResourceID.IsNullOrEmpty(Resource) )
                {
                    paint.Text = Resource.DisplayName;
                }
                return paint;
            }
        }

        public override TrackItemDisplayTextTruncate TruncateEnd{ 
            get{
                // Placeholder text is cut on the right, resource names on the left so their end
                // stays visible.
                return ResourceID.IsNullOrEmpty(Resource) ? TrackItemDisplayTextTruncate.Right : TrackItemDisplayTextTruncate.Left;
            }
        }

        public override bool HasErrors { get { return ErrorMessages.Any(); }}

        /// <summary>
        /// At most one message is produced, checked in order: no resource (error), resource not
        /// found (error), length off by the threshold or more (warning).
        /// </summary>
        public override IEnumerable<ErrorMessage> ErrorMessages { 
            get {
                var errors = new List<ErrorMessage>();
                if (ResourceID.IsNullOrEmpty(Resource)) {
                    errors.Add( GetNoResourceAssignedErrorMessage() );
                } else if( !ResourceExists ) {
                    errors.Add( GetResourceDoentExistErrorMessage() );
                } else if(!IsLengthCorrect) {
                    errors.Add( GetInvalidLengthErrorMessage() );
                }
                return errors;
            }
        }


        public override IEnumerable<ToolStripItem> GetContextCommands()
        {
            var menuItems = base.GetContextCommands().ToList();
            // Entries appear only for an existing resource with positive length whose item length
            // is off by the threshold or more; a master item gets one entry that also resizes its
            // slave items, any other item gets the plain and the move-neighbors variants.
            if (ResourceLength > 0 && !IsLengthCorrect) {
                menuItems.Add( new ToolStripSeparator() );
                if( IsMasterItem ) {
                    var fixItem = new ToolStripMenuItem( "Correct Length and adjust slave items", null, new EventHandler(HandleCorrectLengthOfMasterItem) );
                    menuItems.Add( fixItem );
                } else {
                    var fixItem = new ToolStripMenuItem( string.Format("Correct length ({0} seconds)", StringUtil.FormatDouble(ResourceLength, 4) ), null, new EventHandler(HandleCorrectLength) );
                    var moveNeighborsItem = new ToolStripMenuItem( string.Format("Correct length and move neighbors (this track only) ({0} seconds)", StringUtil.FormatDouble(ResourceLength, 4) ), null, new EventHandler(HandleCorrectLengthAndMoveNeighbors) );
                    menuItems.Add( fixItem );
                    menuItems.Add( moveNeighborsItem );
                }
            }
            return menuItems;
        }

        /// <summary>
        /// Resizes to the resource length and shifts every item starting at or after the old End by
        /// the same amount. Example: Start 1, Length 3, resource 3.5 gives shift 0.5, so an item at
        /// 4 moves to 4.5. Exact equality returns true without opening a transaction; otherwise
        /// returns whether the transaction began.
        /// </summary>
        public bool CorrectLengthAndMoveNeighbors() {
            double newLength = ResourceLength;
            double shift = newLength - Length;
            // avoid unnecessary if possible
            bool changedLength = newLength!=Length;
            if( changedLength ) {
                SequenceEntityWrapper seqEntity = ((EntityWrapper)Track).SequenceEntityWrapper;
                bool wasTransaction = seqEntity.RaiseBeginningChanges( "Correct item length" );
                if ( wasTransaction ) {
                    // hanlding the change in the middle of the loop might be the better solution
                    // but I'm not sure all handlers are fine, so use safe solution
                    List<ITrackItem> items = new List<ITrackItem>( Track.Items );
                    foreach( ITrackItem item in items ) {
                        // End is read before Length changes, so the comparison uses the old end.
                        if( item.Start>=End){
                            item.Track.MoveItemTo( item, item.Start + shift );
                        }
                    }
                    Length = newLength;
                    DoWhenLengthCorrected();
                }
                // Called even when no transaction began, matching the RaiseBeginningChanges call
                // above.
                seqEntity.RaiseEndedChanges();
                return wasTransaction;
            }
            return true;
        }

        /// <summary>
        /// Sets the length to the resource length inside a transaction and returns whether the
        /// transaction began, or false after showing an error. Only growth is checked, and
        /// ignoreErrors skips the checks: the next item in Track.Items must not start more than the
        /// threshold before the new end, and a last item must not end more than the threshold past
        /// MaxPlayLength. Example: Start 1, new length 3, next item at 3.9 gives overlap 0.1, which
        /// is refused.
        /// </summary>
        public bool CorrectLength(bool ignoreErrors=false) {
            SequenceEntityWrapper seqEntity = ((EntityWrapper)Track).SequenceEntityWrapper;
            bool wasTransaction = seqEntity.RaiseBeginningChanges("Correct item length" );
            if (wasTransaction)
            {
                double newLength = ResourceLength;
                if( newLength > Length )
                {
                    List<ITrackItem> items = new List<ITrackItem>( Track.Items );
                    int idx = items.IndexOf(this);
                    G2Debug.Assert(idx>=0);
                    if( !ignoreErrors ) {
                        if( idx + 1 < items.Count)
                        {
                            // check it won't overlap with next item
                            ITrackItem nextItem = items[idx+1];
                            double overlap = (Start+newLength) - nextItem.Start;
                            if( overlap > DIFFERENCE_THRESHOLD )
                            {
                                Dialog.ShowError(string.Format( "Can not resize this item as it would overlap with the next one.\n{0} sec(s) additional space is needed", StringUtil.FormatDouble(overlap, 4) ));
                                // Each early return ends the changes itself before returning
                                // false.
                                seqEntity.RaiseEndedChanges();
                                return false;
                            }
                        }
                        else
                        {
                            // check it won't be sequence end if not
                            double seqNewLength = Start + newLength;
                            if( (seqNewLength - seqEntity.MaxPlayLength) > DIFFERENCE_THRESHOLD )
                            {
                                Dialog.ShowError( string.Format("Can not resize this item as it would make the sequence too long.\nYou have to move the item back at least {0} sec(s)",StringUtil.FormatDouble( seqNewLength - seqEntity.MaxPlayLength, 4 )) );
                                seqEntity.RaiseEndedChanges();
                                return false;
                            }
                        }
                    }
                }
                Length = newLength;
                DoWhenLengthCorrected();
            }
            seqEntity.RaiseEndedChanges();
            return wasTransaction;
        }

        //////////////////////////////////////////////////////////////////////////
        // protected impl
        ResourceHelper resourceHelper;

        protected ResourceWithLengthItemBase( ITrack track, Entity entity ) : base( track, entity )
        {
            UpdateResourceHelper( Resource );
        }

        protected abstract string ResourcePropertyName{ get; }
        protected abstract string ResourceType{ get; }
        protected abstract double GetResourceLength( ResourceID resource );

        protected virtual ErrorMessage GetNoResourceAssignedErrorMessage(){
            return new ErrorMessage(
                string.Format( "No {0} resource is assigned to this item.", ResourceType ), 
                new StringOrigin(Name),
                Severity.Error);
        }
        protected virtual ErrorMessage GetResourceDoentExistErrorMessage(){
            return new ErrorMessage(
                string.Format( "The resource {0} could not be found.\nVerify that it exists and that the packing completed without errors.",  Resource ), 
                new ResourceOrigin(Resource),
                Severity.Error);
        }
        /// <summary>
        /// Reported as a warning, unlike the missing and not-found cases, which are errors.
        /// </summary>
        protected virtual ErrorMessage GetInvalidLengthErrorMessage(){
            return new ErrorMessage(
                string.Format( "Length of item is invalid: {0} seconds. Resources length is {1} seconds. Difference is {2} seconds",  
                               StringUtil.FormatDouble(Length, 4), StringUtil.FormatDouble(ResourceLength, 4), StringUtil.FormatDouble(ResourceLength-Length, 4) ), 
                new ResourceOrigin(Resource),
                Severity.Warning);
        }

        /// <summary>
        /// Drops the resource subscription only on explicit disposal and only once, before the base
        /// disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    UpdateResourceHelper(null);
                }
            }
            base.Dispose(disposing);
        }

        // resourceHelper must be called only on demand
        // otherwise exception might be trown during insertion of pos/neg items to sequence editor model
        protected bool ResourceExists { 
            get{ 
                if( !ResourceID.IsNullOrEmpty(Resource) )
                {
                    ResourceHelper helper = ResourceHelperManager.Instance.GetResourceInfo(Resource);
                    return helper!=null && ValidateResourceHelper(helper);
                }
                return false;
            }
        }

        /// <summary>
        /// A fresh manager lookup on every access, independent of the cached subscribed helper.
        /// </summary>
        protected ResourceHelper ResourceHelper { get { return ResourceHelperManager.Instance.GetResourceInfo(Resource); } }

        /// <summary>
        /// Subclasses can tighten what counts as existing; by default the helper's derived resource
        /// must exist.
        /// </summary>
        protected virtual bool ValidateResourceHelper(ResourceHelper helper) { return helper.DerivedResourceExists(); }

        /// <summary>
        /// Example: resource 2.0005 and length 2 differ by 0.0005, under the 0.001 threshold, so
        /// the length counts as correct.
        /// </summary>
        protected virtual bool IsLengthCorrect { get { return Math.Abs(ResourceLength - Length) < DIFFERENCE_THRESHOLD; } }

        /// <summary>
        /// Handler for the subscribed helper's DataChanged, so the item reports a change whenever
        /// its resource data changes.
        /// </summary>
        protected void OnResourceChanged( ResourceID resourceId )
        {
            RaiseItemChange();
        }

        protected override void WhenEntityPropertyChanged( Entity entity, string propertyName, object previousValue )
        {
            base.WhenEntityPropertyChanged(entity, propertyName, previousValue);
            // Only a change of the resource property itself moves the subscription to the new
            // resource's helper.
            if( propertyName == ResourcePropertyName ) {
                UpdateResourceHelper( Resource );
            }
        }


        /// <summary>
        /// Unsubscribes from the previous helper before looking up the new one, so the item holds
        /// at most one DataChanged subscription; a null id leaves no helper.
        /// </summary>
        void UpdateResourceHelper( ResourceID newResourceID ) {
            if( resourceHelper != null ) {
                resourceHelper.DataChanged -= OnResourceChanged;
            }
            resourceHelper = newResourceID != null ? ResourceHelperManager.Instance.GetResourceInfo(newResourceID) : null;
            if( resourceHelper != null ) {
                resourceHelper.DataChanged += OnResourceChanged;
            }
        }

        /// <summary>
        /// Hook run after a successful length correction, while the change transaction is still
        /// open.
        /// </summary>
        protected virtual void DoWhenLengthCorrected() {}

        void HandleCorrectLengthAndMoveNeighbors(Object sender, EventArgs e)
        {
            CorrectLengthAndMoveNeighbors();
        }

        /// <summary>
        /// The success result is dropped; failures were already shown to the user.
        /// </summary>
        void HandleCorrectLength(Object sender, EventArgs e)
        {
            CorrectLength();
        }


        /// <summary>
        /// Asks how to trim only when the master has slave items; otherwise answer stays 0. An
        /// answer of 2, the position of Cancel among the three options, aborts; 0 gives TrimLeft
        /// and anything else TrimRight. The resize to ResourceLength and DoWhenLengthCorrected run
        /// only if the transaction begins.
        /// </summary>
        private void HandleCorrectLengthOfMasterItem(object sender, EventArgs e)
        {
            SequenceEntityWrapper seqEntity = ((EntityWrapper)Track).SequenceEntityWrapper;
            int numCtrldslaveItems = seqEntity.MasterItemUtility.SlaveItemsOfMasterItem( this ).Count();
            int answer = 0;
            if (numCtrldslaveItems > 0)
            {
                String plural = "slave item";
                if (numCtrldslaveItems > 1)
                {
                    plural += "s";
                }
                DialogQuestion question = new DialogQuestion("Trim Slave Items", String.Format("{0} {1} will be resized to match the length.\r\nHow should they be trimmed?", numCtrldslaveItems, plural), new string[] { "Trim &Left", "Trim &Right", DialogQuestion.Cancel }, DialogQuestion.Cancel);
                answer = Dialog.Ask(question);
            }

            if (answer != 2)
            {
                ItemResizeMode resizeMode = answer == 0 ? ItemResizeMode.TrimLeft : ItemResizeMode.TrimRight;
                if (seqEntity.RaiseBeginningChanges("Correct master item length"))
                {
                    seqEntity.MasterItemUtility.ResizeMasterItemAndMoveAllNeighbors( this, ResourceLength, resizeMode );
                    DoWhenLengthCorrected();
                }
                seqEntity.RaiseEndedChanges();
            }
        }
    }
}
