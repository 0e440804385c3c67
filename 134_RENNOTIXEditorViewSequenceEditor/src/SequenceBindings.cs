/*
 * Maps engine entities, identified by type resource, to the sequence editor control's node
 * wrappers and track item classes, using two registration lists that CreateBindings fills. Node
 * creation scans the entity wrapper bindings in order and builds the first wrapper whose type
 * check passes and which has a usable constructor, found by reflection on the arguments' runtime
 * types. Track items are either rebuilt around an existing entity or made by first creating a
 * child entity under the track's entity, seeded with start time and duration, and then building
 * the item class around it. CreateBindings must run before any lookup; until then both lists are
 * empty and every create method returns null. Dispose empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// This is the difference between the way Glacier wants user data stored and how the sequence editor control should save information.
    /// This class will allow us to map back and forth between the two.
    /// </summary>
    internal sealed class SequenceBindings : IDisposable
    {
        #region members ------------------
        /// <summary>
        /// Track item registrations, each pairing an item class with an entity type resource, its
        /// supported property type strings and its allowed parent track wrapper types. Lookups
        /// return the first match, so the order in which entries are added matters.
        /// </summary>
        private readonly List<ValueSourceWrapperBinding> valueSourceWrapperBindings = new List<ValueSourceWrapperBinding>();
        /// <summary>
        /// Node registrations, each pairing a node wrapper class with an entity type.
        /// CreateNodeFromEntity scans them in order.
        /// </summary>
        private readonly List<EntityWrapperBinding> entityWrapperBindings = new List<EntityWrapperBinding>();
        /// <summary>
        /// Set by Dispose(bool) so the lists are cleared at most once.
        /// </summary>
        private bool disposed = false;
        #endregion

        /// <summary>
        /// The finalizer passes false, so only the flag is set and the managed lists are left
        /// alone.
        /// </summary>
        ~SequenceBindings()
        {
            Dispose(false);
        }

        #region methods ------------------
        #region public -------------------
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a new array from ToArray, so a caller enumerating it is unaffected if the
        /// bindings are later rebuilt or cleared.
        /// </summary>
        public IEnumerable<ValueSourceWrapperBinding> Items { get { return valueSourceWrapperBindings.ToArray(); } }

        public IEnumerable<EntityWrapperBinding> Nodes { get { return entityWrapperBindings.ToArray(); } }

        /// <summary>
        /// The "as" cast turns both a null item and an item that is not an ItemBase into a null
        /// result instead of throwing.
        /// </summary>
        public Entity GetEntityFromItem(ITrackItem itemInstance)
        {
            var item = itemInstance as RENNOTIX.Editor.View.SequenceEditor.Items.ItemBase;
            return (item == null) ? null : item.EntityInstance;
        }

        public Entity GetEntityFromNode(ISequenceNode node)
        {
            // This is a hard cast: a node that is not an EntityWrapper throws
            // InvalidCastException, and a null node throws when EntityInstance is read.
            return ((EntityWrapper)node).EntityInstance;
        }

        /// <summary>
        /// Arguments are (entity) or, with a parent, (entity, parent), matching the wrapper
        /// constructors. A binding that matches the type but has no such constructor does not stop
        /// the search; the next binding is tried. Null means no binding produced a node.
        /// </summary>
        public ISequenceNode CreateNodeFromEntity(Entity entityInstance, ISequenceNode parentNode = null)
        {
            foreach (EntityWrapperBinding binding in entityWrapperBindings)
            {
                if (AspectUtil.ContainsType(entityInstance.TypeResource, binding.EntityType))
                {
                    List<object> arguments = new List<object>() { entityInstance };

                    if (parentNode != null) { arguments.Add(parentNode); }

                    // Parameter types come from the arguments' runtime types, so the constructor
                    // is resolved against the concrete entity and parent classes passed in.
                    Type[] types = new Type[arguments.Count];
                    for (int i = 0; i < arguments.Count; i++)
                    {
                        types[i] = arguments[i].GetType();
                    }

                    System.Reflection.ConstructorInfo constructor = binding.SequenceNodeType.GetConstructor(types);
                    if (constructor != null)
                    {
                        return constructor.Invoke(arguments.ToArray()) as ISequenceNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts an item class back to its entity type, then goes through the normal type-based
        /// creation. An unregistered class yields a null ID, which CreateItemFromType then compares
        /// against each binding's EntityType.
        /// </summary>
        public ITrackItem CreateItemFromWrapperType(Type wrapperType, ITrack parentTrack, double start, double duration)
        {
            return CreateItemFromType(GetResourceIDOfMatchingItemWrapperType(wrapperType), parentTrack, start, duration);
        }

        public ITrackItem CreateItemFromType(ResourceID entityTypeID, ITrack parentTrack, double start, double duration)
        {
            foreach (ValueSourceWrapperBinding item in valueSourceWrapperBindings)
            {
                // The first binding whose EntityType equals the requested ID wins, so a duplicate
                // registration further down is never reached.
                if (item.EntityType == entityTypeID)
                {
                    return CreateItemFromInfo(item, parentTrack, start, duration);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null if the track has no entity, if entity creation fails, or if the item class
        /// lacks a (track, entity) constructor. GetEntityFromNode casts hard, so a track that is
        /// not an EntityWrapper throws instead of returning null.
        /// </summary>
        public ITrackItem CreateItemFromInfo(ValueSourceWrapperBinding item, ITrack parentTrack, double start, double duration)
        {
            Entity parentEntity = GetEntityFromNode(parentTrack);
            if (parentEntity == null)
            {
                return null;
            }

            // These keys seed the new entity's properties, so they must match its property names.
            // For example, start 2.5 and duration 1.0 give m_startTime = GameTime(2.5) and
            // m_duration = GameTime(1.0).
            var entityProperties = new Dictionary<string, object>();
            entityProperties.Add("m_startTime", new GameTime(start));
            entityProperties.Add("m_duration", new GameTime(duration));
            
            // The binding's ID is used as the requested name, and the entity is created with
            // exposeInGraph set to false.
            Entity entityInstance = CreateEntity(parentEntity, item.EntityType, item.ID, entityProperties, false);
            if (entityInstance == null)
            {
                return null;
            }

            // Item constructors take (track, entity), the reverse of the (entity, parent) order
            // used for node wrappers.
            List<object> arguments = new List<object>() { parentTrack, entityInstance };

            Type[] types = new Type[arguments.Count];
            for (int i = 0; i < arguments.Count; i++)
            {
                types[i] = arguments[i].GetType();
            }

            System.Reflection.ConstructorInfo constructor = item.TrackItemType.GetConstructor(types);
            ITrackItem retVal = null;
            if (constructor != null)
            {
                // NewEntityCreated is called only on this path and not in CreateItemFromEntity, so
                // an item can tell a freshly made entity from one that already existed. The cast
                // throws if TrackItemType does not derive from ItemBase.
                retVal = (ITrackItem)constructor.Invoke(arguments.ToArray());

                ((RENNOTIX.Editor.View.SequenceEditor.Items.ItemBase)retVal).NewEntityCreated();
            }
            return retVal;
        }
        
        /// <summary>
        /// Matches on exact equality of the entity's type resource. Node lookup instead goes
        /// through AspectUtil.ContainsType, so an entity whose type only contains a registered type
        /// gets no item here.
        /// </summary>
        public ITrackItem CreateItemFromEntity(Entity entityInstance, ITrack parentTrack)
        {
            foreach (ValueSourceWrapperBinding binding in valueSourceWrapperBindings)
            {
                if (binding.EntityType == entityInstance.TypeResource)
                {
                    List<object> arguments = new List<object>() { parentTrack, entityInstance };

                    Type[] types = new Type[arguments.Count];
                    for (int i = 0; i < arguments.Count; i++)
                    {
                        types[i] = arguments[i].GetType();
                    }

                    System.Reflection.ConstructorInfo constructor = binding.TrackItemType.GetConstructor(types);
                    if (constructor != null)
                    {
                        try
                        {
                            // Reflection wraps any exception from the constructor in
                            // TargetInvocationException, so the real cause is found in
                            // InnerException.
                            return constructor.Invoke(arguments.ToArray()) as ITrackItem;
                        }
                        catch (System.Reflection.TargetInvocationException exception)
                        {
                            // A SequenceInvalidException is shown to the user as a warning and the
                            // entity gets no item. Any other exception is rethrown with a bare
                            // throw, which keeps the original stack trace.
                            if (exception.InnerException is SequenceInvalidException)
                            {
                                Dialog.ShowWarning(exception.InnerException.Message);
                                return null;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Both builders clear their list first, so calling this again replaces the registrations
        /// instead of adding duplicates.
        /// </summary>
        public void CreateBindings()
        {
            CreateValueSourceWrapperBindings();
            CreateEntityWrapperBindings();
        }

        /// <summary>
        /// Convenience overload that creates the entity with no initial property values.
        /// </summary>
        public Entity CreateEntity(Entity parent, ResourceID typeResource, string entityName, bool exposeInGraph = false)
        {
            return CreateEntity(parent, typeResource, entityName, null, exposeInGraph);
        }

        public Entity CreateEntity(Entity parent, ResourceID typeResource, string entityName, Dictionary<string, object> properties, bool exposeInGraph = false)
        {
            // The requested name is replaced by what EntityNaming.GetUniqueEntityName returns for
            // this type and parent before the entity is created.
            entityName = Tools.Editor.Model.EntityNaming.GetUniqueEntityName(typeResource, parent, entityName);

            return EntityCommands.CoreEntityCommands.CreateEntity(parent, typeResource, entityName, properties, exposeInGraph, null);
        }
        #endregion

        #region internal/protected -------
        /// <summary>
        /// Collects the distinct property type strings of all value bindings, in registration
        /// order. For example, float32 is listed by several bindings but appears only once in the
        /// result.
        /// </summary>
        public List<string> GetSupportedPropertyTypes()
        {
            List<string> retVal = new List<string>();
            foreach (ValueSourceWrapperBinding binding in valueSourceWrapperBindings)
            {
                foreach (string propertyType in binding.SupportedPropertyTypes)
                {
                    if (!retVal.Contains(propertyType))
                    {
                        retVal.Add(propertyType);
                    }
                }
            }
            return retVal;
        }
        #endregion

        #region private --------------------
        /// <summary>
        /// Only the first call does any work. With disposing false, as from the finalizer, the
        /// managed lists are not touched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    valueSourceWrapperBindings.Clear();
                    entityWrapperBindings.Clear();
                }
            }

            disposed = true; 
        }

        /// <summary>
        /// Uses exact Type equality, so a subclass of a registered item class does not match and
        /// null is returned.
        /// </summary>
        private ResourceID GetResourceIDOfMatchingItemWrapperType(Type type)
        {
            foreach (ValueSourceWrapperBinding info in valueSourceWrapperBindings)
            {
                if (info.TrackItemType == type)
                {
                    return info.EntityType;
                }
            }
            return null;
        }

        /// <summary>
        /// Each Create call takes the item class, a display name, a flag, the entity type resource,
        /// the supported property type strings or null, and the allowed parent track wrapper types
        /// or null. Entries earlier in this list take precedence in type-based lookups.
        /// </summary>
        private void CreateValueSourceWrapperBindings()
        {
            valueSourceWrapperBindings.Clear();

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(CurveItem), "Curve Item", true, "[modules:/runtime.sequence2.moduleinfo?ZFloatCurveSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?float32.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(InterpolateFloatToOriginalValueItem), "Interpolate Float to Original Value Item", true, "[modules:/runtime.sequence2.moduleinfo?ZInterpolateFloatToOriginalValueItem.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?float32.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(Vector2CurveItem), "Vector2 Curve Item", true, "[modules:/runtime.sequence2.moduleinfo?ZFloat2CurveSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?svector2.class].pc_typeinfo" }, null));

            // A single binding can serve more than one property type; this one lists two.
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(Vector3CurveItem), "Vector3 Curve Item", true, "[modules:/runtime.sequence2.moduleinfo?ZFloat3CurveSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?svector3.class].pc_typeinfo", "[modules:/base.moduleinfo?scolorrgb.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(Vector4CurveItem), "Vector4 Curve Item", true, "[modules:/runtime.sequence2.moduleinfo?ZFloat4CurveSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?svector4.class].pc_typeinfo", "[modules:/base.moduleinfo?scolorrgba.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(Int32CurveItem), "Integer Curve Item", true, "[modules:/runtime.sequence2.moduleinfo?ZIntCurveSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?uint32.class].pc_typeinfo", "[modules:/base.moduleinfo?int32.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(BooleanItem), "Boolean Item", true, "[modules:/runtime.sequence2.moduleinfo?ZBooleanSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?bool.class].pc_typeinfo" }, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(EntityReferenceItem), "Entity Reference Item", true, "[modules:/runtime.sequence2.moduleinfo?ZEntityReferenceItem.class].entitytype", null, null));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(ColorItem), "Color Gradient Item", true, "[modules:/runtime.sequence2.moduleinfo?ZColorGradientSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?scolorrgb.class].pc_typeinfo" }, null));

            // This binding gives no property types and instead limits the item to one parent track
            // wrapper.
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(ActiveCameraItem), "Camera Selection Item", true, "[modules:/runtime.sequence2.moduleinfo?ZSingleActiveCameraSource.class].entitytype",
                null, new Type[] { typeof(RenderDestinationTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(EventItem), "Event Item", true, "[modules:/runtime.sequence2.moduleinfo?ZEventTrackItem.class].entitytype",
                null, new Type[] { typeof(EventTrackWrapper) }));

            // An item may be allowed under more than one track wrapper type; this one lists two.
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(TrajectoryResourceItem), "Morpheme Trajectory Resource Item", false, "[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectorySource.class].entitytype",
                null, new Type[] { typeof(RegularTrajectoryTrackWrapper), typeof(CharacterTrajectoryTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(FovResourceItem), "Morpheme FOV (Field of View) Resource Item", false, "[modules:/runtime.morpheme.moduleinfo?ZMorphemeFoVSource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?float32.class].pc_typeinfo" }, null));
            
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(BoneResourceItem), "Morpheme Character Bone Resource Item", false, "[modules:/runtime.morpheme.moduleinfo?ZMorphemeBoneSource.class].entitytype",
                null, new Type[] { typeof(BoneTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(GameAnimationItem), "Game Animation Item", true, "[modules:/runtime.morpheme.moduleinfo?ZGameAnimationItem.class].entitytype",
                null, new Type[] { typeof(BoneTrackWrapper) }));

            // This binding sets both a property type and a set of allowed parent track wrappers.
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(CurveTrajectoryItem), "Curve Trajectory Item", true, "[modules:/runtime.sequence2.moduleinfo?ZEulerAngleTrajectorySource.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?smatrix43.class].pc_typeinfo" }, new Type[] { typeof(RegularTrajectoryTrackWrapper), typeof(CharacterTrajectoryTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(SoundAmbienceItem), "SoundAmbience Item", true, "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceSequenceItem.class].entitytype",
                null, new Type[] { typeof(SoundAmbienceTrackWrapper) }));
            
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(SoundAmbienceControllerItem), "SoundAmbienceController Item", true, "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceControllerItem.class].entitytype",
                null, new Type[] { typeof(SoundAmbienceControllerTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(AudioItem), "Audio Item", false, "[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceItem.class].entitytype",
                null, new Type[] { typeof(AudioTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(CameraTrajectoryInterpolationItem), "Camera Trajectory Interpolation Item", true, "[modules:/runtime.sequence2.moduleinfo?ZCameraInterpolationItem.class].entitytype",
                null, new Type[] { typeof(RegularTrajectoryTrackWrapper) }));

            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(CameraFovInterpolationItem), "Camera Fov Interpolation Item", true, "[modules:/runtime.sequence2.moduleinfo?ZCameraFovInterpolationItem.class].entitytype",
                new string[] { "[modules:/base.moduleinfo?float32.class].pc_typeinfo" }, null));

            // This must come after every other registration, because OriginalValueItem receives
            // the union of the property types gathered so far. Its own entry is added only after
            // that union is computed.
            List<string> types = GetSupportedPropertyTypes();
            valueSourceWrapperBindings.Add(ValueSourceWrapperBinding.Create(typeof(OriginalValueItem), "Original Value Item", true, "[modules:/runtime.sequence2.moduleinfo?ZOriginalValueItem.class].entitytype",
                types, null));
        }
        
        /// <summary>
        /// Node wrapper registrations. Because CreateNodeFromEntity matches with
        /// AspectUtil.ContainsType, the order decides which wrapper is built when an entity's type
        /// satisfies more than one entry.
        /// </summary>
        private void CreateEntityWrapperBindings()
        {
            entityWrapperBindings.Clear();

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(SequenceEntityWrapper), "[modules:/runtime.sequence2.moduleinfo?ZSequenceEntity.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(NamedGroupWrapper), "[modules:/runtime.sequence2.moduleinfo?ZNamedGroup.class].entitytype"));
            
            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(EntityTrackGroupWrapper), "[modules:/runtime.sequence2.moduleinfo?ZEntityGroup.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(EntityPropertyTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZEntityPropertyTrack.class].entitytype"));

            // Several of these wrapper classes also appear as parent track types in the value
            // source bindings, which is how items are tied to the tracks they may sit on.
            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(RegularTrajectoryTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZTrajectoryTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(RenderDestinationTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZRenderDestinationTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(EventTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZEventTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(CharacterTrajectoryTrackWrapper), "[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectoryTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(BoneTrackWrapper), "[modules:/runtime.morpheme.moduleinfo?ZMorphemeBoneTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(SoundAmbienceTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceSequenceTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(SoundAmbienceControllerTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceControllerTrack.class].entitytype"));

            entityWrapperBindings.Add(EntityWrapperBinding.Create(typeof(AudioTrackWrapper), "[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceTrack.class].entitytype"));
        }
        #endregion
        #endregion
    }
}
