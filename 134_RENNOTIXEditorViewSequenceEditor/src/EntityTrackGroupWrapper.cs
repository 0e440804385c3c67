/*
 * Acts as a sequence-editor tree node for a track group: the group entity's m_targetEntity
 * reference names a target entity in the DOM service's current scene, optionally narrowed to one
 * of that entity's exposed entities. The target is looked up again on each access, and the
 * contracts it upholds decide which child tracks may be inserted and which "Add" items the context
 * menu offers. Each add action creates a track entity under the group entity through the sequence
 * editor bindings, wraps it in the matching node type and inserts it. The trajectory and property
 * actions surround that work with RaiseBeginningChanges and RaiseEndedChanges on the sequence
 * wrapper. All of them do it inside a CompositeCommandScope that is committed at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	/// <summary>
	/// Represents a container for tracks, that in turn binds to an entity that has properties that can be modulated by one or more of those tracks. 
	/// </summary>
	internal sealed class EntityTrackGroupWrapper : EntityWrapper
	{
		public EntityTrackGroupWrapper(Entity instance, ISequenceNode parent)
			: base(instance, parent)
		{
		}

		public override bool IsTrackGroup
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Reads m_targetEntity from the group entity; yields null both when nothing is set and
		/// when the stored value is not an EntityReference. The setter writes through
		/// CoreEntityCommands instead of assigning the value directly.
		/// </summary>
		public EntityReference TargetEntityRef
		{
			get
			{
				object propVal = EntityInstance.GetPropertyValue(TargetEntityPropertyName);
				return propVal as EntityReference;
			}
			set
			{
				CoreEntityCommands.SetProperty(EntityInstance, TargetEntityPropertyName, value);
			}
		}

		/// <summary>
		/// Single source of the property name, shared by the getter and setter of TargetEntityRef.
		/// </summary>
		public string TargetEntityPropertyName
		{
			get
			{
				return "m_targetEntity";
			}
		}

		/// <summary>
		/// Three outcomes: no reference, a reference whose entity ID is not in the current scene,
		/// or the target's name with the exposed entity appended, e.g. target "Door" with exposed
		/// entity "Handle" gives "Door.Handle".
		/// </summary>
		public override string Name
		{
			get
			{
				if (TargetEntityRef == null)
				{
					return "No reference set";
				}

				Entity targetEntityInstance = GetTargetEntity();
				if (targetEntityInstance == null)
				{
					return "Invalid reference";
				}
				else
				{
					string nameToReturn = targetEntityInstance.Name;
					if (!string.IsNullOrEmpty(TargetEntityRef.exposedEntity))
					{
						nameToReturn += "." + TargetEntityRef.exposedEntity;
					}
					return nameToReturn;
				}
			}
		}

		/// <summary>
		/// Requires TargetEntityRef to be non-null, since it reads entityID without a check. Only
		/// the entity ID is resolved; the exposed-entity part of the reference is not examined
		/// here.
		/// </summary>
		private Entity GetTargetEntity()
		{
			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			return domService.CurrentScene.FindEntity(TargetEntityRef.entityID);
		}

		/// <summary>
		/// Name is computed from the target reference, so renaming the node is refused.
		/// </summary>
		public override bool CanRename
		{
			get
			{
				return false;
			}
		}

		public override bool HasErrors
		{
			get
			{
				// The short-circuit matters: GetTargetEntity is only called once the reference is
				// known to be non-null.
				return TargetEntityRef == null || GetTargetEntity() == null;
			}
		}

		/// <summary>
		/// Decides per node type whether a child can be dropped into this group; any type not
		/// listed below is rejected.
		/// </summary>
		public override bool CanInsertNode(ISequenceNode node)
		{
			if (node is TrajectoryTrackWrapperBase)
			{
				TrajectoryTrackWrapperBase trajectoryTrack = node as TrajectoryTrackWrapperBase;
				// At most one trajectory track per exact wrapper type; the track itself then gets
				// a say through CanBeAddedToEntityTrackGroup.
				if (HasTrackOfType(trajectoryTrack.GetType()))
					return false;
				return trajectoryTrack.CanBeAddedToEntityTrackGroup(this);
			}			
			else if (node is BoneTrackWrapper)
			{
				// Bone tracks depend only on the target's contract here; the one-per-slot limit is
				// applied by the menu items, not by this check.
				return EntityIsMorphemeCutsequenceAnimatable;
			}
			else if (node is EntityPropertyTrackWrapper)
			{
				// A property track belongs only to the group whose entity its EntityGroup
				// reference points at.
				return ((EntityPropertyTrackWrapper) node).EntityGroup == this.EntityInstance.Ref;
			}
			return false;			
		}

		public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
		{
			// Base commands come first, so the group-specific items follow them in the menu.
			base.AddContextCommandsToList(editor, hitTestInfo, commands);
 			
			// Target entity.
			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			Entity targetEntity = TargetEntityRef != null ? domService.CurrentScene.FindEntity(TargetEntityRef.entityID) : null;
			// An exposed entity name that the target does not have is handled like a missing
			// target. The menu then offers only the "Go to" item.
			if (targetEntity != null && !string.IsNullOrEmpty(TargetEntityRef.exposedEntity) && !targetEntity.HasExposedEntityInfo(TargetEntityRef.exposedEntity))
			{
				// The exposed entity info couldn't be found.
				targetEntity = null;
			}

			if (targetEntity != null)
			{
				// Add properties sub-menu.
				ToolStripMenuItem addPropSubMenu = new ToolStripMenuItem("Add Property");
                commands.Add(addPropSubMenu);

                // Get a list of the names of tracks already added.
                List<string> tracksAdded = new List<string>();
                // Collects the m_sPropertyName of each existing property track; the Handler below
                // writes that same property, which lets items be marked "Already added".
                foreach (EntityWrapper subNode in SubNodes)
                {
                    if (subNode is EntityPropertyTrackWrapper)
                    {
                        object propVal = subNode.EntityInstance.GetPropertyValue("m_sPropertyName");
                        // The "is string" test also rejects null, so non-string values are
                        // skipped.
                        if (propVal != null && propVal is string)
                        {
                            tracksAdded.Add(propVal as string);
                        }
                    }
                }

                IEnumerator<PropertyInfo> targetPropertyInfos = GetTargetPropertyInfoEnumerator();
                List<string> supportedPropertyTypes = SequenceEditorService.Instance.Bindings.GetSupportedPropertyTypes();
                // The enumerator is null when the target or the exposed entity's contract cannot
                // be found, which leaves the submenu empty.
                while (targetPropertyInfos != null && targetPropertyInfos.MoveNext())
				{
					PropertyInfo candidateInfo = targetPropertyInfos.Current;

					if (!candidateInfo.IsEditorHidden)
					{
						// Don't list the transform property if this entity is a spatial entity; instead the add trajectory track item should be used. 
						if (candidateInfo.Name == "m_mTransform" && EntityIsSpatial)
						{
							continue;
						}

						// Category becomes a prefix, e.g. category "Light" and display name
						// "Color" give "Light:Color"; an empty category gives just "Color".
						string itemText = (string.IsNullOrEmpty(candidateInfo.Category) ? "" : candidateInfo.Category + ":") +
							candidateInfo.DisplayName;
						// Each item gets its own handler object holding this property's info and
						// this group.
						ToolStripMenuItem newItem = new ToolStripMenuItem(itemText, null, (new AddPropertyHandler(candidateInfo, this)).Handler);

						// The checks below run in order and each failing one overwrites the
						// reason, so the last failure is shown. A property that is already added
						// and also not run-time editable shows "Not run-time editable".
						string notAvailableReason = "";
						if (tracksAdded.Contains(candidateInfo.Name))
						{
							newItem.Enabled = false;
							notAvailableReason = "Already added";
						}

						// A type outside the supported list stays enabled when it resolves to
						// EntityReference. The list holds lower-cased types.
						if (!supportedPropertyTypes.Contains(candidateInfo.DataTypeID.ToString().ToLowerInvariant()))
						{
							// Check if the type is an entity reference.
							bool isEntityReference = TypeInfoManager.GetType(candidateInfo.DataTypeID) == typeof(EntityReference);

							if (!isEntityReference)
							{
								newItem.Enabled = false;
								notAvailableReason = "Type not yet supported";
							}
						}
						if (!candidateInfo.IsWriteable)
						{
							newItem.Enabled = false;
							notAvailableReason = "Read-only property";
						}
						if (!candidateInfo.IsRunTimeEditableOrConstAfterStart)
						{
							newItem.Enabled = false;
							notAvailableReason = "Not run-time editable";
						}

						// Enabled items show their data type ID in the shortcut column; disabled
						// ones show why they are unavailable.
						if (newItem.Enabled)
						{
							newItem.ShortcutKeyDisplayString = candidateInfo.DataTypeID.ToString();
						}
						else
						{
							newItem.ShortcutKeyDisplayString = "(Not available: " + notAvailableReason + ")";
						}

						addPropSubMenu.DropDown.Items.Add(newItem);
					}
				}

				// If this entity is a spatial entity add the add trajectory track item.
				if (EntityIsSpatial || EntityIsMorphemeCutsequenceAnimatable)
				{
					// Add trajectory track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Trajectory Track", null, AddTrajectoryTrackHandler);
					// Only one trajectory track is allowed per group, whichever of the two wrapper
					// kinds it is.
					if (HasTrackOfType(typeof(CharacterTrajectoryTrackWrapper)) || HasTrackOfType(typeof(RegularTrajectoryTrackWrapper)))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}

				// If target entity is animatable add track for bones.
				if (EntityIsMorphemeCutsequenceAnimatable)
				{
					// Add bone track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Primary Bone Track", null, delegate { AddBoneTrack("FullBody"); });
					// Bone tracks are limited by slot name, so one "FullBody" and one "UpperBody"
					// track can coexist.
					if (HasBoneTrajectoryTrack("FullBody"))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}

				// If target entity is animatable add track for upper body bones.
				if (EntityIsMorphemeCutsequenceAnimatable)
				{
					// Add upper body bone track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Secondary Bone Track", null, delegate { AddBoneTrack("UpperBody"); });
					if (HasBoneTrajectoryTrack("UpperBody"))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}

				if (EntityIsSoundAmbienceElement)
				{
					// Add SoundAmbience track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Sound Ambience Track", null, AddSoundAmbienceTrack);
					if (HasTrackOfType(typeof(SoundAmbienceTrackWrapper)))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}
				// Because of the else-if, the audio track item is offered only when the target is
				// not a sound ambience controller.
				if (EntityIsSoundAmbienceController)
				{
					// Add SoundAmbience controller track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Sound Ambience Controller Track", null, AddSoundAmbienceControllerTrack);
					if (HasTrackOfType(typeof(SoundAmbienceControllerTrackWrapper)))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}
				else if (EntityIsSequenceAudioPlayer)
				{
					// Add Audio track
					ToolStripMenuItem newItem = new ToolStripMenuItem("Add Audio Track", null, AddAudioTrack);
					if (HasTrackOfType(typeof(AudioTrackWrapper)))
					{
						newItem.Enabled = false;
					}

					commands.Add(newItem);
				}

				// Add a separator to the commands.
				commands.Add(new ToolStripSeparator());
			}

			// Go to entity.
			ToolStripMenuItem gotoEntity = new ToolStripMenuItem("Go to Track Group Entity", null, delegate
				{
					// Selects the group's own entity, not the target entity, and then moves the
					// "Main" selection context's view to it.
					List<Entity> entitiesToSelect = new List<Entity>();
					entitiesToSelect.Add(this.EntityInstance);
					CoreEntityCommands.SelectEntities(entitiesToSelect);

					SelectionContext selections = SelectionManager.Instance.GetSelectionContext("Main");
					selections.GoToSelection();
				});
			commands.Add(gotoEntity);
		}

		/// <summary>
		/// Only called after the target has been resolved, so TargetEntityRef is non-null here.
		/// With an exposed entity, the listed properties come from the contract that exposed entity
		/// upholds rather than from the target entity itself; an unknown contract yields null.
		/// </summary>
		private IEnumerator<PropertyInfo> GetTargetPropertyInfoEnumerator()
		{
			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

			Entity targetEntity = domService.CurrentScene.FindEntity(TargetEntityRef.entityID);
			if (targetEntity == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(TargetEntityRef.exposedEntity))
			{
				return targetEntity.PropertyInfos.GetEnumerator();
			}
			else
			{
				ExposedEntityInfo exposedEntityInfo = targetEntity.GetExposedEntityInfo(TargetEntityRef.exposedEntity);
				EntityType exposedEntityContract = EntityContracts.GetContract(exposedEntityInfo.UpheldContract);

				if (exposedEntityContract == null)
				{
					return null;
				}

				return exposedEntityContract.PropertyInfos.GetEnumerator();
			}
		}

		/// <summary>
		/// With an exposed entity, the upheld contract name must equal contractName exactly;
		/// otherwise the check is delegated to Validator.EntitySupportsContract on the target. A
		/// missing reference or target gives false.
		/// </summary>
		private bool TargetEntitySupports(string contractName)
		{
			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			Entity targetEntity = TargetEntityRef != null ? domService.CurrentScene.FindEntity(TargetEntityRef.entityID) : null;

			if (targetEntity == null)
			{
				return false;
			}

			if (!string.IsNullOrEmpty(TargetEntityRef.exposedEntity))
			{
				return (targetEntity.GetExposedEntityInfo(TargetEntityRef.exposedEntity).UpheldContract == contractName);
			}
			else
			{
				return Validator.EntitySupportsContract(targetEntity, contractName);
			}
		}

		/// <summary>
		/// Animatable targets are excluded, so a target supporting both contracts takes the
		/// character-trajectory path rather than the regular one. Each of these properties performs
		/// a fresh scene lookup.
		/// </summary>
		public bool EntityIsSpatial
		{
			get
			{
				return TargetEntitySupports("Spatial") && !EntityIsMorphemeCutsequenceAnimatable;
			}
		}

		public bool EntityIsMorphemeCutsequenceAnimatable
		{
			get
			{
				return TargetEntitySupports("MorphemeCutSequenceAnimatable");
			}
		}

		public bool EntityIsSequenceAudioPlayer
		{
			get
			{
				return TargetEntitySupports("SequenceAudioPlayer");
			}
		}

		public bool EntityIsSoundAmbienceElement
		{
			get
			{
				return TargetEntitySupports("SoundAmbienceElement");
			}
		}

		public bool EntityIsSoundAmbienceController
		{
			get
			{
				return TargetEntitySupports("SoundAmbienceController");
			}
		}

		/// <summary>
		/// Checks if the track group already has a track of the specified type added.
		/// </summary>
		/// <param name="t">The track type to check for.</param>
		/// <returns>True if a track of the specified type already exists in the group.</returns>
		private bool HasTrackOfType(Type t)
		{
			foreach(var subNode in SubNodes)
			{
				// Compares exact runtime types, so a subclass of t does not count as a match.
				if(t == subNode.GetType())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches on the m_sSlotName property of bone track children with case-sensitive string
		/// equality; a non-string value becomes null and never matches.
		/// </summary>
		private bool HasBoneTrajectoryTrack(string sSlotName)
		{
			foreach (var subNode in SubNodes)
			{
				BoneTrackWrapper boneTrajectoryTrack = subNode as BoneTrackWrapper;
				if (boneTrajectoryTrack != null)
				{
					object propVal = boneTrajectoryTrack.EntityInstance.GetPropertyValue("m_sSlotName");
					if (propVal != null)
					{
						string sSetSlotName = propVal as string;
						if (sSetSlotName == sSlotName)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		private void AddTrajectoryTrackHandler(object sender, EventArgs e)
		{
			try
			{
				// A vetoed change returns early, but the return happens inside try, so
				// RaiseEndedChanges in finally still runs.
				if (!SequenceEntityWrapper.RaiseBeginningChanges("Sequence editor: Add trajectory track"))
					return;

				using (CompositeCommandScope cc = new CompositeCommandScope("Sequence editor: Add trajectory track"))
				{
					Dictionary<string, object> props = new Dictionary<string, object>() { { "m_entityGroup", EntityInstance.Ref } };

					ResourceID entityType;
					string entityName;
					// The animatable contract picks both the entity type created and the wrapper
					// used: character trajectory for animatable targets, regular trajectory
					// otherwise.
					if (EntityIsMorphemeCutsequenceAnimatable)
					{
						entityType = new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectoryTrack.class].entitytype");
						entityName = "MorphemeTrajectoryTrack";
					}
					else
					{
						entityType = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZTrajectoryTrack.class].entitytype");
						entityName = "TrajectoryTrack";
					}

					// The new track entity is created under the group entity, and its
					// m_entityGroup property points back at the group.
					var entity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, entityType, entityName, props, false);
					G2Debug.Assert(entity != null);

					if (EntityIsMorphemeCutsequenceAnimatable)
					{
						InsertNode(new CharacterTrajectoryTrackWrapper(entity, this));
					}
					else
					{
						InsertNode(new RegularTrajectoryTrackWrapper(entity, this));
					}

					// Commit is reached only if creation and insertion did not throw.
					cc.Commit();
				}
			}
			finally
			{
				this.SequenceEntityWrapper.RaiseEndedChanges();
			}
		}

		/// <summary>
		/// Unlike the trajectory and property handlers, this one does not call
		/// RaiseBeginningChanges or RaiseEndedChanges.
		/// </summary>
		private void AddBoneTrack(string sSlotName)
		{
			using (var cc = new CompositeCommandScope("Sequence editor: Add bone track"))
			{
				Dictionary<string, object> props = new Dictionary<string, object>();
				{
					props.Add("m_entityGroup", EntityInstance.Ref);
					props.Add("m_sSlotName", sSlotName);
					// m_bUpperBody is true only for the "UpperBody" slot, e.g. "FullBody" gives
					// false.
					props.Add("m_bUpperBody", (sSlotName == "UpperBody" ? true : false));
				}
				ResourceID entityType = new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZMorpheme" +
								"BoneTrack.class].entitytype");
				var entity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, entityType, "MorphemeBoneTrack", props, false);
				G2Debug.Assert(entity != null);
				InsertNode(new BoneTrackWrapper(entity, this));

				cc.Commit();
			}
		}

		/// <summary>
		/// Creates an audio track under the group; the menu disables this action once one exists.
		/// </summary>
		private void AddAudioTrack(object sender, EventArgs e)
		{
			using (var cc = new CompositeCommandScope("Sequence editor: Add audio track"))
			{
				Dictionary<string, object> props = new Dictionary<string, object>();
				{
					props.Add("m_entityGroup", EntityInstance.Ref);
				}
				ResourceID entityType = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceTrack.class].entitytype");
				var entity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, entityType, "AudioTrack", props, false);
				G2Debug.Assert(entity != null);
				InsertNode(new AudioTrackWrapper(entity, this));

				cc.Commit();
			}
		}

		/// <summary>
		/// Same pattern as the audio track, for sound ambience elements.
		/// </summary>
		private void AddSoundAmbienceTrack(object sender, EventArgs e)
		{
			using (var cc = new CompositeCommandScope("Sequence editor: Add sound ambience track"))
			{
				Dictionary<string, object> props = new Dictionary<string, object>();
				{
					props.Add("m_entityGroup", EntityInstance.Ref);
				}
				ResourceID entityType = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceSequenceTrack.class].entitytype");
				string entityName = "SoundAmbienceTrack";
				var entity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, entityType, entityName, props, false);
				G2Debug.Assert(entity != null);
				InsertNode(new SoundAmbienceTrackWrapper(entity, this));

				cc.Commit();
			}
		}

		/// <summary>
		/// Same pattern again, for sound ambience controllers.
		/// </summary>
		private void AddSoundAmbienceControllerTrack(object sender, EventArgs e)
		{
			using (var cc = new CompositeCommandScope("Sequence editor: Add sound ambience controller track"))
			{
				Dictionary<string, object> props = new Dictionary<string, object>();
				{
					props.Add("m_entityGroup", EntityInstance.Ref);
				}
				ResourceID entityType = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceControllerTrack.class].entitytype");
				string entityName = "SoundAmbienceControllerTrack";
				var entity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, entityType, entityName, props, false);
				G2Debug.Assert(entity != null);
				InsertNode(new SoundAmbienceControllerTrackWrapper(entity, this));

				cc.Commit();
			}
		}

		/// <summary>
		/// Event handler class for adding an entity track to the group.
		/// </summary>
		private sealed class AddPropertyHandler
		{
			/// <summary>
			/// The property info of the target object.
			/// </summary>
			private readonly PropertyInfo mPropertyInfo;

			/// <summary>
			/// The instance to which this event handler belongs.
			/// </summary>
			private readonly EntityTrackGroupWrapper mGroupInstance;

			/// <summary>
			/// Constructs a new AddPropertyHandler object with the variables of whichever object it needs. 
			/// </summary>
			/// <param name="propertyInfo">The target object's property info.</param>
			/// <param name="instance">An instance of the EntityTrackGroupWrapper object the property belongs to.</param>
			public AddPropertyHandler(PropertyInfo propertyInfo, EntityTrackGroupWrapper instance)
			{
				// Both values are fixed when the menu is built, so the handler adds the track for
				// the property shown on its item.
				this.mPropertyInfo = propertyInfo;
				this.mGroupInstance = instance;
			}

			/// <summary>
			/// Event handler method for when the user selects the add track option from the context menu. 
			/// </summary>
			/// <param name="sender">Standard event handler parameter.</param>
			/// <param name="e">Standard event handler parameter.</param>
			public void Handler(object sender, EventArgs e)
			{
				// Follows the same begin/end change protocol as AddTrajectoryTrackHandler; the
				// finally block ends changes even when the change is vetoed.
				try
				{
					if (!mGroupInstance.SequenceEntityWrapper.RaiseBeginningChanges("Sequence editor: Add property track"))
						return;

					using (CompositeCommandScope cc = new CompositeCommandScope("Sequence editor: Add property track"))
					{
						Dictionary<string, object> props = new Dictionary<string, object>();
						// This name is later read back from the track to mark the property as
						// already added.
						props.Add("m_sPropertyName", mPropertyInfo.Name);
						props.Add("m_entityGroup", mGroupInstance.EntityInstance.Ref);

						Entity entity = SequenceEditorService.Instance.Bindings.CreateEntity(mGroupInstance.EntityInstance,
							new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZEntityPropertyTrack.class].entitytype"),
							mPropertyInfo.DisplayName + " Track",
							props, false);

						// If creation fails, no node is inserted and the scope is left without
						// Commit.
						if (entity == null)
							return;

						// insert the node
						EntityPropertyTrackWrapper newNode = new EntityPropertyTrackWrapper(entity, mGroupInstance);
						mGroupInstance.InsertNode(newNode);

						cc.Commit();
					}
				}
				finally
				{
					mGroupInstance.SequenceEntityWrapper.RaiseEndedChanges();
				}
			}
		}
	}
}
