/*
 * Wraps a trajectory animation resource entity placed on a trajectory track and exposes its
 * coordinate space. The space is stored as a serialized enum string and mapped to
 * ItemCoordinateSpace by its position in coordinateSpaceStrings. The constructor creates the
 * handle editor before subscribing to the track's property and item events, so every handler can
 * refresh it, and Dispose removes those subscriptions. The context menu and NewEntityCreated both
 * change the space through the property setter, which runs the modifiability check first.
 * ErrorMessages adds checks on origin data and the cutsequence rig only when the base reports
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Misc;
using NotNull = JetBrains.Annotations.NotNullAttribute;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	[JetBrains.Annotations.UsedImplicitly]
	internal sealed class TrajectoryResourceItem : AnimationResourceItemBase
	{
		public TrajectoryResourceItem( [NotNull] ITrack track, [NotNull] Entity entity )
			: base( track, entity )
		{
			itemEditor = new TrajectoryResourceItemEditor( this ); //Editor will bail out if it's not appropriate (i.e. no sequence origin information)
			// TrajectoryTrack casts Track, so construction requires the track to be a
			// TrajectoryTrackWrapperBase.
			TrajectoryTrack.EntityInstance.EntityPropertyChanged += CharacterTrajectoryTrack_EntityPropertyChanged;
			TrajectoryTrack.ItemsChanged += CharacterTrajectoryTrack_ItemsChanged;
		}

		private const string COORDINATE_PROPERTY_NAME = "m_eCoordinateSpace";

		public ItemCoordinateSpace CoordinateSpace
		{
			get
			{
				// Looks up the stored string linearly, and a match at index i becomes
				// (ItemCoordinateSpace)i, so content equal to the third string yields value 2.
				// With no match it reports through G2Debug.Fail and returns Invalid.
				SerializedValue serValue = (SerializedValue)EntityInstance.GetPropertyValue( COORDINATE_PROPERTY_NAME );
				string itemName = serValue.Content;
				for ( int i = 0; i < coordinateSpaceStrings.Length; ++i )
				{
					if ( itemName == coordinateSpaceStrings[ i ] )
					{
						return (ItemCoordinateSpace)i;
					}
				}
				// Assert that we found something.
				G2Debug.Fail( "Unexpected value from property." );
				return ItemCoordinateSpace.Invalid;
			}
			set
			{
				// If the entity cannot be changed, the modifiability step may show a dialog, and
				// the setter then returns without writing anything.
				ConstraintResult result = EntityConstraints.CheckChangeEntitiesConstraint( new[] { EntityInstance }, null );
				result = DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError( result );
				if ( !result.IsAllowed )
				{
					return;
				}

				// The enum value indexes the string array directly, so only values 0 through 4 are
				// accepted; any other value throws.
				string newCoordinateSystemString = coordinateSpaceStrings[ (int)value ];

				// Get the enum property for the coordinate space.
				PropertyInfo propertyInfo = EntityInstance.GetPropertyInfo( COORDINATE_PROPERTY_NAME );
				ResourceID enumPropertyTypeId = propertyInfo.DataTypeID;

				// Check that the enum type is correct and the string is a member of it.
				DynamicType dynamicType = TypeInfoManager.GetDynamicType( enumPropertyTypeId );
				EnumType enumType = dynamicType as EnumType;
				G2Debug.Assert( enumType.ItemNames.Contains( newCoordinateSystemString ) );

				// Serialize the new enum value.
				object serEnumValue = enumType.SerializedValueFromString( newCoordinateSystemString );

				CoreEntityCommands.SetProperty( EntityInstance, COORDINATE_PROPERTY_NAME, serEnumValue );
			}
		}

		/// <summary>
		/// New entities default to sequence origin; this goes through the setter, so the
		/// modifiability check can still veto it.
		/// </summary>
		public override void NewEntityCreated()
		{
			CoordinateSpace = ItemCoordinateSpace.SequenceOrigin;
		}

		protected override void Dispose( bool disposing )
		{
			// Handlers are removed only when disposing is true and disposed is false; base.Dispose
			// runs in every case.
			if( !disposed )
			{
				if( disposing )
				{
					TrajectoryTrack.EntityInstance.EntityPropertyChanged -= CharacterTrajectoryTrack_EntityPropertyChanged;
					TrajectoryTrack.ItemsChanged -= CharacterTrajectoryTrack_ItemsChanged;
					// After this, Editor returns null.
					itemEditor = null;
				}
			}
			base.Dispose( disposing );
		}

		public override ITrackItemEditor Editor { get { return itemEditor; } }

		public override IEnumerable<ToolStripItem> GetContextCommands()
		{
			// Appends, after the base commands and between two separators, one entry per
			// selectable coordinate space; Invalid has no entry.
			var ret = base.GetContextCommands().ToList();
			ret.Add( new ToolStripSeparator() );
			ret.Add( GetCoordinateSystemItemToContextMenu( "Sequence Origin", ItemCoordinateSpace.SequenceOrigin ) );
			ret.Add( GetCoordinateSystemItemToContextMenu( "Relative To World", ItemCoordinateSpace.ObjectToWorld ) );
			ret.Add( GetCoordinateSystemItemToContextMenu( "Relative To Parent", ItemCoordinateSpace.ObjectToParent ) );
			ret.Add( GetCoordinateSystemItemToContextMenu( "Character Relative", ItemCoordinateSpace.CharacterRelative ) );

			ret.Add( new ToolStripSeparator() );
			return ret;
		}

		public override IEnumerable<RENNOTIX.Base.Model.Errors.ErrorMessage> ErrorMessages
		{
			get
			{
				// Base errors take precedence: if there are any, the trajectory-specific checks
				// are skipped entirely.
				var messages = base.ErrorMessages;
				if ( messages.Any() )
					return messages;

				List<RENNOTIX.Base.Model.Errors.ErrorMessage> listm = new List<RENNOTIX.Base.Model.Errors.ErrorMessage>();

				// Both origin checks apply only in sequence-origin space, and each failing check
				// adds its own message.
				if ( CoordinateSpace == ItemCoordinateSpace.SequenceOrigin )
				{
					if ( !IsAnimationOriginInformationValid )
						AddErrorMessage( listm, "Item is set to use sequence origin but the animation has none exported." );
					if ( !IsSequenceEntityOriginValid )
						AddErrorMessage( listm, "Item is set to use sequence origin but the SequenceEntity has none set. Please set it the Sequence Origin property on the SequenceEntity" );
				}

				// Bone track data paired with an empty cutsequence rig resource ID is reported
				// whatever the coordinate space.
				if ( AnimationResourceHelper.ContainsTrackData( AnimationResourceHelper.ContentType.Bones ) && AnimationCutsequenceRigResource.IsEmpty )
				{
					AddErrorMessage( listm, "The character animation resource referenced from this item does not contain a cut sequence rig. Please reexport the animation resource with a rig set." );
				}

				// The list is empty when every check passes.
				return listm;
			}
		}

		protected override void WhenEntityPropertyChanged( Entity entity, string propertyName, object previousValue )
		{
			base.WhenEntityPropertyChanged( entity, propertyName, previousValue );
			// Any property change on this item's entity refreshes handles, since the editor's
			// right-handle rule depends on CoordinateSpace.
			itemEditor.UpdateHandles();
		}

		private void CharacterTrajectoryTrack_EntityPropertyChanged( Entity entity, string propertyName, object previousValue )
		{
			// Only this one property of the track's entity triggers a refresh; other track
			// property changes are ignored.
			if( propertyName == "m_bRunAIInGaps" )
				itemEditor.UpdateHandles();
		}

		private void CharacterTrajectoryTrack_ItemsChanged( TrackBase track )
		{
			// Any change to the track's items refreshes this item's handles.
			itemEditor.UpdateHandles();
		}

		#region Context-menu helpers

		private ToolStripItem GetCoordinateSystemItemToContextMenu( string name, ItemCoordinateSpace coordinateSpace )
		{
			// The lambda captures coordinateSpace, so each entry assigns its own space through the
			// setter and its checks.
			ToolStripMenuItem menuItem = new ToolStripMenuItem( name, null, ( sender, e ) =>
			{
				this.CoordinateSpace = coordinateSpace;
			} )
			{
				// Checked reflects the space at the moment the menu is built.
				Checked = ( this.CoordinateSpace == coordinateSpace ),
			};
			return menuItem;
		}

		private bool IsAnimationOriginInformationValid
		{
			get
			{
				// Other spaces need no sequence origin data, so they count as valid.
				if( this.CoordinateSpace != ItemCoordinateSpace.SequenceOrigin )
				{
					return true;
				}
				return AnimationResourceHelper.HasSequenceOriginInfo;
			}
		}
	
		private bool IsSequenceEntityOriginValid
		{
			get
			{
				// Track must derive from TrackBase for this cast; the origin counts as valid only
				// when it exists and is spatial.
				SequenceEntityWrapper sew = ( (TrackBase)this.Track ).SequenceEntityWrapper;
				Entity e = sew.GetSequenceOrigin();

				if( e == null )
					return false;
				return e.IsSpatial;
			}
		}

		private ResourceID AnimationCutsequenceRigResource { get { return AnimationResourceHelper.CutsequenceRigResource; } }
	
		private void AddErrorMessage( List<RENNOTIX.Base.Model.Errors.ErrorMessage> messages, string description )
		{
			// Every message names this item as its origin and has Error severity.
			var modelOrigin = new RENNOTIX.Base.Model.Errors.StringOrigin( Name );
			var severity = RENNOTIX.Base.Model.Errors.Severity.Error;

			messages.Add( new RENNOTIX.Base.Model.Errors.ErrorMessage( description, modelOrigin, severity ) );
		}
		#endregion

		/// <summary>
		/// Order matters: the getter and setter convert between enum value and string by array
		/// index.
		/// </summary>
		private static readonly string[] coordinateSpaceStrings =
		{
			"CSPACE_SEQUENCE_ORIGIN", "CSPACE_OBJECT_TO_WORLD", "CSPACE_OBJECT_TO_PARENT", "CSPACE_CHARACTER_RELATIVE", "CSPACE_INVALID"
		};

		private TrajectoryTrackWrapperBase TrajectoryTrack { get { return (TrajectoryTrackWrapperBase)Track; } }
		private TrajectoryResourceItemEditor itemEditor;
	}
}
