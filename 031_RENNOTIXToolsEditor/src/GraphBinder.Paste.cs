/*
 * Handles the graph view's bookkeeping around one context entity. It draws the pin connections and
 * entity references that are visible. It binds each entity to a graph element (EntityBinder),
 * whose element is refreshed from the entity's extra data and category. After a paste, it moves
 * the pasted entities so they do not overlap siblings and, where needed, land in the current view.
 * Graph positions are stored as entity extra data under GraphLocalPositionKey, so pasted positions
 * are read with GetGraphPosition, shifted, then written back through CoreEntityCommands inside one
 * BeginCommand/EndCommand pair. It also handles history navigation and type checks for reference
 * properties.
 */
using System;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;

using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Editor.EntityCommands;
using Model = RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Tools.Editor
{
    public sealed partial class GraphBinder : StrictDisposable, IElementCustomizationProvider
    {
        /// <summary>
        /// Extra-data keys. Each string is both the storage key on the entity and the value
        /// UpdateFromExtraData compares against to pick which element property to refresh.
        /// </summary>
        public static readonly string GraphLocalPositionKey = "GraphLocalPosition";
        public static readonly string GraphExpandedOriginKey = "GraphExpandedOrigin";
        public static readonly string GraphExpandedSizeKey = "GraphExpandedSize";
        public static readonly string GraphCommentKey = "GraphComment";
        public static readonly string GraphCommentBoxesKey = "GraphCommentBoxes";

        /// <summary>
        /// Green, with the graph control's connection transparency as its alpha.
        /// </summary>
        private static readonly Color ENTITY_EXPOSITION_COLOR = Color.FromArgb(GraphControl.GraphControl.CONNECTION_TRANSPARENCY, Color.Green);
        /// <summary>
        /// Step added to every pasted position until none lies within 20 units of a sibling. For
        /// example, (100,100) becomes (140,140), then (180,180).
        /// </summary>
        private static readonly PointD pasteOffset = new PointD(40, 40);

        #region Methods for if an entity/pin connection is in view

        /// <summary>
        /// Returns false for a null or IsNull reference and for an ID the Scene cannot find.
        /// Otherwise the answer comes from IsEntityInView on the target.
        /// </summary>
        private bool IsTargetInView(EntityReference reference)
        {
            if (reference == null || reference.IsNull)
                return false;

            Entity toEntity = Scene.FindEntity(reference.entityID);
            return toEntity != null && IsEntityInView(toEntity);
        }

        /// <summary>
        /// A reference counts as visible only when both its source and its target entity are in
        /// view.
        /// </summary>
        private bool IsReferenceInView(Entity fromEntity, EntityReference entityReference)
        {
            return IsEntityInView(fromEntity) && IsTargetInView(entityReference);
        }

        /// <summary>
        /// True if any one of the info's references has both ends in view. An info with no
        /// references yields false.
        /// </summary>
        private bool IsReferenceInView(EntityReferenceInfo referenceInfo)
        {
            return referenceInfo.GetEntityReferences().Any(entityReference => IsReferenceInView(referenceInfo.FromEntity, entityReference));
        }

        #endregion

        /// <summary>
        /// Non-forward pin connections come first, then references from visible entities, then the
        /// three kinds of forwarding. Highlighting runs last, so it works on signalledConnections
        /// as left by the adds before it.
        /// </summary>
        private void AddAllConnectionsInView()
        {
            AddPinConnections(ContextEntity);
            AddEntityReferencesFromEntities(EntitiesInView);
            AddPinConnectionForwardings(ContextEntity);
            AddEntityReferenceForwardings(ContextEntity);
            AddExposedEntityForwardings(ContextEntity);
            HighlightSignalledConnections();
        }

        /// <summary>
        /// Lazy sequence of the context entity plus its direct children, filtered by
        /// IsEntityInView. It is re-evaluated on every enumeration, so it follows the current view.
        /// </summary>
        private IEnumerable<Entity> EntitiesInView
        {
            get
            {
                IEnumerable<Entity> entities = new Entity[] { ContextEntity }.Concat(ContextEntity.Children);
                return entities.Where(IsEntityInView);
            }
        }

        /// <summary>
        /// Only exposed slots with a non-null value get an alias. The target is looked up among
        /// this entity's children, and the nested exposed entity name is passed along with it.
        /// </summary>
        private void AddExposedEntityForwardings(Entity entity)
        {
            foreach (ExposedEntityInfo exposedEntityInfo in entity.ExposedEntityInfos)
            {
                EntityReference exposedEntity = entity.GetExposedEntity(exposedEntityInfo.Name);
                if (!exposedEntity.IsNull)
                {
                    Entity toEntity = entity.FindChild(exposedEntity.entityID);
                    AddExposedEntityAlias(entity, exposedEntityInfo.Name, toEntity, exposedEntity.exposedEntity);
                }
            }
        }

        /// <summary>
        /// Only exposed properties of type EntityReference or List&lt;EntityReference&gt; are
        /// considered. Each property reference aliased to such a property adds one alias.
        /// </summary>
        private void AddEntityReferenceForwardings(Entity entity)
        {
            foreach (PropertyInfo exposedPropertyInfo in entity.ExposedProperties)
            {
                if (IsRefOrRefArrayProperty(exposedPropertyInfo))
                {
                    foreach (PropertyReference aliasPropertyReference in entity.GetPropertyAliases(exposedPropertyInfo.Name))
                    {
                        AddEntityReferenceAlias(entity, exposedPropertyInfo, aliasPropertyReference);
                    }
                }
            }
        }

        private void AddEntityReferencesFromEntities(IEnumerable<Entity> entities)
        {
            foreach (Entity entity in entities)
            {
                AddEntityReferencesFromEntity(entity);
            }
        }

        /// <summary>
        /// Precondition: the entity must already be in view. EntitiesInView is the filtered source
        /// used by AddAllConnectionsInView.
        /// </summary>
        private void AddEntityReferencesFromEntity(Entity entity)
        {
            G2Debug.Assert(IsEntityInView(entity));
            AddEntityReferences(FindInViewReferencesFromEntity(entity));
        }

        /// <summary>
        /// Handles the connections that are not forwards; AddPinConnectionForwardings takes the
        /// rest. Both use the same IsPinForward test against the document's scene entity, so each
        /// connection is added by exactly one of the two.
        /// </summary>
        private void AddPinConnections(Entity entity)
        {
            foreach (PinConnection pinConnection in entity.PinConnections)
            {
                if (!PinConnection.IsPinForward(pinConnection, Document.SceneEntity))
                    AddSignalPinConnection(pinConnection);
            }
        }

        /// <summary>
        /// Collects highlights for every signalled connection first and then applies them in a
        /// single Highlight call. The list is presized to the number of signalled connections.
        /// </summary>
        private void HighlightSignalledConnections()
        {
            var itemsToHighlight = new List<Tuple<IPinConnection, int>>(signalledConnections.Count);
            foreach (var item in signalledConnections)
            {
                PinConnection pinConnection = item.Key;
                CollectHighlights(pinConnection, itemsToHighlight);
            }

            Highlight(itemsToHighlight);
        }

        private void AddPinConnectionForwardings(Entity entity)
        {
            foreach (PinConnection pinConnection in entity.PinConnections)
            {
                if (PinConnection.IsPinForward(pinConnection, Document.SceneEntity))
                    AddSignalPinConnection(pinConnection);
            }
        }

        #region Entity binding

        private sealed partial class EntityBinder
        {
            /// <summary>
            /// Caption of the extra pin that represents the entity itself as a reference target.
            /// </summary>
            internal const string THIS_ENTITY_PIN_CAPTION = "[this]";

            private IElement element;
            private IPin thisPin;
            private Entity entity;
            private EntityCategory category;
            private readonly GraphBinder graphBinder;
            /// <summary>
            /// Rebuilt by UpdateReferencingEntities and emptied by ClearReferencingEntities.
            /// </summary>
            private readonly List<Entity> referencingEntities = new List<Entity>();
            private ErrorMessage currentErrorMsg;

            /// <summary>
            /// SetupElement runs only after the binder, element and entity fields are assigned,
            /// since it works on them.
            /// </summary>
            public EntityBinder(GraphBinder graphBinder, IElement element, Entity entity)
            {
                this.graphBinder = graphBinder;
                this.element = element;
                this.entity = entity;
                SetupElement();
            }

            public IElement Element { get { return element; } }
            public string StateValue { get { return element.StateValue; } set { element.StateValue = value; } }
            public Entity Entity { get { return entity; } }
            public IPin ThisPin { get { return thisPin; } }
            /// <summary>
            /// Exposes the live list rather than a copy, so a caller enumerating it sees later
            /// clears and adds.
            /// </summary>
            public IEnumerable<Entity> ReferencingEntities { get { return referencingEntities; } }

            public void ClearReferencingEntities()
            {
                referencingEntities.Clear();
            }

            /// <summary>
            /// Comment boxes may be stored either as a ready list or in serialized string form. Any
            /// other type, or a missing key, gives null.
            /// </summary>
            public static List<ElementCommentBox> GetCommentBoxes(Entity entity)
            {
                object value;
                if (entity.TryGetExtraData(GraphBinder.GraphCommentBoxesKey, out value))
                {
                    if (value is List<ElementCommentBox>)
                    {
                        return (List<ElementCommentBox>)value;
                    }
                    else if (value is String)
                    {
                        return ElementCommentBox.DeserializeCommentBoxesFromString((String)value);
                    }
                }

                return null;
            }

            /// <summary>
            /// Refreshes the one element property tied to the given key. A missing key resets it:
            /// position and origin go to (0,0), the size to the minimum expanded size, the comment
            /// to empty. Present values are cast directly, so a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public void UpdateFromExtraData(string key)
            {
                object localPositionValue;
                bool hasLocalPosition = entity.TryGetExtraData(key, out localPositionValue);

                if (key == GraphBinder.GraphLocalPositionKey)
                {
                    if (hasLocalPosition)
                    {
                        element.LocalPosition = (PointD)localPositionValue;
                    }
                    else
                    {
                        element.LocalPosition = new PointD(); // (0.0, 0.0)
                    }
                }
                else if (key == GraphBinder.GraphExpandedSizeKey)
                {
                    if (hasLocalPosition)
                    {
                        element.ExpandedSize = (SizeD)localPositionValue;
                    }
                    else
                    {
                        element.ExpandedSize = element.MinimumExpandedSize;
                    }
                }
                else if (key == GraphBinder.GraphExpandedOriginKey)
                {
                    if (hasLocalPosition)
                    {
                        element.ExpandedOrigin = (PointD)localPositionValue;
                    }
                    else
                    {
                        element.ExpandedOrigin = new PointD(0, 0);
                    }
                }
                else if (key == GraphBinder.GraphCommentKey)
                {
                    if (hasLocalPosition)
                    {
                        element.Comment = (String)localPositionValue;
                    }
                    else
                    {
                        element.Comment = "";
                    }
                }
                else if (key == GraphBinder.GraphCommentBoxesKey)
                {
                    // Boxes change only for a string value. Existing boxes are removed first so
                    // that a reload does not duplicate them. A missing key leaves the current
                    // boxes untouched.
                    if (hasLocalPosition && localPositionValue is String)
                    {
                        element.RemoveAllCommentBoxes();
                        List<ElementCommentBox> boxes = ElementCommentBox.DeserializeCommentBoxesFromString((String) localPositionValue);

                        if (boxes != null)
                        {
                            foreach (ElementCommentBox commentBox in boxes)
                            {
                                element.AddCommentBox(commentBox);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Recomputes the category, then refreshes only the icon and header colors.
            /// UpdateColors also refreshes the background, frame and pins.
            /// </summary>
            public void UpdateCategory()
            {
                category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(entity);
                UpdateIcon();

                element.HeaderTextColor = GetHeaderTextColor();
                element.HeaderColor = GetHeaderColor();
            }

            /// <summary>
            /// Input pins are looked up on the left placement and output pins on the right, by pin
            /// name. Reference pins are recolored only for reference-typed properties that are not
            /// hidden in the editor.
            /// </summary>
            public void UpdateColors()
            {
                UpdateIcon();

                element.BackgroundColor = GetBackgroundColor();
                element.FrameColor = GetFrameColor();
                element.HeaderTextColor = GetHeaderTextColor();
                element.HeaderColor = GetHeaderColor();

                IPin pin;
                foreach (PinInfo pinInfo in Entity.InputPinInfos)
                {
                    pin = element.GetPinFromName(RENNOTIX.Tools.GraphControl.Placement.Left, pinInfo.Name);
                    pin.InnerColor = GetSignalPinColor(pinInfo);
                }
                foreach (PinInfo pinInfo in Entity.OutputPinInfos)
                {
                    pin = element.GetPinFromName(RENNOTIX.Tools.GraphControl.Placement.Right, pinInfo.Name);
                    pin.InnerColor = GetSignalPinColor(pinInfo);
                }
                foreach (PropertyInfo propertyInfo in Entity.PropertyInfos)
                {
                    if (!propertyInfo.IsEditorHidden && IsRefOrRefArrayProperty(propertyInfo))
                        UpdateReferencePinColor(propertyInfo.Name);
                }
            }

            public void EntityRenamed(string name)
            {
                element.Header = name;
            }

            /// <summary>
            /// Rebuilds from the whole scene: the list is cleared and the this-pin color reset
            /// before re-adding. Without this, entities that no longer reference this one would
            /// stay listed and colored.
            /// </summary>
            public void UpdateReferencingEntities()
            {
                IEnumerable<EntityReferenceInfo> references = Util.GetAllEntityReferencesTo(graphBinder.Scene, new Entity[] { entity });
                referencingEntities.Clear();
                thisPin.ResetInnerColor();
                references.Run(refEntity => AddReferencingEntity(refEntity.FromEntity));
            }
        }

        #endregion

        public void UpdateBinderCategories()
        {
            entityBinders.Values.Run(entityBinder => entityBinder.UpdateCategory());
        }

        /// <summary>
        /// Returns null for an entity with no bound element.
        /// </summary>
        private EntityBinder GetBinderFromEntity(Entity entity)
        {
            EntityBinder binder;
            return entityBinders.TryGetValue(entity, out binder) ? binder : null;
        }

        /// <summary>
        /// Does nothing for a null or parentless entity. Otherwise it selects the entity and makes
        /// its parent the context, so the entity is shown in the graph before the zoom and focus.
        /// </summary>
        public static void FindAndFocusEntity(Entity entity)
        {
            if (entity == null || entity.Parent == null)
                return;

            Singleton<SelectionManager>.Instance.SetActiveSelection<Entity>(new List<Entity>() { entity });
            CoreEntityCommands.SetContextEntity(entity.Parent);
            MainForm.MainApplicationForm.GraphView.ZoomToSelected();
            MainForm.MainApplicationForm.GraphView.ActivateAndFocus();
        }

        /// <summary>
        /// The element's Tag is expected to hold its EntityBinder. Any other Tag makes the cast
        /// throw.
        /// </summary>
        private static EntityBinder GetBinderFromElement(IElement element)
        {
            return (EntityBinder) element.Tag;
        }

        #region Paste support

        /// <summary>
        /// Wrapped in one command so that every position change made here forms a single step. Only
        /// entities shown in the graph are moved. Those whose parent is not the context entity only
        /// get sibling-unique positions. Those under the context are grouped by their old parent,
        /// looked up in newToOldParentIDMap by new ID. An ID missing from that map throws
        /// KeyNotFoundException.
        /// </summary>
        private void OnEntitiesPasted(IEnumerable<Entity> newEntities, CopyMethod copyMethod, Dictionary<EntityID, EntityID> newToOldParentIDMap)
        {
            CommandManager.BeginCommand("Move pasted entities in Graph");

            IEnumerable<Entity> graphEntities = newEntities.Where(entity => entity.ShownInGraph);
            IEnumerable<Entity> entitiesWithSelectedParent = graphEntities.Where(entity => entity.Parent == ContextEntity);
            // Both sequences are deferred, so they are re-filtered each time they are enumerated
            // below.
            IEnumerable<Entity> entitiesWithNonSelectedParent = graphEntities.Except(entitiesWithSelectedParent);

            SetGraphPositions(FindUniquePositions(entitiesWithNonSelectedParent));

            IEnumerable<IGrouping<EntityID, Entity>> entitiesGroupedByParent = entitiesWithSelectedParent.GroupBy(entity => newToOldParentIDMap[entity.ID]);

            foreach (IGrouping<EntityID, Entity> group in entitiesGroupedByParent)
            {
                EntityID oldParentID = group.Key;
                Dictionary<Entity, PointD> uniquePositions = FindUniquePositions(group);

                // Pasting back into the same parent keeps the nudged positions only if every
                // estimated box stays visible. Otherwise the group is recentred in the view and
                // the control zooms if the elements are still outside it.
                if (oldParentID == ContextEntity.ID && uniquePositions.All(IsGraphPositionInView))
                {
                    SetGraphPositions(uniquePositions);
                }
                else
                {
                    SetGraphPositions(GetInViewPositions(group));
                    IEnumerable<IElement> pastedElements = group.ToList().Select(GetGraphElementFromEntity); // group.ToList() to avoid potentially modifying the enumeration while enumerating

                    graphControl.ZoomToElementsIfOutsideView(pastedElements);
                }
            }

            IEnumerable<IElement> entitiesWithSelectedParentElements = entitiesWithSelectedParent.Select(GetGraphElementFromEntity);
            // Sent after all positions are set, so the graph control sees the final layout.
            graphControl.NotifyChildrenMoved(entitiesWithSelectedParentElements);
            CommandManager.EndCommand();
        }

        /// <summary>
        /// The fixed-size estimate from GetEstimatedBoundingRectangle must lie wholly inside the
        /// view rectangle.
        /// </summary>
        private bool IsGraphPositionInView(KeyValuePair<Entity, PointD> entityWithPosition)
        {
            return ((RectangleD)graphControl.ViewRectangle).Contains(GetEstimatedBoundingRectangle(entityWithPosition));
        }

        /// <summary>
        /// Shifts the group rigidly so the centre of its combined box meets the view centre. For
        /// example, a box centre of (500,300) and a view centre of (100,100) move every position by
        /// (-400,-200). The result is then nudged for uniqueness.
        /// </summary>
        private Dictionary<Entity, PointD> GetInViewPositions(IEnumerable<Entity> entities)
        {
            RectangleD boundingBox = GetEstimatedBoundingRectangle(entities);
            RectangleD inViewBounds = boundingBox;
            PointD centerOffset = ((RectangleD)graphControl.ViewRectangle).Center - boundingBox.Center;
            inViewBounds.Offset(centerOffset.X, centerOffset.Y);

            var positionsOffsetByBounds = GetOffsetPositions(GetGraphPositions(entities), inViewBounds.Location - boundingBox.Location);
            return FindUniquePositions(positionsOffsetByBounds);
        }

        private static Dictionary<Entity, PointD> FindUniquePositions(IEnumerable<Entity> entities)
        {
            return FindUniquePositions(GetGraphPositions(entities));
        }

        /// <summary>
        /// Offsets the whole set together, so relative layout is kept. Each pass shifts every
        /// position by (40,40) and then re-checks all of them.
        /// </summary>
        private static Dictionary<Entity, PointD> FindUniquePositions(Dictionary<Entity, PointD> positions)
        {
            Dictionary<Entity, PointD> positionsAccumulator = positions;
            while (!AreUniquePositions(positionsAccumulator))
            {
                positionsAccumulator = GetOffsetPositions(positionsAccumulator, pasteOffset);
            }

            return positionsAccumulator;
        }

        /// <summary>
        /// The pasted entities are passed as exclusions. Pasted items are therefore compared only
        /// with their pre-existing graph siblings, never with each other.
        /// </summary>
        private static bool AreUniquePositions(Dictionary<Entity, PointD> positions)
        {
            return positions.All(pair => IsUniquePosition(pair, positions.Keys));
        }

        private static bool IsUniquePosition(KeyValuePair<Entity, PointD> entityPositionPair, IEnumerable<Entity> entitiesToExclude)
        {
            // Uses the entity's Parent directly, so an entity without a parent throws
            // NullReferenceException here.
            IEnumerable<Entity> siblings = entityPositionPair.Key.Parent.Children.Except(entitiesToExclude.Concat(new [] { entityPositionPair.Key }));
            IEnumerable<Entity> graphSiblings = siblings.Where(entity => entity.ShownInGraph);
            // Needs a squared distance strictly above 400. Points 12 and 16 apart give
            // 144+256=400, which is not unique.
            return graphSiblings.All(sibling => PointD.DistanceSqr(GetGraphPosition(sibling), entityPositionPair.Value) > G2Math.Sqr(20f));
        }

        /// <summary>
        /// Builds a new dictionary and leaves the input unchanged.
        /// </summary>
        private static Dictionary<Entity, PointD> GetOffsetPositions(Dictionary<Entity, PointD> positions, PointD offset)
        {
            return positions.ToDictionary(pair => pair.Key, pair => pair.Value + offset);
        }

        #endregion

        /// <summary>
        /// Falls back to (0,0) when the key is absent or holds something other than a PointD,
        /// unlike UpdateFromExtraData, which casts.
        /// </summary>
        private static PointD GetGraphPosition(Entity entity)
        {
            object value;
            PointD localPosition = new PointD(0, 0);
            if (entity.TryGetExtraData(GraphLocalPositionKey, out value) && value is PointD)
            {
                localPosition = (PointD) value;
            }

            return localPosition;
        }

        /// <summary>
        /// ToDictionary throws ArgumentException if the same entity appears twice.
        /// </summary>
        private static Dictionary<Entity, PointD> GetGraphPositions(IEnumerable<Entity> entities)
        {
            return entities.ToDictionary(entity => entity, GetGraphPosition);
        }

        /// <summary>
        /// Each call issues its own SetExtraData command. In OnEntitiesPasted these fall inside the
        /// outer BeginCommand/EndCommand pair.
        /// </summary>
        private static void SetGraphPosition(Entity entity, PointD newPosition)
        {
            CoreEntityCommands.SetExtraData("Move pasted entity in Graph", entity, GraphLocalPositionKey, newPosition);
        }

        private static void SetGraphPositions(Dictionary<Entity, PointD> uniquePositions)
        {
            foreach (var pair in uniquePositions)
            {
                SetGraphPosition(pair.Key, pair.Value);
            }
        }
        #region History Utility Methods

        /// <summary>
        /// The settingContextEntity guard is held for the whole step. History entries whose ID no
        /// longer resolves in the scene are dropped until one resolves or removal fails. The
        /// toolbar is updated even when no entity is found.
        /// </summary>
        private void HistoryNavigationOccurred()
        {
            using (settingContextEntity.Set())
            {
                Entity entity = null;
                while (entity == null)
                {
                    var currentID = new EntityID(history.Current);
                    entity = Document.SceneEntity.FindEntity(currentID);
                    if (entity == null)
                    {
                        if (!history.RemoveCurrentEntry())
                            break;
                    }
                }

                if (entity != null)
                    EntityActions.SetContextEntity(entity);
                graphView.UpdateToolBar();
            }
        }
        #endregion

        #region Reference Property & Alias Validation

        /// <summary>
        /// Assumes a fixed 120x70 size instead of measuring the element. A position of (10,20)
        /// gives a box from (10,20) to (130,90).
        /// </summary>
        private static RectangleD GetEstimatedBoundingRectangle(KeyValuePair<Entity, PointD> entityWithPosition)
        {
            //Size range (small-Medium)
            PointD maxSize = new PointD(120, 70);
            PointD minLoc = entityWithPosition.Value;
            PointD maxLoc = minLoc + maxSize;
            RectangleD bounds = new RectangleD(minLoc, maxLoc);

            return bounds;
        }

        /// <summary>
        /// Union of every entity's estimated box. Aggregate without a seed throws
        /// InvalidOperationException for an empty sequence.
        /// </summary>
        private static RectangleD GetEstimatedBoundingRectangle(IEnumerable<Entity> entities)
        {
            Dictionary<Entity, PointD> positions = GetGraphPositions(entities);
            IEnumerable<RectangleD> bounds = positions.Select(pair => GetEstimatedBoundingRectangle(pair));

            return bounds.Aggregate(RectangleD.Unite);
        }

        private static bool IsRefOrRefArrayProperty(PropertyInfo propertyInfo)
        {
            return IsRefOrRefArrayType(propertyInfo.DataTypeID);
        }

        private static bool IsRefOrRefArrayType(ResourceID typeResourceID)
        {
            return IsRefOrRefArrayType(TypeInfoManager.GetType(typeResourceID));
        }

        /// <summary>
        /// Matches only these two exact types, not subclasses or other collection types.
        /// </summary>
        private static bool IsRefOrRefArrayType(Type type)
        {
            return type == typeof(EntityReference) ||
                   type == typeof(List<EntityReference>);
        }

        /// <summary>
        /// Prefers the declared property type. Without property info, it falls back to the runtime
        /// type of the stored value.
        /// </summary>
        private static bool IsRefArrayProperty(Entity entity, string propertyName)
        {
            PropertyInfo propertyInfo;
            bool hasPropertyInfo = entity.TryGetPropertyInfo(propertyName, out propertyInfo);

            if (hasPropertyInfo)
            {
                return TypeInfoManager.GetType(propertyInfo.DataTypeID) == typeof(List<EntityReference>);
            }

            object property = entity.EntityData.GetPropertyValue(propertyName);
            return property is List<EntityReference>;
        }

        /// <summary>
        /// Normalises a reference value to a list. A single reference is wrapped in a new list,
        /// while a list is returned as the same instance, so changing it changes the property
        /// value. Any other type fails the debug check and yields null.
        /// </summary>
        private static List<EntityReference> GetReferenceValueAsList(object value)
        {
            if (value == null)
                return new List<EntityReference>();

            if (value is EntityReference)
                return new List<EntityReference>() { (EntityReference)value };

            if (value is List<EntityReference>)
                return (List<EntityReference>)value;

            G2Debug.Fail("Unexpected property reference type {0}", value.GetType());
            return null;
        }

        /// <summary>
        /// Requires both the property name and support for the spatial entity type.
        /// </summary>
        private static bool IsTransformParentProperty(Entity fromEntity, string fromPropertyName)
        {
            return fromPropertyName == "m_eidParent" && fromEntity.SupportedTypes.Contains("ZSpatialEntity");
        }
        #endregion
    }
}
