/*
 * Builds and updates the graph control's picture of one context entity: the context element, one
 * element per visible child, and the connections between them for signal pin connections, entity
 * references, reference aliases and exposed-entity aliases. Each connection kind is first turned
 * into a ConnectionDescription, and one shared pair of routines then adds or removes the drawn
 * connection and any red placeholder pins. Rebuild throws everything away and recreates it in a
 * fixed order: context element, child elements, connections, then selection. The entityBinders,
 * localConnections, forwards and directPins maps are shared state that must stay in step with the
 * graph control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor
{
    public sealed partial class GraphBinder : StrictDisposable, IElementCustomizationProvider
    {
        /// <summary>
        /// Empties every lookup map and the graph control together, so no binder, drawn connection
        /// or forward record outlives the elements it refers to.
        /// </summary>
        private void Clear()
        {
            // Gadget customizations are disposed before the binders are dropped, because nothing
            // can reach them once entityBinders is cleared.
            foreach (var entity in entityBinders.Values)
            {
                if (entity.Element != null)
                    if (entity.Element.ElementGadgetCustomization != null)
                        entity.Element.ElementGadgetCustomization.Dispose();
            }
            // After this call GetGraphElementFromEntity and GetBinderFromEntity find nothing until
            // Rebuild adds the elements again.
            entityBinders.Clear();
            graphControl.Clear();
            localConnections.Clear();
            forwards.Clear();
            directPins.Clear();
        }

        /// <summary>
        /// Switches the view to a new ContextEntity while keeping the scroll and zoom that each
        /// context entity had before.
        /// </summary>
        private void UpdateFromContextEntity()
        {
            // This has to run before graphControl is rebuilt, while ContextElement is still the
            // old context's element, so the view is stored under the entity being left.
            SaveContextViewInfo();
            graphPath.ContextEntity = ContextEntity;
            Rebuild();
            // Restoring comes after Rebuild because the view applies to the newly built elements;
            // a context seen for the first time has no stored view and is zoomed to fit instead.
            var loaded = LoadContextViewInfo();
            if (!loaded)
                graphControl.ZoomToAll();
            // No history entry is added while settingContextEntity is set.
            if (!settingContextEntity.IsSet)
                history.NewEntry(ContextEntity.ID.ToString());
            graphView.UpdateToolBar();
        }

        /// <summary>
        /// Drops all elements and connections and recreates them from the scene for the current
        /// ContextEntity.
        /// </summary>
        private void Rebuild()
        {
            // rebuildingGraph stays set for the whole rebuild, so the per-connection coloring
            // updates in AddEntityReference and the alias methods are skipped and
            // UpdateAllReferencingEntities does that work once instead.
            using (rebuildingGraph.Set())
            {
                graphControl.BeginUpdate();
                Clear();
                // The context element has to exist first, because AddNonContextEntities looks it
                // up to use as the parent of every child element.
                AddContextEntity();
                AddNonContextEntities(ContextEntity.Children);

                if (graphView.UserOptions.EnableExternalReferenceColoring)
                    UpdateAllReferencingEntities();
                
                // Connections come after all elements, since each ConnectionDescription resolves
                // its end elements through GetGraphElementFromEntity.
                AddAllConnectionsInView();
                graphControl.ContextElement = GetGraphElementFromEntity(ContextEntity);
                UpdateSceneIssues();
                UpdateSelectionInGraph();
                graphControl.EndUpdate();
                // Raised after EndUpdate, so handlers see the finished graph.
                RaiseGraphElementsRebuilt();
            }
        }

        private void RaiseGraphElementsRebuilt()
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = GraphElementsRebuilt;
            if (handler != null)
                handler();
        }

        private void OnErrorMsgChanged()
        {
            // Forwards the error-list change to every entity binder.
            entityBinders.Values.Run(entityBinder => entityBinder.OnErrorMsgChanged());
        }

        private void OnErrorMsgRemoved()
        {
            entityBinders.Values.Run(entityBinder => entityBinder.OnErrorMsgRemoved());
        }

        private void OnErrorMsgAdded(ErrorMessage errorMsg)
        {
            entityBinders.Values.Run(entityBinder => entityBinder.OnErrorMsgAdded(errorMsg));
        }

        /// <summary>
        /// Creates the top-level element for ContextEntity and links it to its binder both ways: by
        /// entity in entityBinders and by element through Tag.
        /// </summary>
        private void AddContextEntity()
        {
            var element = CreateContextElement();
            var entityBinder = new EntityBinder(this, element, ContextEntity);
            entityBinders.Add(ContextEntity, entityBinder);
            element.Tag = entityBinder;
        }

        private IElement CreateContextElement()
        {
            // A null parent makes this a top-level element; it is created expanded so the children
            // can be placed inside it.
            var element = graphControl.CreateElement(null);
            element.IsExpandable = true;
            element.IsExpanded = true;
            // Only when the root entity is the context is its border hidden while expanded.
            if (ContextEntity == RootEntity)
            {
                element.ShowBorderWhenExpanded = false;
            }
            return element;
        }

        /// <summary>
        /// Copies the main selection into the graph. Frozen entities are left out, and ExceptNull
        /// drops selected entities that have no element in this view, for example entities outside
        /// the context.
        /// </summary>
        private void UpdateSelectionInGraph()
        {
            var entities = SelectionManager.Instance.GetMainSelection<Entity>();
            var selectedEntities = entities.Where(entity => !entity.IsFrozen);
            var selectedElements = selectedEntities.Select(entity => GetGraphElementFromEntity(entity)).ExceptNull();
            graphControl.SetSelection(selectedElements);
        }

        /// <summary>
        /// Recolors every entity in view inside one BeginUpdate/EndUpdate batch.
        /// </summary>
        private void UpdateElementColors()
        {
            graphControl.BeginUpdate();
            foreach (var entity in EntitiesInView)
            {
                var binder = GetBinderFromEntity(entity);
                binder.UpdateColors();
            }
            graphControl.EndUpdate();
        }

        /// <summary>
        /// Returns false when no view was stored for ContextEntity, so the caller can fall back to
        /// ZoomToAll.
        /// </summary>
        private bool LoadContextViewInfo()
        {
            if (!viewInfos.ContainsKey(ContextEntity))
                return false;

            var viewInfo = viewInfos[ContextEntity];
            graphControl.SetView(viewInfo.TopLeftViewPos, viewInfo.Scale);
            return true;
        }

        /// <summary>
        /// Stores the current top-left position and scale under the entity of the current context
        /// element; nothing is stored before the first build, while ContextElement is still null.
        /// </summary>
        private void SaveContextViewInfo()
        {
            if (graphControl.ContextElement != null)
            {
                var binder = GetBinderFromElement(graphControl.ContextElement);
                if (binder != null)
                    viewInfos[binder.Entity] = new ViewInfo(graphControl.TopLeftViewPos, graphControl.ViewScale);
            }
        }

        /// <summary>
        /// Any visibility change triggers a full rebuild, because IsEntityInView and
        /// ShouldShowPinConnection both depend on visibility.
        /// </summary>
        private void OnEntityVisibilityChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Draws the connection described, or updates an existing one. The return value is the new
        /// IPinConnection only when one was created here; it is null when the pins could not be
        /// found or when the connection already existed, so callers only tag and record new
        /// connections.
        /// </summary>
        private IPinConnection AddGraphConnection(ConnectionDescription connectionDescription)
        {
            // Placeholder pins must exist before PinsExistInGraph is checked, otherwise
            // connections to pins the entity no longer declares could never be drawn.
            AddMissingPinsIfNeeded(connectionDescription);

            if (!connectionDescription.PinsExistInGraph())
                return null;

            IPinConnection connection = null;
            var graphConnection = connectionDescription.GetGraphConnection(graphControl);
            if (graphConnection == null)
            {
                connection = graphControl.CreatePinConnection(connectionDescription.From.GetGraphPin(), connectionDescription.To.GetGraphPin());
                graphConnection = connection;
            }

            // Arrow head, read-only state and color are applied to existing connections too, so a
            // description built again after a change refreshes them.
            graphConnection.ShowArrowHead = connectionDescription.ShowArrowHead;
            graphConnection.IsReadOnly = connectionDescription.IsReadOnly;
            if (connectionDescription.Color != null)
                graphConnection.Color = connectionDescription.Color.Value;

            return connection;
        }

        /// <summary>
        /// Removes the drawn connection first and only then any placeholder pins; the other order
        /// would leave the placeholders in place, since they would still count as connected.
        /// </summary>
        private void RemoveGraphConnection(ConnectionDescription connectionDescription)
        {
            var graphConnection = connectionDescription.GetGraphConnection(graphControl);
            if (graphConnection != null)
            {
                graphControl.RemovePinConnection(graphConnection);
            }

            RemoveMissingPinsIfNeeded(connectionDescription);
        }

        /// <summary>
        /// A connection is shown only when it is well formed in the scene and both of its end
        /// entities are visible.
        /// </summary>
        private bool ShouldShowPinConnection(PinConnection pinConnection)
        {
            if (!PinConnection.IsWellFormed(pinConnection, Document.SceneEntity, true))
                return false;

            var fromEntity = Document.SceneEntity.FindEntity(pinConnection.FromEntity);
            var toEntity = Document.SceneEntity.FindEntity(pinConnection.ToEntity);

            // The scene graph must be coherent
            G2Debug.Assert(fromEntity != null && toEntity != null);
            
            return domService.IsEntityVisible(fromEntity) && domService.IsEntityVisible(toEntity);
        }

        /// <summary>
        /// Adds a placeholder pin for each end of a connection whose pin is not declared by its
        /// entity.
        /// </summary>
        private static void AddMissingPinsIfNeeded(ConnectionDescription connectionDescription)
        {
            AddMissingPinIfNeeded(connectionDescription.From);
            AddMissingPinIfNeeded(connectionDescription.To);
        }

        /// <summary>
        /// Each check skips a case: no element for the end, a pin the entity really has, or a
        /// placeholder already created by another connection to the same missing pin, which keeps
        /// duplicates out.
        /// </summary>
        private static void AddMissingPinIfNeeded(ElementPinDescription elementPinDescription)
        {
            if (elementPinDescription.Element == null)
                return;
            if (elementPinDescription.IsValid)
                return;
            if (elementPinDescription.GetGraphPin() != null)
                return;

            var pin = elementPinDescription.Element.CreatePin(GetMissingPinDescription(elementPinDescription.PinDescription));
            // The tag holds the plain pin name, while the visible name carries the " (missing)"
            // suffix.
            pin.Tag = elementPinDescription.PinDescription.Name;
            pin.InnerColor = Color.Red;
            pin.IsSquare = elementPinDescription.IsSquare;
        }

        /// <summary>
        /// Copies only placement and name from the original description, adding a suffix to the
        /// name.
        /// </summary>
        private static PinDescription GetMissingPinDescription(PinDescription pinDescription)
        {
            return new PinDescription
                {
                    Placement = pinDescription.Placement,
                    Name = pinDescription.Name + " (missing)",
                };  
        }

        private static void RemoveMissingPinsIfNeeded(ConnectionDescription connectionDescription)
        {
            RemoveMissingPinIfNeeded(connectionDescription.From);
            RemoveMissingPinIfNeeded(connectionDescription.To);
        }

        /// <summary>
        /// Removes a placeholder pin only when it exists, stands for an undeclared pin, and no
        /// other connection still uses it.
        /// </summary>
        private static void RemoveMissingPinIfNeeded(ElementPinDescription elementPinDescription)
        {
            if (elementPinDescription.GetGraphPin() == null)
                return;
            if (elementPinDescription.IsValid)
                return;
            if (elementPinDescription.GetGraphPin().IsConnected)
                return;

            elementPinDescription.Element.RemovePin(elementPinDescription.GetGraphPin());
        }

        /// <summary>
        /// Describes a signal pin connection. The validator's usePassedOnData output is not used
        /// here.
        /// </summary>
        private ConnectionDescription GetSignalConnectionDescription(PinConnection pinConnection)
        {
            bool usePassedOnData;
            return new ConnectionDescription
                {
                    From = GetFromElementPinDescription(pinConnection),
                    To = GetToElementPinDescription(pinConnection),
                    IsValid = Validator.ValidatePinConnection(pinConnection, Document.SceneEntity, out usePassedOnData)
                };
        }

        /// <summary>
        /// A connection whose start is an input-pin forward starts at an input pin on the left of
        /// the from entity; for example, a composite handing its input pin "In" on to a child
        /// starts at the left pin "In" of the composite. Every other connection starts at an output
        /// pin on the right.
        /// </summary>
        private ElementPinDescription GetFromElementPinDescription(PinConnection pinConnection)
        {
            var fromEntity = Document.SceneEntity.FindEntity(pinConnection.FromEntity);
            var element = GetGraphElementFromEntity(fromEntity);
            if (PinConnection.IsInputPinForward(pinConnection, Document.SceneEntity))
                return new ElementPinDescription
                    {
                        Element = element,
                        PinDescription = new PinDescription(Placement.Left, pinConnection.FromPinName),
                        IsValid = fromEntity.HasInputPinInfo(pinConnection.FromPinName)
                    };
            
            // Validity is checked against the same pin direction that picks the placement, so an
            // output name used as an input counts as missing.
            return new ElementPinDescription
                {
                    Element = element,
                    PinDescription = new PinDescription(Placement.Right, pinConnection.FromPinName),
                    IsValid = fromEntity.HasOutputPinInfo(pinConnection.FromPinName)
                };
        }

        /// <summary>
        /// Mirrors GetFromElementPinDescription: an output-pin forward ends at an output pin on the
        /// right of the to entity, every other connection at an input pin on the left.
        /// </summary>
        private ElementPinDescription GetToElementPinDescription(PinConnection pinConnection)
        {
            var toEntity = Document.SceneEntity.FindEntity(pinConnection.ToEntity);
            var element = GetGraphElementFromEntity(toEntity);
            if (PinConnection.IsOutputPinForward(pinConnection, Document.SceneEntity))
                return new ElementPinDescription
                    {
                        Element = element,
                        PinDescription = new PinDescription(Placement.Right, pinConnection.ToPinName),
                        IsValid = toEntity.HasOutputPinInfo(pinConnection.ToPinName)
                    };
            
            return new ElementPinDescription
                {
                    Element = element,
                    PinDescription = new PinDescription(Placement.Left, pinConnection.ToPinName),
                    IsValid = toEntity.HasInputPinInfo(pinConnection.ToPinName)
                };
        }

        /// <summary>
        /// Describes one entity reference as a connection from a bottom pin named after the
        /// property to a top pin on the target named after the exposed entity.
        /// </summary>
        private ConnectionDescription GetEntityReferenceDescription(Entity fromEntity, string fromPropertyName, EntityReference pointsTo)
        {
            var toEntity = fromEntity.Scene.FindEntity(pointsTo.entityID);
            G2Debug.Assert(toEntity != null);
            var element = GetGraphElementFromEntity(toEntity);

            Color color;
            // Transform-parent references get a fixed color of their own so they stand apart from
            // the BlueViolet used for every other reference.
            if (IsTransformParentProperty(fromEntity, fromPropertyName))
            {
                color = Color.FromArgb(GraphControl.GraphControl.CONNECTION_TRANSPARENCY, 180, 120, 0);
            }
            else
            {
                color = Color.FromArgb(GraphControl.GraphControl.CONNECTION_TRANSPARENCY, Color.BlueViolet);
            }

            // An empty exposed-entity name is accepted without a lookup; any other name must be
            // declared by the target, otherwise the target pin becomes a red placeholder.
            var valid = pointsTo.exposedEntity == "" || toEntity.HasExposedEntityInfo(pointsTo.exposedEntity);

            return new ConnectionDescription
                {
                    From = GetReferencePinDescription(fromEntity, fromPropertyName),
                    To = new ElementPinDescription(element, new PinDescription(Placement.Top, pointsTo.exposedEntity), valid),
                    IsValid = Validator.ValidateEntityReference(fromEntity, fromPropertyName, toEntity, pointsTo.exposedEntity),
                    BaseColor = color,
                };
        }

        /// <summary>
        /// The pin is drawn square for reference and reference-array properties and filled for
        /// reference arrays; an unknown property is not square, whatever IsRefArrayProperty
        /// returns.
        /// </summary>
        private ElementPinDescription GetReferencePinDescription(Entity entity, string propertyName)
        {
            var element = GetGraphElementFromEntity(entity);
            PropertyInfo propertyInfo;
            var valid = entity.TryGetPropertyInfo(propertyName, out propertyInfo);
            var isSquare = valid && IsRefOrRefArrayProperty(propertyInfo);
            var isFilledSquare = IsRefArrayProperty(entity, propertyName);
            
            return new ElementPinDescription(element, new PinDescription(Placement.Bottom, propertyName), isSquare, isFilledSquare);
        }

        /// <summary>
        /// The alias is drawn between two bottom pins, from the child's property to the composite's
        /// exposed property, both treated as existing pins, and it is read-only without an arrow
        /// head.
        /// </summary>
        private ConnectionDescription GetEntityEntityRefAliasDescription(Entity compositeEntity, string sCompositePinName, Entity childEntity, string sChildPinName)
        {
            var childGraphElement = GetGraphElementFromEntity(childEntity);
            var compositeGraphElement = GetGraphElementFromEntity(compositeEntity);
            return new ConnectionDescription
                {
                    From = new ElementPinDescription(childGraphElement, new PinDescription(Placement.Bottom, sChildPinName), true),
                    To = new ElementPinDescription(compositeGraphElement, new PinDescription(Placement.Bottom, sCompositePinName), true),
                    IsValid = Validator.ValidateEntityReferenceAlias(compositeEntity, sCompositePinName, new PropertyReference(childEntity.ID, sChildPinName)),
                    BaseColor = ENTITY_EXPOSITION_COLOR,
                    ShowArrowHead = false,
                    IsReadOnly = true
                };
        }

        /// <summary>
        /// Both ends are top pins treated as existing, so no placeholders are made; validity comes
        /// only from the validator.
        /// </summary>
        private ConnectionDescription GetEntityExposedEntityAliasDescription(Entity toEntity, Entity fromEntity, string fromName, string toName)
        {
            var fromElement = GetGraphElementFromEntity(fromEntity);
            var toElement = GetGraphElementFromEntity(toEntity);

            // A target with no EntityType is invalid and the validator is not called.
            bool isValid = (toEntity.EntityType != null) && Validator.ValidateExposedEntityForward(fromEntity, fromName, toEntity, toName);

            return new ConnectionDescription
                {
                    From = new ElementPinDescription(fromElement, new PinDescription(Placement.Top, fromName), true),
                    To = new ElementPinDescription(toElement, new PinDescription(Placement.Top, toName), true),
                    IsValid = isValid,
                    BaseColor = ENTITY_EXPOSITION_COLOR,
                    ShowArrowHead = false,
                };
        }

        /// <summary>
        /// Looks up the drawn connection by building the same description again; nothing is cached
        /// per connection.
        /// </summary>
        private IPinConnection FindGraphPinConnection(PinConnection pinConnection)
        {
            var description = GetSignalConnectionDescription(pinConnection);
            return description.GetGraphConnection(graphControl);
        }

        /// <summary>
        /// Draws a signal connection and records it, either as a local connection or through its
        /// forward chain.
        /// </summary>
        private void AddSignalPinConnection(PinConnection pinConnection)
        {
            if (!ShouldShowPinConnection(pinConnection))
                return;

            // We might not have yet built the elements if a message
            // is received for entities we haven't yet been notifed of.
            var fromEntity = Document.SceneEntity.FindEntity(pinConnection.FromEntity);
            // If either end has no element yet, an incremental add cannot work, so the whole graph
            // is rebuilt from the scene and this call stops.
            var toEntity = Document.SceneEntity.FindEntity(pinConnection.ToEntity);
            if (GetGraphElementFromEntity(fromEntity) == null ||
                GetGraphElementFromEntity(toEntity) == null)
            {
                Rebuild();
                return;
            }

            var description = GetSignalConnectionDescription(pinConnection);
            var connection = AddGraphConnection(description);
            // Only a newly created connection is tagged and recorded; when AddGraphConnection
            // finds an existing one, it is already recorded.
            if (connection != null)
            {
                connection.Tag = pinConnection;
                AddToLocalConnections(pinConnection, connection);
            }
        }

        /// <summary>
        /// Removal goes by description, so it works even when the pin connection object no longer
        /// matches the drawn connection's tag.
        /// </summary>
        private void RemoveSignalPinConnection(PinConnection pinConnection)
        {
            var description = GetSignalConnectionDescription(pinConnection);
            RemoveGraphConnection(description);
            RemoveFromLocalConnections(pinConnection);
        }

        /// <summary>
        /// An ordinary connection is stored directly in localConnections. A forwarded one is
        /// followed through the parent's connections to the direct connections it stands for;
        /// forwards maps each direct connection to the drawn connection, and directPins keeps the
        /// pairs under the forward so they can be removed later. Both are used as multi-value maps,
        /// with Add under repeated keys, TryGetValues and a two-argument Remove.
        /// </summary>
        private void AddToLocalConnections(PinConnection pinConnection, IPinConnection connection)
        {
            if (!PinConnection.IsPinForward(pinConnection, Scene))
                localConnections.Add(pinConnection, connection);
            else
            {
                // The chain can end in several direct connections, or in none, in which case
                // neither map gets an entry.
                var direct = new List<PinConnection>();
                if (PinConnection.IsOutputPinForward(pinConnection, Scene))
                    FindDirectPinConnectionsForOutputForward(pinConnection, direct);
                else
                    FindDirectPinConnectionsForInputForward(pinConnection, direct);
                foreach (var pin in direct)
                {
                    forwards.Add(pin, connection);
                    directPins.Add(pinConnection, Tuple.Create(pin, connection));
                }
            }
        }

        /// <summary>
        /// Moves one level up each call: among the parent's connections, any that end at this
        /// connection's from pin either forward again, and are followed upward, or are plain
        /// connections and are collected. For example, child C gets pin "In" forwarded from parent
        /// P, and P's own "In" is forwarded from grandparent G; the search goes C to P to G and
        /// collects G's plain connection into G's "In".
        /// </summary>
        private void FindDirectPinConnectionsForInputForward(PinConnection currentPin, ICollection<PinConnection> directPinConnections)
        {
            var entity = Scene.FindEntity(currentPin.FromEntity);
            // A missing entity or a top-level entity with no parent stops the search, which also
            // ends the recursion at the root.
            if (entity == null) return;
            var parent = entity.Parent;
            if (parent == null) return;
            foreach (var forwardPin in parent.PinConnections)
            {
                // Connections that are output forwards are neither collected nor followed.
                if (currentPin.FromEntity == forwardPin.ToEntity && currentPin.FromPinName == forwardPin.ToPinName)
                {
                    // Could be an input or output, but it still has to forward again
                    if (PinConnection.IsInputPinForward(forwardPin, Scene))
                    {
                        FindDirectPinConnectionsForInputForward(forwardPin, directPinConnections);
                    }
                    else if (!PinConnection.IsOutputPinForward(forwardPin, Scene))
                    {
                        // Yep, found a direct in-pin that we can add
                        directPinConnections.Add(forwardPin);
                    }
                }
            }
        }

        /// <summary>
        /// Same search as the input case in the other direction: parent connections that start at
        /// this connection's to pin are followed while they are output forwards and collected when
        /// they are plain.
        /// </summary>
        private void FindDirectPinConnectionsForOutputForward(PinConnection currentPin, ICollection<PinConnection> directPinConnections)
        {
            var entity = Scene.FindEntity(currentPin.ToEntity);
            if (entity == null) return;
            var parent = entity.Parent;
            if (parent == null) return;
            foreach (var forwardPin in parent.PinConnections)
            {
                if (currentPin.ToEntity == forwardPin.FromEntity && currentPin.ToPinName == forwardPin.FromPinName)
                {
                    // Could be an input or output, but it still has to forward again
                    if (PinConnection.IsOutputPinForward(forwardPin, Scene))
                    {
                        FindDirectPinConnectionsForOutputForward(forwardPin, directPinConnections);
                    }
                    else if (!PinConnection.IsInputPinForward(forwardPin, Scene))
                    {
                        // Yep, found a direct in-pin that we can add
                        directPinConnections.Add(forwardPin);
                    }
                }
            }
        }

        /// <summary>
        /// A plain connection is removed from localConnections. Only when it was not found there is
        /// it treated as a forward, and each of its recorded direct and drawn pairs is taken out of
        /// forwards.
        /// </summary>
        private void RemoveFromLocalConnections(PinConnection pinConnection)
        {
            if (!localConnections.Remove(pinConnection))
            {
                List<Tuple<PinConnection, IPinConnection>> pins;
                if (directPins.TryGetValues(pinConnection, out pins))
                {
                    foreach (var pin in pins)
                    {
                        forwards.Remove(pin.Item1, pin.Item2);
                    }
                }
                // The forward's own entry is removed even when TryGetValues found nothing.
                directPins.Remove(pinConnection);
            }
        }

        /// <summary>
        /// References to targets outside the view are skipped entirely, so no placeholder pins are
        /// created for them.
        /// </summary>
        private void AddEntityReference(Entity fromEntity, string fromPropertyName, EntityReference pointsTo)
        {
            if (!IsTargetInView(pointsTo))
                return;

            var description = GetEntityReferenceDescription(fromEntity, fromPropertyName, pointsTo);
            AddGraphConnection(description);

            // Outside a rebuild the target binder is told about the new referencing entity right
            // away; during a rebuild this is left to the bulk update.
            if (graphView.UserOptions.EnableExternalReferenceColoring && !rebuildingGraph.IsSet)
            {
                var toEntity = Scene.FindEntity(pointsTo);
                // toEntity might be null if we're in the middle of removing the entity in question
                if (toEntity != null)
                {
                    var binder = GetBinderFromEntity(toEntity);
                    if (binder != null)
                        binder.AddReferencingEntity(fromEntity);
                }
            }
        }

        /// <summary>
        /// Mirrors AddEntityReference: same view check and same description, so the connection
        /// drawn earlier is found and removed.
        /// </summary>
        private void RemoveEntityReference(Entity fromEntity, string fromPropertyName, EntityReference pointsTo)
        {
            if (!IsTargetInView(pointsTo))
                return;

            var description = GetEntityReferenceDescription(fromEntity, fromPropertyName, pointsTo);
            RemoveGraphConnection(description);

            if (graphView.UserOptions.EnableExternalReferenceColoring && !rebuildingGraph.IsSet)
            {
                var toEntity = Scene.FindEntity(pointsTo);
                // toEntity might be null if we're in the middle of removing the entity in question
                if (toEntity != null)
                {
                    var binder = GetBinderFromEntity(toEntity);
                    if (binder != null)
                        binder.RemoveReferencingEntity(fromEntity);
                }
            }
        }

        /// <summary>
        /// Gives each drawn connection of a reference list its position in the list.
        /// </summary>
        private void UpdateReferenceIndices(EntityReferenceInfo referenceInfo)
        {
            UpdateReferenceIndices(referenceInfo.FromEntity, referenceInfo.PropertyName, referenceInfo.RefListPropertyValue);
        }

        /// <summary>
        /// Positions count every list entry, drawn or not: with references A, B, C where only A and
        /// C are drawn, A gets 0 and C gets 2.
        /// </summary>
        private void UpdateReferenceIndices(Entity entity, string propertyName, IList<EntityReference> references)
        {
            for (var i = 0; i < references.Count; ++i)
            {
                var connection = TryFindReferenceConnection(entity, references[i], propertyName);
                if (connection != null)
                {
                    connection.Index = i;
                }
            }
        }

        /// <summary>
        /// Returns null for targets outside the view and for references that have no drawn
        /// connection.
        /// </summary>
        private IPinConnection TryFindReferenceConnection(Entity entity, EntityReference reference, string propertyName)
        {
            if (!IsTargetInView(reference))
                return null;

            var description = GetEntityReferenceDescription(entity, propertyName, reference);
            return description.GetGraphConnection(graphControl);
        }

        private void CreateEntityReferenceAliasConnection(Entity compositeEntity, string sCompositePinName, Entity childEntity, string sChildPinName)
        {
            var description = GetEntityEntityRefAliasDescription(compositeEntity, sCompositePinName, childEntity, sChildPinName);
            AddGraphConnection(description);
        }

        private void RemoveEntityReferenceAliasConnection(Entity compositeEntity, string sCompositePinName, Entity childEntity, string sChildPinName)
        {
            var description = GetEntityEntityRefAliasDescription(compositeEntity, sCompositePinName, childEntity, sChildPinName);
            RemoveGraphConnection(description);
        }

        /// <summary>
        /// Aliases are only drawn when the composite is the entity being viewed, since its inner
        /// children have elements only then.
        /// </summary>
        private void AddEntityReferenceAlias(Entity compositeEntity, string compositePinName, Entity childEntity, string childPinName)
        {
            if (compositeEntity == ContextEntity)
                CreateEntityReferenceAliasConnection(compositeEntity, compositePinName, childEntity, childPinName);
        }

        /// <summary>
        /// Resolves the child from the property reference's entity ID and draws the alias under the
        /// exposed property's name.
        /// </summary>
        private void AddEntityReferenceAlias(Entity compositeEntity, PropertyInfo exposedProperty, PropertyReference propertyReference)
        {
            var childEntity = document.SceneEntity.FindEntity(propertyReference.EntityID);
            AddEntityReferenceAlias(compositeEntity, exposedProperty.Name, childEntity, propertyReference.PropertyName);
        }

        private void AddExposedEntityAlias(Entity fromEntity, string fromName, Entity toEntity, string toName)
        {
            // toEntity is null when loading from a raw graph (without entities).
            if (toEntity == null)
                return;

            // Outside a rebuild the target binder recomputes its whole referencing set, instead of
            // adding a single entity as plain references do.
            var description = GetEntityExposedEntityAliasDescription(toEntity, fromEntity, fromName, toName);
            AddGraphConnection(description);

            if (graphView.UserOptions.EnableExternalReferenceColoring && !rebuildingGraph.IsSet)
            {
                var binder = GetBinderFromEntity(toEntity);
                if (binder != null)
                    binder.UpdateReferencingEntities();
            }
        }

        private void RemoveExposedEntityAlias(Entity fromEntity, string fromName, Entity toEntity, string toName)
        {
            // The drawn alias connection is removed, then the colouring is refreshed.
            // toEntity is null when loading from a raw graph (without entities).
            if (toEntity != null)
                RemoveGraphConnection(GetEntityExposedEntityAliasDescription(toEntity, fromEntity, fromName, toName));

            if (graphView.UserOptions.EnableExternalReferenceColoring && !rebuildingGraph.IsSet)
            {
                var binder = GetBinderFromEntity(toEntity);
                if (binder != null)
                    binder.UpdateReferencingEntities();
            }
        }

        /// <summary>
        /// Flattens every property value of the entity into reference infos; properties that hold
        /// no reference give nothing.
        /// </summary>
        private static IEnumerable<EntityReferenceInfo> FindReferencesFromEntity(Entity entity)
        {
            var entityReferenceInfos = entity.EntityData.PropertyValues.SelectMany(
                pair => GetReferenceInfos(entity, pair.Key, pair.Value));

            return entityReferenceInfos;
        }

        /// <summary>
        /// A single reference gives one info. A reference list gives one info holding only its
        /// valid entries, so positions later count within that filtered list.
        /// </summary>
        private static IEnumerable<EntityReferenceInfo> GetReferenceInfos(Entity entity, string propertyName, object propertyValue)
        {
            if (propertyValue is EntityReference)
            {
                var reference = (EntityReference)propertyValue;
                // An invalid (empty) entity ID is treated as an empty reference and is skipped; a list with
                // no valid entries gives nothing at all.
                if (!reference.entityID.IsInvalid)
                    yield return new EntityReferenceInfo(entity, propertyName, reference);
            }
            else if (propertyValue is List<EntityReference>)
            {
                var references = (List<EntityReference>)propertyValue;
                var validReferenceList = references.Where(reference => !reference.entityID.IsInvalid).ToList();
                if (validReferenceList.Count > 0)
                    yield return new EntityReferenceInfo(entity, propertyName, validReferenceList, -1);
            }
        }

        /// <summary>
        /// Keeps only the references whose target is in view.
        /// </summary>
        private IEnumerable<EntityReferenceInfo> FindInViewReferencesFromEntity(Entity entity)
        {
            return FindReferencesFromEntity(entity).Where(IsReferenceInView);
        }

        private void AddEntityReferences(IEnumerable<EntityReferenceInfo> referenceInfos)
        {
            foreach (var referenceInfo in referenceInfos)
            {
                AddEntityReference(referenceInfo);
            }
        }

        /// <summary>
        /// Draws each reference of the info and, for lists, then numbers the drawn connections; the
        /// numbering has to come after the adds, because it only finds connections that exist.
        /// </summary>
        private void AddEntityReference(EntityReferenceInfo referenceInfo)
        {
            foreach (var reference in referenceInfo.GetEntityReferences())
            {
                AddEntityReference(referenceInfo.FromEntity, referenceInfo.PropertyName, reference);
            }

            // If this was a reference list, rebuild some indices
            if (referenceInfo.IsRefList)
                UpdateReferenceIndices(referenceInfo);
        }

        /// <summary>
        /// Iterate through all the entities and make sure they have graph binders and elements
        /// </summary>
        private void AddNonContextEntities(IEnumerable<Entity> entities)
        {
            // Every child element is created inside the context element, so the context element
            // must already have a binder.
            var element = GetGraphElementFromEntity(ContextEntity);
            foreach (var entity in entities.Where(IsEntityInView))
            {
                var childElement = graphControl.CreateElement(element);
                // Child elements cannot be expanded, so the view always shows only one level of
                // nesting.
                childElement.IsExpandable = false;
                var entityBinder = new EntityBinder(this, childElement, entity);
                entityBinders.Add(entity, entityBinder);
                childElement.Tag = entityBinder;
            }
        }

        /// <summary>
        /// An entity is in view when it is the context itself, or a direct child of the context
        /// that is marked ShownInGraph and visible; grandchildren never are.
        /// </summary>
        private bool IsEntityInView(Entity entity)
        {
            return (entity == ContextEntity) ||
                   ((entity.Parent == ContextEntity) && entity.ShownInGraph && domService.IsEntityVisible(entity));

        }

    }
}
