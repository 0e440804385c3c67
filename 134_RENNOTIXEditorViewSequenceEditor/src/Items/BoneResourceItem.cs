using JetBrains.Annotations;

using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// Bone track resource items contain bone track animation.
	/// </summary>
	[UsedImplicitly]
	internal sealed class BoneResourceItem : AnimationResourceItemBase
	{
		private BoneResourceItemEditor itemEditor;

		public BoneResourceItem(ITrack track, Entity entity) : base(track, entity)
		{
			itemEditor = new BoneResourceItemEditor(this);
		}

		public override ITrackItemEditor Editor
		{
			get
			{
				return itemEditor;
			}
		}
		/// <summary>
		/// Bone track to which this animation belongs
		/// </summary>
		public BoneTrackWrapper BoneTrack
		{
			get { return (BoneTrackWrapper)Track;}
		}

		public override ITrack Track
		{
			get
			{
				return base.Track;
			}
			internal set
			{
				// Handlers are taken off the old track before the base setter replaces it,
				// otherwise the old track would keep calling this item.
				if (BoneTrack != null){
					// Unregister an event notification if its being unset.
					BoneTrack.ItemsChanged -= new TrackBase.ItemsChangedDelegate(BoneTrack_ItemsChanged);
					BoneTrack.EntityInstance.EntityPropertyChanged -= new Entity.EntityPropertyChangedHandler(BoneTrack_EntityPropertyChanged);
				}
				base.Track = value;

				// Read again after the assignment, so this now refers to the new track; setting
				// null leaves the item unsubscribed.
				if (BoneTrack != null)
				{
					BoneTrack.ItemsChanged += new TrackBase.ItemsChangedDelegate(BoneTrack_ItemsChanged);
					BoneTrack.EntityInstance.EntityPropertyChanged += new Entity.EntityPropertyChangedHandler(BoneTrack_EntityPropertyChanged);
				}
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (BoneTrack != null)
					{
						// Mirrors the Track setter so a disposed item no longer reacts to track or
						// entity changes.
						BoneTrack.ItemsChanged -= BoneTrack_ItemsChanged;
						BoneTrack.EntityInstance.EntityPropertyChanged -= BoneTrack_EntityPropertyChanged;
					}
					// Cleared only on explicit disposal; a later event reaching the handlers would
					// then fail on the null editor.
					itemEditor = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the blend handles whenever a property of the item's entity changes.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="previousValue">The previous value.</param>
		protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
		{
			base.WhenEntityPropertyChanged(entity, propertyName, previousValue);
			// A blend or timing change on this item's own entity can change which handles apply.
			itemEditor.UpdateHandles();
		}
		#region Private Methods
		void BoneTrack_EntityPropertyChanged(Entity entity, string propertyName, object previousValue) {
			// Of the track entity's properties only m_bRunAIInGaps affects handle visibility.
			if (propertyName != "m_bRunAIInGaps") {
				return;
			} else {
				itemEditor.UpdateHandles();
			}
		}
		void BoneTrack_ItemsChanged(TrackBase track) {
			// Items added, removed or moved change the neighbours that decide the handles.
			itemEditor.UpdateHandles();
		}
		#endregion
	}
}
