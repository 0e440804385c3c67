/*
 * Provides the two nested helper classes of GraphBinder that connect the graph control to the
 * entity model. GraphEventHandlers builds tooltip text for pins and error icons from entity
 * property info, referencing binders and the global ErrorManager list. It also decides and applies
 * drag-and-drop of entity references onto bottom pins and of resources or files onto elements,
 * running constraint checks and wrapping changes in commands. SceneEventHandlers holds one bound
 * EntityDocument at a time: Bind subscribes to that scene's events plus the main selection context
 * and error list, and Unbind must remove them before another document is bound. Most scene
 * handlers ignore events for anything but GraphBinder.ContextEntity and forward the rest to
 * GraphBinder update methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using System.Collections;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Editor.GraphViewCustomization;

namespace RENNOTIX.Tools.Editor
{
    /// <summary>
    ///  Binds a graph view to an active entity document scene and its context entity so that the graph is kept
    /// up to date as those change.
    /// </summary>
	public sealed partial class GraphBinder : StrictDisposable, IElementCustomizationProvider
	{
        /// <summary>
        /// Internal helper class to help avoid delegates being allocated for graph events we bind to the graphcontrol.
        /// </summary> 
        sealed partial class GraphEventHandlers
        {
            #region Helpers
      
            /// <summary>
            /// Gathers the From pin of every external connection on the pin's element that ends at
            /// this pin, formats each via CreateElementPinString, sorts them alphabetically and
            /// joins with ", "; e.g. sources "Door:Open" and "Alarm" give "Alarm, Door:Open", and
            /// no incoming connections give an empty string.
            /// </summary>
            private static string CreateConnectionSourcesString(IPin pin)
            {
                var stringList = new List<string>();

                // ExternalConnections covers every pin of the element, so the filter keeps only
                // connections whose target is this particular pin.
                foreach (IPinConnection pinConnection in
                         pin.Element.ExternalConnections.Where(c => c.To == pin))
                {
                    stringList.Add(CreateElementPinString(pinConnection.From));
                }

                stringList.Sort();
                return String.Join(", ", stringList.ToArray());
            }

            /// <summary>
            /// Lists the names of entities recorded as referencing the entity by its EntityBinder,
            /// sorted, and capped at maxItems with a trailing "+N others" entry; returns an empty
            /// string when the entity has no binder.
            /// </summary>
            string CreateEntityReferencesString(Entity entity, IPin pin, int maxItems)
            {
                List<string> strings = new List<string>();
                GraphBinder.EntityBinder binder = graphBinder.GetBinderFromEntity(entity);
                // No binder means the entity is not bound in this graph, so the list stays empty
                // and the caller omits the REFERENCED BY line.
                if (binder != null)
                {
                    strings.AddRange(binder.ReferencingEntities.Select(refEntity => refEntity.Name));
                    strings.Sort();
                    // With 8 referencing names and maxItems 6, the first 6 sorted names are kept
                    // and "+2 others" is appended, giving 7 entries.
                    if (strings.Count > maxItems)
                    {
                        int numExtraItems = strings.Count - maxItems;
                        strings = strings.Take(maxItems).ToList();
                        strings.Add(string.Format("+{0} others", numExtraItems));
                    }
                }

                return String.Join(", ", strings.ToArray());
            }

            /// <summary>
            /// The pin representing the element itself is shown by the element header alone; any
            /// other pin is shown as "Header:Caption".
            /// </summary>
            private static string CreateElementPinString(IPin pin)
            {
                if(IsThisPin(pin)) 
                {
                    return pin.Element.Header;
                }
                else 
                {
                    return pin.Element.Header + ":" + pin.Caption;
                }
            }
      
            /// <summary>
            /// Falls back to the bare caption when the pin has no exposed-entity info; otherwise
            /// builds "DisplayName: help", then adds a SUPPORTED CONTRACT line only for a non-empty
            /// contract and a CONNECTED TO line only when incoming connections exist.
            /// </summary>
            static string CreateExposedEntityToolTip(IPin pin, Entity entity)
            {
                ExposedEntityInfo? info = GetExposedEntityInfo(entity, pin); 
                if (!info.HasValue)
                {
                    return pin.Caption;
                }
                else
                {
                    var tip = info.Value.DisplayName + ": " + CreateHelpText(info.Value.HelpText);
                    if (info.Value.UpheldContract.Length > 0)
                    {
                        tip += "\nSUPPORTED CONTRACT: " + info.Value.UpheldContract;
                    }
                    var sources = CreateConnectionSourcesString(pin);
                    if (sources.Length > 0)
                    {
                        tip += "\nCONNECTED TO: " + sources;
                    }
                    return tip;
                }
            }

            /// <summary>
            /// The REFERENCED BY line shows at most 6 names, with the rest summarized by
            /// CreateEntityReferencesString.
            /// </summary>
            string CreateThisPinToolTip(IPin pin, Entity entity)
            {
                var tip = pin.Caption + ": Represents this object";
                var referencedBy = CreateEntityReferencesString(entity, pin, 6);
                if (referencedBy.Length > 0)
                {
                    tip += "\nREFERENCED BY: " + referencedBy;
                }
                return tip;
            }

            /// <summary>
            /// Reads the current value of the property bound to the pin from the element's entity
            /// and converts it to a list; the caller handles a null result as well as an empty one.
            /// </summary>
            static List<EntityReference> GetGlobalReferencesByPin(IPin pin)
            {
                var entity = GetEntityFromGraphElement(pin.Element);
                var propertyName = GetPropertyName(pin);
                return GetReferenceValueAsList(entity.EntityData.GetPropertyValue(propertyName));
            }


            /// <summary>
            /// Returns the caption alone when the entity has no property for this pin; otherwise
            /// composes display name, an optional design-time marker, help text, contract and
            /// interface constraint lines, then a CONNECTED TO line naming each non-null referenced
            /// entity.
            /// </summary>
            private string CreateReferencePinToolTip(IPin pin, Entity entity)
            {
                var tip = String.Empty;
                PropertyInfo p;
                bool hasProp = entity.TryGetPropertyInfo(GraphBinder.GetPropertyName(pin), out p);
                if (!hasProp) { return pin.Caption; }
                tip += p.DisplayName + ": ";
                // A property set at init time that cannot be edited or held const after start is
                // flagged as usable only at design time.
                if (p.IsInitTime && !p.IsRunTimeEditableOrConstAfterStart)
                {
                    tip += "(Design-time only reference) ";
                }
                tip +=  CreateHelpText(p.HelpText);
                string constraint = p.ReferenceConstraint;
                if (constraint.Length > 0) { tip += "\nREQUIRED CONTRACT: " + constraint; }
                string interfaceConstraint = p.CppInterfaceConstraints;
                if (!String.IsNullOrEmpty(interfaceConstraint)) { tip += "\nINTERFACE CONSTRAINT: " + interfaceConstraint; }

                var globalReferences = GetGlobalReferencesByPin(pin);

                if (globalReferences != null && globalReferences.Count > 0)
                {
                    string resultString = "";

                    foreach(EntityReference reference in globalReferences)
                    { 
                        // Null entries are skipped, and the separator is added only when something
                        // was already written; e.g. [A, null, X] with X outside the scene yields
                        // "A , [Not in Scene]".
                        if(!reference.IsNull) 
                        {
                            if (resultString.Length > 0) { resultString += " , "; }
                            // Lookup is against the whole scene, so a reference to an entity that
                            // is not loaded in this scene shows as "[Not in Scene]" instead of a
                            // name.
                            var graphLocalEntity = graphBinder.Document.SceneEntity.FindEntity(reference);
                            if (graphLocalEntity != null)
                            {
                                resultString += graphLocalEntity.Name;
                            }
                            else
                            {
                                resultString += "[Not in Scene]";
                            }
                        }
                    }

                    // If every reference was null the result is empty and no CONNECTED TO line is
                    // added.
                    if (resultString.Length > 0) { tip += "\nCONNECTED TO: " + resultString; }
                }
                return tip;
            }
        
            /// <summary>
            /// Scans the global error list, skips Information severity, and includes each error
            /// with any entity path starting with this entity's path (case-insensitive), so errors
            /// on descendants are listed too; the break ensures each error counts once even when
            /// several of its paths match.
            /// </summary>
            string CreateErrorIconToolTip(IErrorIcon erroricon)
            {
                var entity = GetEntityFromGraphElement(erroricon.Element);
                var entityPath = entity.Path;
                var buffer = new StringBuilder();
                int numberExtra = 0;

                foreach (ErrorMessage error in DisposableSingleton<ErrorManager>.Instance.List)
                {
                    if (error.Severity == Severity.Information) continue;

                    foreach (string path in error.EntityPaths)
                    {
                        if (path.StartsWith(entityPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The length check runs before appending, so the last description
                            // written may carry the text past 1000 characters; after that,
                            // matching errors are only counted.
                            if (buffer.Length > 1000)							// Limit tooltip to around 1k
                            {
                                numberExtra++;
                            }
                            else
                            {
                                buffer.AppendFormat("{0}\n", error.Description);
                            }
                            break;
                        }
                    }
                }
                // Summarizes the errors that did not fit, e.g. "...\n3 other errors/warnings.".
                if (numberExtra > 0)
                {
                    buffer.AppendFormat("...\n{0} other errors/warnings.", numberExtra);
                }
                return buffer.ToString();
            }
            #endregion
        
            #region Pin drag and drop
      
            /// <summary>
            /// Only bottom pins accept a drop; the dragged data must hold exactly one entity
            /// reference, both owning and referenced entities must be found, and the Validator must
            /// accept the reference for the pin's property, yielding Link; every other case yields
            /// None.
            /// </summary>
            private DragDropEffects PinDragOverHandler(IPin pin, IDataObject data)
            {
                Entity sourceEntity;
                string propertyName;
                EntityReference reference;
                if(pin.Placement == Placement.Bottom && ExtractEntityReferenceFromPinDrop(pin, data, 
                                                                                          out sourceEntity, 
                                                                                          out propertyName, 
                                                                                          out reference)) 
                {
                    var ownerEntity = GetEntityFromGraphElement(pin.Element);
                    var referencedEntity = graphBinder.Document.SceneEntity.FindEntity(reference.entityID);

                    // An entity reference pointing outside the current scene cannot be validated,
                    // so the drop is refused.
                    if (ownerEntity == null || referencedEntity == null) { return DragDropEffects.None; }
                    
                    if(Validator.ValidateEntityReference(ownerEntity, GetPropertyName(pin),
                                                         referencedEntity, reference.exposedEntity))
                    {
                        return DragDropEffects.Link;
                    }
                }
                return DragDropEffects.None;
            }
            
            /// <summary>
            /// Does not repeat the Validator check made during drag-over;
            /// ExtractEntityReferenceFromPinDrop enforces the bottom-pin and single-reference
            /// rules, then the property is set through CoreEntityCommands.
            /// </summary>
            private static void PinDropHandler(IPin pin, IDataObject data)
            {
                Entity entity;
                string propertyName;
                EntityReference reference;
                if(ExtractEntityReferenceFromPinDrop(pin, data, out entity, out propertyName, out reference)) 
                {
                    CoreEntityCommands.SetProperty(entity, propertyName, reference);
                }
            }
            #endregion
        
            #region Element drag and drop
      
            /// <summary>
            /// Resources, whether one ResourceID or a list, are offered as Copy and file drops as
            /// Link; nothing is accepted when no drop target entity can be resolved.
            /// </summary>
            private DragDropEffects ElementDragOverHandler(IElement element, PointD absolutePosition, IDataObject data)
            {
                var dropEntity = GetDropEntityFromElement(element);
                if (dropEntity == null) return DragDropEffects.None;

                if (data.GetDataPresent(typeof(ResourceID)) || 
                    data.GetDataPresent(typeof(List<ResourceID>)))
                {
					return DragDropEffects.Copy;
                }
                else if(data.GetDataPresent(DataFormats.FileDrop))
                {
					return DragDropEffects.Link;
                }

				return DragDropEffects.None;
            }
            
            /// <summary>
            /// Checks that a child may be created under the drop target and that the document is
            /// modifiable, then creates the dropped entities, tags each with the drop position and
            /// makes the parent the context entity.
            /// </summary>
            private void ElementDropHandler(IElement element, PointD absolutePosition, IDataObject data)
            {
                if (graphBinder == null) return;

				// check that creating a child isn't restricted
                var parent = GetDropEntityFromElement(element);
                if (parent == null) return;
                // Chaining the create-entity constraint into TryEnsureModifiable lets one
                // IsAllowed decide both, and the combined ErrorText is shown to the user on
                // refusal.
                ConstraintResult constraintResult = EntityConstraints.CheckCreateEntityConstraint(parent, null);
                constraintResult = graphBinder.Document.TryEnsureModifiable(constraintResult);
                if (!constraintResult.IsAllowed)
                {
                    Dialog.ShowError(String.Format("Cannot create a child of entity '{0}':\n{1}", parent.Name,
                                                   constraintResult.ErrorText));
                    return;
                }

                using (WaitCursor oof = WaitCursor.Show())
                {
                    // Entity creation, position tagging and the context change are grouped between
                    // BeginCommand and EndCommand as one "Add Entities" command.
                    CommandManager.BeginCommand("Add Entities");
                    IEnumerable<Entity> entities = graphBinder.EntityCreator.AddEntities(data, parent, 
												                                         true);
                    foreach(Entity entity in entities)
                    {
                        // Every created entity gets the same drop position, stored as extra data
                        // under GraphLocalPositionKey.
                        entity.SetExtraData(GraphBinder.GraphLocalPositionKey, absolutePosition);
                    }
                    CoreEntityCommands.SetContextEntity(parent);
                    CommandManager.EndCommand();
                }
            }
            #endregion

            /// <summary>
            /// An expanded element is itself the context for a new connection; a collapsed one is
            /// drawn inside its parent, so the parent's entity is used.
            /// </summary>
            static Entity GetContextEntityFromConnectionBeginPin(IPin pin)
            {
                return GetEntityFromGraphElement(pin.Element.IsExpanded ? pin.Element : pin.Element.ParentElement);
            }

            /// <summary>
            /// Picks the element that encloses the connection: if From is the parent of To's
            /// element, From's entity; if To is the parent of From's element, To's; otherwise the
            /// connection runs between siblings, so From's parent element is used.
            /// </summary>
            static Entity GetContextEntityFromConnection(IPinConnection connection)
            {
                if (connection.From.Element == connection.To.Element.ParentElement)
                {
                    return GetEntityFromGraphElement(connection.From.Element);
                }

                var inlineElement = connection.To.Element == connection.From.Element.ParentElement ? 
                                           connection.To.Element : 
                                           connection.From.Element.ParentElement;
                return GetEntityFromGraphElement(inlineElement);
            }

            /// <summary>
            /// A tagged element resolves to its entity; a drop on empty canvas (null or untagged
            /// element) targets the root only while the root is the scene's context entity, and
            /// otherwise returns null, which blocks the drop.
            /// </summary>
            Entity GetDropEntityFromElement(IElement element)
            {
                Entity entity = null;

                if (element != null && element.Tag != null)
                {
                    entity = GetEntityFromGraphElement(element);
                }
                else if (graphBinder.Document.SceneEntity.ContextEntity == graphBinder.RootEntity)
                {
                    entity = graphBinder.RootEntity;
                }
                return entity;
            }

            /// <summary>
            /// The entity out value is set even when false is returned; success needs a
            /// List&lt;EntityReference&gt; payload, a bottom pin, exactly one reference and a
            /// matching property on the entity, whose PropertyInfo.Name becomes propertyName.
            /// </summary>
            private static bool ExtractEntityReferenceFromPinDrop(IPin pin, IDataObject data, out Entity entity, 
                                                                 out string propertyName, 
                                                                 out EntityReference reference)
            {
                entity = GetEntityFromGraphElement(pin.Element);
                propertyName = null;
                reference = null;
                var references = data.GetData(typeof(List<EntityReference>)) as List<EntityReference>;
                if(references == null) 
                {
                    return false;
                }
                if(pin.Placement == Placement.Bottom && references.Count == 1) 
                {
                    PropertyInfo propertyInfo;
                    if (!entity.TryGetPropertyInfo(GetPropertyName(pin), out propertyInfo)) return false;
                    propertyName = propertyInfo.Name;
                    reference = references[0];
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// Prefixes the help text with the source resource's root parameters in parentheses,
            /// e.g. "(params) help".
            /// </summary>
            static string CreateHelpText(ResourceID typeResourceID, string text)
            {
                var builder = new StringBuilder();
                builder.AppendFormat("({0}) ", typeResourceID.SourceResourceID.RootParameters);
                builder.Append(CreateHelpText(text));
                return builder.ToString();
            }

            static string CreateHelpText(string text)
            {
                // Null or empty help text is replaced by NO_HELP_TEXT so tooltips never show a
                // bare "Name: ".
                if (String.IsNullOrEmpty(text)) return NO_HELP_TEXT;
                return text;
            }
        
            /// <summary>
            /// Seeds from any previous constraint result, then chains the active-brick containment
            /// check, checkout collection and the document's modifiability check; the entities are
            /// materialized once because two checks enumerate them.
            /// </summary>
            static bool TryEnsureGraphEntityModifiable(EntityDocument document, IEnumerable<Entity> entities_,
                                                       ConstraintResult previousConstraint = null)
            {
                var constraint = ConstraintResult.Initialize(previousConstraint);

                var entities = entities_.ToList();
                constraint = BrickFileConstraints.CheckContainedInActiveBrickConstraint(entities, constraint);
                constraint = EntityConstraints.CollectEntitiesCheckouts(entities, constraint);
                constraint = document.TryEnsureModifiable(constraint);
                return constraint.IsAllowed;
            }

            /// <summary>
            /// Both the context entity and the source entity must share a brick, and the context
            /// entity must then pass the modifiability checks.
            /// </summary>
            static bool TryEnsureConnectionBeginnable(EntityDocument document, Entity contextEntity, Entity fromEntity)
            {
                var constraintBrick = BrickFileConstraints.CheckContainedInSameBrickConstraint(new[] { contextEntity, fromEntity }, null);
                return TryEnsureGraphEntityModifiable(document, new[] { contextEntity }, constraintBrick);
            }
        }

		/// <summary>
		/// Internal helper class to help avoid delegates being allocated for G2 scene events we add.
		/// </summary> 
        internal sealed partial class SceneEventHandlers
		{
			private readonly GraphBinder graphBinder;

  			private readonly IGraphControl graphControl;
			
            /// <summary>
            /// The currently bound document; null while unbound, set by Bind and cleared by Unbind.
            /// </summary>
            private EntityDocument document;
      
            private readonly GraphPath graphPath;
      
            
            internal SceneEventHandlers(GraphBinder graphBinder, IGraphControl graphControl, GraphPath graphPath)
            {
                this.graphBinder = graphBinder;
                this.graphControl = graphControl;
                this.graphPath = graphPath;
            }

            /// <summary>
            /// Requires that no document is bound yet, so Unbind must run before binding a
            /// different document; every subscription here is mirrored in Unbind.
            /// </summary>
            public void Bind(EntityDocument newDocument)
            {
                Base.G2Debug.Assert(document == null);
				document = newDocument;

                newDocument.SceneEntity.HierarchyChanged += OnHierarchyChanged;
                newDocument.SceneEntity.EntitiesExposedInGraph += OnEntitiesExposedInGraph;
                newDocument.SceneEntity.EntitiesRemovedFromGraph += OnEntitiesRemovedFromGraph;
                newDocument.SceneEntity.EntityEditorHiddenStateChanged += OnEntityEditorHiddenStateChanged;
                newDocument.SceneEntity.EntityEditorFrozenStateChanged += OnEntityEditorFrozenStateChanged;
                newDocument.SceneEntity.EntityRenamed += OnEntityRenamed;
                newDocument.SceneEntity.PinConnectionsAdded += OnPinConnectionsAdded;
                newDocument.SceneEntity.PinConnectionsRemoved += OnPinConnectionsRemoved;
                newDocument.SceneEntity.PropertyAliasAdded += OnPropertyAliasAdded;
                newDocument.SceneEntity.PropertyAliasRemoved += OnPropertyAliasRemoved;
                newDocument.SceneEntity.ExposedEntitiesChanged += OnExposedEntitiesChanged;
                newDocument.SceneEntity.EntityInterfaceChanged += OnEntityInterfaceChanged;
                newDocument.SceneEntity.ContextEntityChanged += OnContextEntityChanged;
                newDocument.SceneEntity.EntityReferenceChanged += OnEntityReferenceChanged;
                newDocument.SceneEntity.EntityExtraDataChanged += OnEntityExtraDataChanged;
                newDocument.SceneEntity.ActiveBrickChanged += OnActiveBrickChanged;
				newDocument.SceneEntity.SceneIssues.Issues.CollectionChanged += OnSceneIssuesChanged;

                // The selection context and error list are global singletons, so these
                // subscriptions outlive the document and must be removed in Unbind.
                Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;

                DisposableSingleton<ErrorManager>.Instance.List.ListChanged += OnErrorListChanged;
            }
      
            /// <summary>
            /// Does nothing when no document is bound, so calling it twice is harmless; the global
            /// unsubscriptions sit inside the check to match Bind exactly.
            /// </summary>
            public void Unbind()
            {
                if(document != null)
                {
                    document.SceneEntity.HierarchyChanged -= OnHierarchyChanged;
                    document.SceneEntity.EntitiesExposedInGraph -= OnEntitiesExposedInGraph;
                    document.SceneEntity.EntitiesRemovedFromGraph -= OnEntitiesRemovedFromGraph;
                    document.SceneEntity.EntityEditorHiddenStateChanged -= OnEntityEditorHiddenStateChanged;
                    document.SceneEntity.EntityEditorFrozenStateChanged -= OnEntityEditorFrozenStateChanged;
                    document.SceneEntity.EntityRenamed -= OnEntityRenamed;
                    document.SceneEntity.PinConnectionsAdded -= OnPinConnectionsAdded;
                    document.SceneEntity.PinConnectionsRemoved -= OnPinConnectionsRemoved;
                    document.SceneEntity.PropertyAliasAdded -= OnPropertyAliasAdded;
                    document.SceneEntity.PropertyAliasRemoved -= OnPropertyAliasRemoved;
                    document.SceneEntity.ExposedEntitiesChanged -= OnExposedEntitiesChanged;
                    document.SceneEntity.EntityInterfaceChanged -= OnEntityInterfaceChanged;
                    document.SceneEntity.ContextEntityChanged -= OnContextEntityChanged;
                    document.SceneEntity.EntityReferenceChanged -= OnEntityReferenceChanged;
                    document.SceneEntity.EntityExtraDataChanged -= OnEntityExtraDataChanged;
                    document.SceneEntity.ActiveBrickChanged -= OnActiveBrickChanged;
					document.SceneEntity.SceneIssues.Issues.CollectionChanged -= OnSceneIssuesChanged;
                    // Clearing the field lets the next Bind pass its assertion.
                    document = null;

                    Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= OnSelectionChanged;

                    DisposableSingleton<ErrorManager>.Instance.List.ListChanged -= OnErrorListChanged;
                }
            }
      
            // Handles the case where the current scene's active brick changes.  When the active brick changes, the colors of graph elements
            // may change, so they need refreshed.
            private void OnActiveBrickChanged(BrickFile oldactivebrick, BrickFile newactivebrick)
            {
                graphBinder.UpdateElementColors();
            }
            
            // Handles selection change events.
            void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
            {
                // Selection changes that involve no Entity type do not affect highlighting in the
                // graph.
                if (!changedSelectionTypes.Contains(typeof(Entity)))
                {
                    return;
                }
                graphBinder.UpdateSelectionInGraph();
            }
            
            // Handler for the document changing its context entity.  When the context entity changes, the graph should focus
            // on whatever that entity tells it to focus on instead.
            void OnContextEntityChanged(Entity oldContextEntity, Entity newContextEntity)
            {
                // A notification that keeps the same entity does not trigger a refresh of the
                // graph.
                if (newContextEntity != oldContextEntity)
                {
                    graphBinder.UpdateFromContextEntity();
                }
            }
      
            // Handles pin connection added events.  Inspects the 'from' entity of the connection to see if anything
            // happens to pertain to the currently focused entity.
            void OnPinConnectionsAdded(Entity context, IEnumerable<PinConnection> connections)
            {
                // Only connections inside the entity currently shown in the graph are drawn, so
                // other contexts are ignored.
                if (context != graphBinder.ContextEntity)
                {
                    return;
                }
                foreach (var pinConnection in connections)
                {
                    // A matching graph connection that is still untagged is bound to the model
                    // connection and registered locally; one already tagged must point to the same
                    // model connection. With no graph match, a new graph connection is created.
                    IPinConnection graphPinConnection = graphBinder.FindGraphPinConnection(pinConnection);
                    if (graphPinConnection != null)
                    {
                        if (graphPinConnection.Tag == null)
                        {
                            graphPinConnection.Tag = pinConnection;

            				graphBinder.AddToLocalConnections(pinConnection, graphPinConnection);
                        }
                        else
                        {
                            var conn = (PinConnection)graphPinConnection.Tag;
                            Base.G2Debug.Assert(conn == pinConnection, "Connection tag was already bound to a different pinConnection.");
                        }
                    }
                    else
                    {
                        graphBinder.AddSignalPinConnection(pinConnection);
                    }
                }
            }
      
            // Handles pin connection removed events.  Inspects the 'from' entity of the connection to see if anything
            // happens to pertain to the currently focused entity.
            private void OnPinConnectionsRemoved(Entity context, IEnumerable<PinConnection> connections)
            {
                if (context != graphBinder.ContextEntity)
                {
                    return;
                }
                foreach (var pinConnection in connections)
                {
                    // Only connections still well formed against the scene are removed from the
                    // graph; the rest are skipped.
                    if (PinConnection.IsWellFormed(pinConnection, graphBinder.Document.SceneEntity, true))
                    {
                        graphBinder.RemoveSignalPinConnection(pinConnection);
                    }
                }
            }
      
            // Handles exposed entity alias added events.  Inspects the 'from' set of entities of the alias to see if anything
            // happens to pertain to the currently focused entity.
            void OnPropertyAliasAdded(Entity aliasEntity, string aliasName, PropertyReference propertyReference)
            {
                if (aliasEntity != graphBinder.ContextEntity)
                {
                    return;
                }
                // An alias draws a connection only when it maps to an exposed property that is a
                // reference or reference array.
                var exposedReference = aliasEntity.FindExposedProperty(aliasName);
                if (exposedReference == null)
                {
                    return;
                }
                if (!GraphBinder.IsRefOrRefArrayProperty(exposedReference))
                {
                    return;
                }
                var referencedEntity = document.SceneEntity.FindEntity(propertyReference.EntityID);
                graphBinder.CreateEntityReferenceAliasConnection(aliasEntity, aliasName, referencedEntity, propertyReference.PropertyName);
            }
      
            // Handles exposed entity alias removed events.  Inspects the 'from' entity of the alias to see if anything
            // happens to pertain to the currently focused entity.
            private void OnPropertyAliasRemoved(Entity aliasEntity, string aliasName, PropertyReference propertyReference, object propertyValue)
            {
                if (aliasEntity != graphBinder.ContextEntity)
                {
                    return;
                }
                var referencedEntity = document.SceneEntity.FindEntity(propertyReference.EntityID);
                graphBinder.RemoveEntityReferenceAliasConnection(aliasEntity, aliasName, referencedEntity, propertyReference.PropertyName);
            }
      
            // Handles exposed entity change events.  Determines if the entity affected by the event is the current context entity
            // and if so, takes steps to update the graph for the changed exposed entities.
            void OnExposedEntitiesChanged(Entity entity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues)
            {
                if (entity != graphBinder.ContextEntity)
                {
                    return;
                }
                // BeginUpdate and EndUpdate bracket the whole batch so the graph is updated once
                // for all changed names.
                graphControl.BeginUpdate();
                // previousValues is read in step with exposingNames, so both sequences must list
                // the same names in the same order.
                var previousValueEnumarator = previousValues.GetEnumerator();
                foreach(var exposingName in exposingNames)
                {
                    previousValueEnumarator.MoveNext();
                    var graphElement = graphBinder.GetOrCreateGraphElementFromEntity(entity);
                    IEnumerable<IPinConnection> graphPinConnections = graphElement.InternalPinConnections;
                    var itemsToRemove = graphPinConnections.Where(connection => connection.From.Caption == exposingName).ToList(); // take a snapshot of the items to remove, otherwise we modify the collection we're iterating over.
                    foreach (var graphPinConnection in itemsToRemove)
                    {
                        graphControl.RemovePinConnection(graphPinConnection);
                    }

                    var exposedEntityReference = entity.GetExposedEntity(exposingName);
                    // Each name falls in one of three cases: null to value adds an alias, value to
                    // null removes the old alias, and value to value removes the old alias then
                    // adds the new one.
                    if (previousValueEnumarator.Current.IsNull)
                    {
                        if (!exposedEntityReference.IsNull)
                        {
                            var outerEntity = entity.FindChild(exposedEntityReference.entityID);
                            graphBinder.AddExposedEntityAlias(entity, exposingName, outerEntity, exposedEntityReference.exposedEntity);
                        }
                    }
                    else if (exposedEntityReference.IsNull)
                    {
                        var outerEntity = entity.FindChild(previousValueEnumarator.Current.entityID);
                        graphBinder.RemoveExposedEntityAlias(entity, exposingName, outerEntity, previousValueEnumarator.Current.exposedEntity);
                    }
                    else // both old value and new value are non null
                    {
                        var outerEntity = entity.FindChild(previousValueEnumarator.Current.entityID);
                        graphBinder.RemoveExposedEntityAlias(entity, exposingName, outerEntity, previousValueEnumarator.Current.exposedEntity);
                        var newOuterEntity = entity.FindChild(exposedEntityReference.entityID);
                        graphBinder.AddExposedEntityAlias(entity, exposingName, newOuterEntity, exposedEntityReference.exposedEntity);
                    }
                }
                graphControl.EndUpdate();
            }
            
            // Handles exposed entity added in graph events.  Determines if any of the entities that have appeared in the graph fall in the
            // scope of the currently focused entity to determine if updates are necessary.
            void OnEntitiesExposedInGraph(IEnumerable<Entity> entities)
            {
                // A single newly exposed entity inside the current view is enough to rebuild the
                // whole graph.
                if (entities.Any(entity => graphBinder.IsEntityInView(entity)))
                {
                   graphBinder.Rebuild();
                }
            }
        }
    }
}
