/*
 * Translates user actions in the graph control into commands on the entity model, and answers the
 * control's questions about whether an edit may go ahead. Each handler first maps the graph
 * element, pin or connection back to its Entity through GetEntityFromGraphElement. It then either
 * issues an undoable command through EntityCommands.CoreEntityCommands or runs constraint and
 * modifiability checks that return a bool. Pin placement decides what a connection means: Bottom
 * pins are entity-reference properties (square pins hold a list), Top pins are exposed entities or
 * the element's own ThisPin, and Left/Right pins are ordinary input/output connections. Instance
 * handlers share the graphBinder and graphControl fields and the currentlyHandlingMove flag.
 */
using System;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.GraphViewCustomization;
using EntityCommands = RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Tools.Editor
{
    public sealed partial class GraphBinder : DisposableUtil.StrictDisposable, IElementCustomizationProvider
    {
        private  sealed partial class GraphEventHandlers
        {
            #region RenameHandler delegates

            /// <summary>
            /// Checks whether the single element may be renamed. It runs the change-entities
            /// constraint for that one entity, then passes the result to the current document's
            /// TryEnsureModifiable, and returns the combined IsAllowed flag.
            /// </summary>
            private static bool ElementRenaming( IEnumerable<IElement> elements )
            {
                G2Debug.Assert( elements.Count() == 1, "Cannot change element name of more than one element at a time." );

                // Only the first element is looked at; the assert above states the one-element
                // expectation.
                Entity entity = GetEntityFromGraphElement( elements.First() );
                ConstraintResult result = EntityConstraints.CheckChangeEntitiesConstraint( new Entity[] { entity }, null );
                // The constraint result is handed to the document check instead of being replaced,
                // so the returned verdict reflects both the constraint and the document's state.
                result = DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument.TryEnsureModifiable( result );

                return result.IsAllowed;
            }

            /// <summary>
            /// Applies the new name through the command system. If no entity maps to the element,
            /// nothing happens.
            /// </summary>
            private static void ElementRenamed( IElement element, string name )
            {
                Entity entity = GetEntityFromGraphElement( element );

                if ( entity != null )
                {
                    EntityCommands.CoreEntityCommands.RenameEntity( entity, name );
                }
            }

            /// <summary>
            /// A name is accepted only if the element maps to an entity, the name passes
            /// EntityNaming.IsValidName, and IsNameInUse reports no clash under the entity's
            /// parent. For example, renaming one child of a parent to a name that a sibling already
            /// uses fails on the last test.
            /// </summary>
            private static bool CheckElementName( IElement element, string name )
            {
                Entity entity = GetEntityFromGraphElement( element );

                return ( entity != null && EntityNaming.IsValidName( name ) && !EntityNaming.IsNameInUse( entity, entity.Parent, name ) );
            }

            #endregion

            #region CompoundChangesHandler delegates

            /// <summary>
            /// Opens a compound command in CommandManager so that the edits that follow are
            /// grouped. Each call must be matched by EndCompoundChangesHandler.
            /// </summary>
            private static void BeginCompoundChangesHandler( string command )
            {
                CommandSystem.CommandManager.BeginCommand( command );
            }

            /// <summary>
            /// Closes the command opened by BeginCompoundChangesHandler, using the
            /// EndNonEmptyCommand variant.
            /// </summary>
            private static void EndCompoundChangesHandler()
            {
                CommandSystem.CommandManager.EndNonEmptyCommand();
            }

            #endregion

            #region SelectionChangedHandler

            /// <summary>
            /// Mirrors the graph selection into the model. Elements with no entity are dropped by
            /// ExceptNull, and ToList takes a snapshot so the command sees the selection as it was
            /// when the event fired, not a later re-query of graphControl.
            /// </summary>
            private void SelectionChangedHandler( object instance, EventArgs args )
            {
                IEnumerable<Entity> selectedEntities = graphControl.SelectedElements
                    .Select( element => GetEntityFromGraphElement( element ) )
                    .ExceptNull()
                    .ToList();

                EntityCommands.CoreEntityCommands.SelectEntitiesOmitFrozen( selectedEntities );
            }

            #endregion

            #region ElementMoveHandler delegates

            /// <summary>
            /// Reports whether an element's position differs from the one stored under
            /// GraphLocalPositionKey, and treats a missing stored value as modified. Example:
            /// stored (10,20) and current (10,20) gives false; stored (10,20) and current (12,20)
            /// gives true. The element must map to an entity, and the stored value must be a PointD
            /// for the cast to succeed.
            /// </summary>
            private static bool IsElementModified( IElement element )
            {
                Entity entity = GetEntityFromGraphElement( element );
                object oldLocation;

                return !entity.TryGetExtraData( GraphLocalPositionKey, out oldLocation ) ||
                    element.LocalPosition != (PointD) oldLocation;
            }

            /// <summary>
            /// Records the new LocalPosition of each moved element as extra data, one undoable
            /// SetExtraData command per changed element.
            /// </summary>
            private void ElementsMovedHandler( IEnumerable<IElement> elements )
            {
                // Reentrancy guard
                if ( currentlyHandlingMove )
                {
                    // A nested call that arrives while a move is still being recorded returns at
                    // once instead of recording the same moves again.
                    return;
                }

                try
                {
                    // The flag is set inside the try so that the finally block always clears it.
                    currentlyHandlingMove = true;

                    IEnumerator<IElement> elementIter = elements.GetEnumerator();

                    // Enumerates by hand; each element is checked and, if needed, recorded before
                    // the next one is fetched.
                    while ( elementIter.MoveNext() )
                    {
                        IElement element = elementIter.Current;

                        // Elements whose position did not actually change produce no command and
                        // no undo entry.
                        if ( IsElementModified( element ) )
                        {
                            Entity entity = GetEntityFromGraphElement( element );
                            EntityCommands.CoreEntityCommands.SetExtraData( "Move entity in graph", entity, GraphLocalPositionKey, element.LocalPosition );
                        }
                    }
                }
                finally
                {
                    // Clearing the flag in finally keeps a failing command from leaving every
                    // later move ignored.
                    currentlyHandlingMove = false;
                }
            }

            #endregion

            #region ElementExpansionHandler delegates

            /// <summary>
            /// Stores the element's ExpandedSize under GraphExpandedSizeKey. Unlike moves, there is
            /// no changed-value test, so every call issues a command.
            /// </summary>
            private static void ElementResizedHandler( IElement element )
            {
                Entity entity = GetEntityFromGraphElement( element );
                EntityCommands.CoreEntityCommands.SetExtraData( "Resized entity in graph", entity, GraphExpandedSizeKey, element.ExpandedSize );
            }

            /// <summary>
            /// Stores the element's ExpandedOrigin under GraphExpandedOriginKey, issuing a command
            /// on every call just as a resize does.
            /// </summary>
            private static void ElementExpandedOriginChangedHandler( IElement element )
            {
                Entity entity = GetEntityFromGraphElement( element );
                EntityCommands.CoreEntityCommands.SetExtraData( "Moved expanded entity origin in graph", entity, GraphExpandedOriginKey, element.ExpandedOrigin );
            }

            #endregion

            #region ElementCommentChangedHandler

            /// <summary>
            /// Keeps the entity's comment extra data in step with the graph element's comment text.
            /// </summary>
            private static void ElementCommentChangedHandler( IElement element )
            {
                Entity entity = GetEntityFromGraphElement( element );

                // A null or empty comment removes the key instead of storing an empty string.
                // Example: clearing the text to "" takes the ClearExtraData branch.
                if ( String.IsNullOrEmpty( element.Comment ) )
                {
                    EntityCommands.CoreEntityCommands.ClearExtraData( "Entity comment deleted in graph", entity, GraphCommentKey );
                }
                else
                {
                    EntityCommands.CoreEntityCommands.SetExtraData( "Entity comment changed in graph", entity, GraphCommentKey, element.Comment );
                }
            }

            #endregion

            #region ElementCommentBoxesChangedHandler

            /// <summary>
            /// Saves the element's comment boxes onto the entity, then offers to put each box's
            /// background image under source control.
            /// </summary>
            private static void ElementCommentBoxesChangedHandler( IElement element )
            {
                Entity entity = GetEntityFromGraphElement( element );

                // The boxes are stored before the source-control step, so a prompt that is
                // declined or fails does not lose the box data.
                GraphBinder.SetCommentBoxesExtraData( entity, element.CommentBoxes );

                //add image resources to source control
                IEnumerable<string> backgroundImages = element.CommentBoxes.Select( ( box ) => box.BackgroundImageFilename ).ExceptNullOrEmpty();
                // Each non-empty file name is joined to ElementCommentBox.DefaultImageDirectory
                // and converted to a ResourceID. The LINQ chain is lazy, so these conversions run
                // only when the source-control service enumerates resourceIDList.
                IEnumerable<ResourceID> resourceIDList = backgroundImages.Select( ( filename ) =>
                    Singleton<Resource.ResourceDatabase>.Instance.ConvertFilePathToResourceID(
                    System.IO.Path.Combine( ElementCommentBox.DefaultImageDirectory, filename ) ) );
                // The source-control service is fetched from the plugin service manager and used
                // without a null check, so it must be registered.
                RENNOTIX.Tools.Services.ISourceControlService ssm = ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<RENNOTIX.Tools.Services.ISourceControlService>();
                bool ssmResults;
                // Passes the prompt text and the resource IDs to the service, which handles the
                // question and any adding.
                ssm.TryEnsureResourcesUnderSourceControl( resourceIDList, "Add image files to source control?", out ssmResults );
            }

            #endregion

            #region ExtendCommentBox handling methods

            /// <summary>
            /// Adds a "Transform to Composite" item to the comment-box context menu. The cast of
            /// mouseover to ElementCommentBox happens only when the item is clicked, so the hovered
            /// object must be a comment box whenever this handler runs.
            /// </summary>
            private void ExtendCommentBoxContextMenuHandler( object sender, System.Windows.Forms.ContextMenuStrip menu, object mouseover )
            {
                menu.Items.Add( "Transform to Composite", null, ( s, a ) => this.graphBinder.TransformCommentBoxToComposite( (ElementCommentBox) mouseover ) );
            }

            #endregion

            #region LeftMouseDoubleClickedHandler

            /// <summary>
            /// Handles a double-click by checking what was hit, in a fixed order: connection,
            /// element, pin, error icon, and finally empty space. Only the first non-null target is
            /// acted on.
            /// </summary>
            private void LeftMouseDoubleClickedHandler( IElement element, IPin pin, IPinConnection connection, IErrorIcon erroricon )
            {
                if ( connection != null )
                {
                    // With Shift held, the jump goes to the connection's source (From); otherwise
                    // it goes to the target (To). Both element Tags must be EntityBinder
                    // instances.
                    Entity otherEntity = ( System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift
                        ? (EntityBinder) connection.From.Element.Tag
                        : (EntityBinder) connection.To.Element.Tag ).Entity;

                    FindAndFocusEntity( otherEntity );
                }
                else if ( element != null )
                {
                    // Double-clicking an element drills into it by making its entity the context
                    // entity.
                    Entity entity = GetEntityFromGraphElement( element );

                    if ( entity != null )
                    {
                        // If the entity is already the context, focus is first moved to the
                        // accepting targets. SetContextEntity still runs afterwards in both cases.
                        if ( entity.Scene.ContextEntity == entity )
                        {
                            FocusManager.FocusAcceptingTargets();
                        }

                        EntityCommands.CoreEntityCommands.SetContextEntity( entity );
                    }
                }
                else if ( pin != null )
                {
                    // Pin double clicking
                    bool handled = false;

                    // A top pin gets special handling only when it is its binder's ThisPin. Other
                    // top pins fall through to the generic connected-entities path, which returns
                    // nothing for Top.
                    if ( pin.Placement == Placement.Top )
                    {
                        Entity entity = GetEntityFromGraphElement( pin.Element );

                        EntityBinder binder = this.graphBinder.GetBinderFromEntity( entity );

                        // binder is null-checked because GetBinderFromEntity may not find a binder
                        // for the entity.
                        if ( binder != null && pin == binder.ThisPin )
                        {
                            // Back-reference jumping
                            if ( graphBinder.graphView.UserOptions.EnableExternalReferenceColoring )
                            {
                                // Go to referencing entities
                                if ( binder.ReferencingEntities.IsSingle() )
                                {
                                    // With exactly one referencing entity, the view jumps straight
                                    // to it.
                                    FindAndFocusEntity( binder.ReferencingEntities.First() );
                                }
                                else
                                {
                                    // With zero or several referencing entities, a jump list
                                    // capped at MAX_JUMPLIST_ENTRIES is shown. The callback runs a
                                    // full find-references search on this entity from the list's
                                    // overflow item.
                                    graphBinder.graphView.ShowEntityJumpList( binder.ReferencingEntities, MAX_JUMPLIST_ENTRIES, "+{0} other references",
                                        (sender, e) =>
                                        {
                                            // The callback runs later from the jump list, outside
                                            // this method, so exceptions are routed to
                                            // CrashHandler there.
                                            try
                                            {
                                                Singleton<Selection.SelectionManager>.Instance.SetMainSelection( Enumerable.Repeat( entity, 1 ) );
                                                Singleton<ActionSystem.ActionManager>.Instance.ExecuteAction( "Edit.FindReferencesToSelection" );
                                            }
                                            catch ( Exception ex )
                                            {
                                                CrashHandler.CrashOnException( ex );
                                            }
                                        } );
                                }
                            }
                            else
                            {
                                // Go find references
                                Singleton<Selection.SelectionManager>.Instance.SetMainSelection( Enumerable.Repeat( entity, 1 ) );
                                // With external-reference colouring off, the back-reference pin
                                // runs the find-references action directly instead of showing a
                                // list.
                                Singleton<ActionSystem.ActionManager>.Instance.ExecuteAction( "Edit.FindReferencesToSelection" );
                            }

                            // Marks the pin as dealt with, so the generic connected-entities jump
                            // below is skipped.
                            handled = true;
                        }
                    }

                    if ( !handled )
                    {
                        // The generic pin jump resolves the entities on the far side of the pin
                        // according to its placement.
                        IEnumerable<Entity> connectedEntities = GetEntitiesConnectedToPin( pin );

                        // One entity is focused directly; zero or several are offered in a jump
                        // list.
                        if ( connectedEntities.IsSingle() )
                        {
                            FindAndFocusEntity( connectedEntities.First() );
                        }
                        else
                        {
                            // This overload is called without a cap or label, unlike the other
                            // jump lists in this method.
                            graphBinder.graphView.ShowEntityJumpList( connectedEntities );
                        }
                    }
                }
                else if ( erroricon != null )
                {
                    // Error icon double clicking
                    IEnumerable<Entity> errorEntities = GetEntitiesReferencedByErrorIcon( erroricon );

                    // One matching error entity is focused directly; otherwise a capped jump list
                    // is shown.
                    if ( errorEntities.IsSingle() )
                    {
                        FindAndFocusEntity( errorEntities.First() );
                    }
                    else
                    {
                        graphBinder.graphView.ShowEntityJumpList( errorEntities, MAX_JUMPLIST_ENTRIES, "{0} other errors/warnings" );
                    }
                }
                else
                {
                    // Zoom out
                    if ( graphBinder.Document.SceneEntity.ContextEntity.Parent != null )
                    {
                        // Double-clicking empty space moves the context up one level to the
                        // current context's parent.
                        EntityCommands.CoreEntityCommands.SetContextEntity( graphBinder.Document.SceneEntity.ContextEntity.Parent );
                    }
                    else
                    {
                        // At the top level, where there is no parent, the whole graph is fitted
                        // into view instead.
                        graphControl.ZoomToAll();
                    }
                }
            }            

            /// <summary>
            /// Returns the entities on the other end of a pin. For Bottom pins these are the
            /// referenced entities, for Right pins the targets of outgoing connections, and for
            /// Left pins the sources of incoming connections; Top pins return none.
            /// </summary>
            private IEnumerable<Entity> GetEntitiesConnectedToPin( IPin pin )
            {
                switch ( pin.Placement )
                {
                    case Placement.Bottom:
                        // A null result from GetGlobalReferencesByPin becomes an empty list, so
                        // FindEntities always receives a sequence.
                        IEnumerable<EntityReference> globalReferences = GetGlobalReferencesByPin( pin ) ?? new List<EntityReference>();
                        return graphBinder.Document.SceneEntity.FindEntities( globalReferences );

                    case Placement.Right:
                        // A Set removes duplicates. If an output pin is connected to two input
                        // pins of the same entity, the set holds that entity once, and IsSingle
                        // lets the double-click jump straight to it.
                        Set<Entity> outgoingConnectionEntities = new Set<Entity>();

                        foreach ( IPinConnection outgoingConnection in pin.PinConnectionsFrom )
                        {
                            outgoingConnectionEntities.Add( ( (EntityBinder) outgoingConnection.To.Element.Tag ).Entity );
                        }

                        return outgoingConnectionEntities;

                    case Placement.Left:
                        Set<Entity> incomingConnectionEntities = new Set<Entity>();

                        foreach ( IPinConnection incomingConnection in pin.PinConnectionsTo )
                        {
                            incomingConnectionEntities.Add( ( (EntityBinder) incomingConnection.From.Element.Tag ).Entity );
                        }

                        return incomingConnectionEntities;

                    case Placement.Top:
                        // Top pins are handled through the ThisPin logic in the double-click
                        // handler, so they contribute nothing here.
                        return Enumerable.Empty<Entity>();

                    default:
                        // Any other placement is reported in debug builds and treated as having no
                        // connected entities.
                        G2Debug.Fail( "Unknown pin placement {0}", pin.Placement );
                        return Enumerable.Empty<Entity>();
                }
            }

            /// <summary>
            /// Gathers the entities named by error-manager messages that concern the icon's
            /// element. Messages of Information severity are skipped, and the Set keeps each entity
            /// once even when several messages or paths point at it.
            /// </summary>
            private IEnumerable<Entity> GetEntitiesReferencedByErrorIcon( IErrorIcon erroricon )
            {
                Set<Entity> errorEntities = new Set<Entity>();
                Entity originEntity = GetEntityFromGraphElement( erroricon.Element );

                // Holds the entity's Path as given; the comparison below ignores case itself.
                string originPathLowerInvariant = originEntity.Path;

                foreach ( var errorMessage in DisposableSingleton<Apps.Editor.Model.Errors.ErrorManager>.Instance.List )
                {
                    if ( errorMessage.Severity != RENNOTIX.Base.Model.Errors.Severity.Information )
                    {
                        foreach ( string entityPath in errorMessage.EntityPaths )
                        {
                            // Prefix match: a message path that begins with the origin's path, in
                            // any letter case, counts. For example, if the origin path is P, then
                            // P itself and P followed by further path text both match.
                            if ( entityPath.StartsWith( originPathLowerInvariant, StringComparison.InvariantCultureIgnoreCase ) )
                            {
                                // Each matching path is resolved to the closest existing entity.
                                // Paths that resolve to nothing are skipped.
                                Entity entity = Util.FindClosestEntityFromPath( graphBinder.Document.SceneEntity, entityPath );

                                if ( entity != null )
                                {
                                    errorEntities.Add( entity );
                                }
                            }
                        }
                    }
                }

                return errorEntities;
            }
            #endregion

            #region ConnectionCreatedHandler

            /// <summary>
            /// Writes a newly drawn connection into the model, with a meaning that depends on the
            /// pin placements.
            /// </summary>
            private void ConnectionCreatedHandler( IPinConnection connection )
            {
                Entity startEntity = GetEntityFromGraphElement( connection.From.Element );
                Entity endEntity = GetEntityFromGraphElement( connection.To.Element );

                if ( connection.From.Placement == Placement.Bottom )
                {
                    string propertyName = GetPropertyName( connection.From );

                    // Bottom-to-Bottom exposes the start entity's property as an alias on the end
                    // entity.
                    if ( connection.To.Placement == Placement.Bottom )
                    {
                        // Property exposing
                        EntityCommands.CoreEntityCommands.AddExposedPropertyAlias( endEntity, GetPropertyName( connection.To ), new PropertyReference( startEntity.ID, propertyName ) );
                    }
                    else
                    {
                        // Entity Reference
                        EntityReference entityReference = new EntityReference( endEntity.ID, GetExposedEntityName( connection.To ) );

                        // By default, just set entity reference
                        object undoRedoObject = entityReference;

                        // Handle square pins
                        if ( connection.From.IsSquare )
                        {
                            // A square pin holds a list of references. A missing value becomes an
                            // empty list, so the first connection yields a one-element list.
                            List<EntityReference> oldReferences = (List<EntityReference>) startEntity.EntityData.GetPropertyValue( propertyName ) ?? new List<EntityReference>();
                            // The new reference is appended to a copy, leaving the list currently
                            // stored on the entity unchanged until SetProperty replaces it.
                            // Example: [R1, R2] plus R3 gives [R1, R2, R3].
                            List<EntityReference> newReferences = new List<EntityReference>( oldReferences );
                            newReferences.Add( entityReference );

                            undoRedoObject = newReferences;

                            // Reference indices are updated from the new list before the property
                            // command is issued.
                            graphBinder.UpdateReferenceIndices( startEntity, propertyName, newReferences );
                        }

                        // Register with undo/redo
                        EntityCommands.CoreEntityCommands.SetProperty( startEntity, propertyName, undoRedoObject );
                    }
                }
                else if ( connection.From.Placement == Placement.Top )
                {
                    // Top-pin connections set the exposed entity named by the from-pin to point at
                    // the end entity's exposed entity.
                    EntityReference entityReference = new EntityReference( endEntity.ID, GetExposedEntityName( connection.To ) );

                    EntityCommands.CoreEntityCommands.SetExposedEntity( startEntity, GetExposedEntityName( connection.From ), entityReference );
                }
                else
                {
                    // Left/Right connections become ordinary model connections, identified by the
                    // entity pin names at each end.
                    EntityCommands.CoreEntityCommands.AddConnection( startEntity, GetEntityPinName( connection.From ), endEntity, GetEntityPinName( connection.To ) );
                }
            }

            #endregion

            #region ConnectionDeletedHandler

            /// <summary>
            /// Removes from the model whatever ConnectionCreatedHandler added for the same kind of
            /// connection.
            /// </summary>
            private void ConnectionDeletedHandler( IPinConnection connection )
            {
                Entity startEntity = GetEntityFromGraphElement( connection.From.Element );
                Entity endEntity = GetEntityFromGraphElement( connection.To.Element );

                if ( connection.From.Placement == Placement.Bottom )
                {
                    string propertyName = GetPropertyName( connection.From );

                    if ( connection.To.Placement == Placement.Bottom )
                    {
                        // Property exposing
                        EntityCommands.CoreEntityCommands.RemoveExposedPropertyAlias( endEntity, GetPropertyName( connection.To ), new PropertyReference( startEntity.ID, propertyName ) );
                    }
                    else
                    {
                        // Entity Reference

                        if ( connection.From.IsSquare )
                        {
                            // Remove from square connection list

                            G2Debug.Assert( connection.Index != null && connection.Index >= 0 );

                            // A square-pin removal needs connection.Index to be a valid position
                            // in the stored list, as the asserts state.
                            List<EntityReference> oldReferences = (List<EntityReference>) startEntity.EntityData.GetPropertyValue( propertyName );
                            G2Debug.Assert( oldReferences != null && connection.Index < oldReferences.Count );

                            
                            // Removes the entry at the connection's index from a copy. Example:
                            // [R1, R2, R3] with Index 1 becomes [R1, R3].
                            List<EntityReference> newReferences = oldReferences.ToList();
                            newReferences.RemoveAt( (int) connection.Index );

                            // Indices are updated before SetProperty, in the same order the
                            // creation path uses.
                            graphBinder.UpdateReferenceIndices( startEntity, propertyName, newReferences );
                            EntityCommands.CoreEntityCommands.SetProperty( startEntity, propertyName, newReferences );
                        }
                        else
                        {
                            // Reset singular value to null
                            EntityCommands.CoreEntityCommands.ResetProperty( startEntity, propertyName );
                        }
                    }
                }
                else if ( connection.From.Placement == Placement.Top )
                {
                    // Clearing an exposed entity stores a default EntityReference.
                    EntityCommands.CoreEntityCommands.SetExposedEntity( startEntity, GetExposedEntityName( connection.From ), new EntityReference() );
                }
                else
                {
                    // Ordinary connections are removed by the same pin-name pair that
                    // AddConnection used.
                    EntityCommands.CoreEntityCommands.RemoveConnection( startEntity, GetEntityPinName( connection.From ), endEntity, GetEntityPinName( connection.To ) );
                }
            }

            #endregion

            #region ConnectionMovedHandler

            /// <summary>
            /// Retargets a connection whose end was dragged to another pin. oldEndPoint identifies
            /// the previous target, which is needed to remove the old ordinary connection.
            /// </summary>
            private void ConnectionEndPointModifiedHandler( IPinConnection connection, IPin oldEndPoint )
            {
                Entity startEntity = GetEntityFromGraphElement( connection.From.Element );
                Entity endEntity = GetEntityFromGraphElement( connection.To.Element );
                Entity oldEndEntity = GetEntityFromGraphElement( oldEndPoint.Element );

                if ( connection.From.Placement == Placement.Bottom )
                {
                    string propertyName = GetPropertyName( connection.From );

                    if ( connection.To.Placement == Placement.Bottom )
                    {
                        // Moving the end of a property-exposing link is not expected; a debug
                        // failure is raised and no command is issued.
                        G2Debug.Fail( "Shouldn't be possible to move entity reference forwards (property exposings)." );
                    }
                    else
                    {
                        // Entity Reference
                        EntityReference entityReference = new EntityReference( endEntity.ID, GetExposedEntityName( connection.To ) );

                        // By default, just set entity reference
                        object undoRedoObject = entityReference;

                        // Handle square pins
                        if ( connection.From.IsSquare )
                        {
                            // A square-pin retarget needs connection.Index to be a valid position
                            // in the stored list, as the asserts state.
                            G2Debug.Assert( connection.Index != null && connection.Index >= 0 );

                            List<EntityReference> oldReferences = (List<EntityReference>) startEntity.GetPropertyValue( propertyName );
                            G2Debug.Assert( oldReferences != null && connection.Index < oldReferences.Count );

                            List<EntityReference> newReferences = new List<EntityReference>( oldReferences );
                            // The entry is replaced in place on a copy, so the list keeps its
                            // order. Example: [R1, R2] with Index 0 retargeted to R9 becomes [R9,
                            // R2].
                            newReferences[ (int) connection.Index ] = entityReference;

                            undoRedoObject = newReferences;

                            graphBinder.UpdateReferenceIndices( startEntity, propertyName, newReferences );
                        }

                        // As in creation, a single reference or the updated list is stored with
                        // one undoable SetProperty.
                        EntityCommands.CoreEntityCommands.SetProperty( startEntity, propertyName, undoRedoObject );
                    }
                }
                else if ( connection.From.Placement == Placement.Top )
                {
                    // Retargeting a Top-pin connection just overwrites the exposed entity with the
                    // new target.
                    EntityReference entityReference = new EntityReference( endEntity.ID, GetExposedEntityName( connection.To ) );

                    EntityCommands.CoreEntityCommands.SetExposedEntity( startEntity, GetExposedEntityName( connection.From ), entityReference );
                }
                else
                {
                    // Ordinary connections are retargeted as a removal of the old link, built from
                    // oldEndEntity and oldEndPoint, followed by an addition of the new one.
                    EntityCommands.CoreEntityCommands.RemoveConnection( startEntity, GetEntityPinName( connection.From ), oldEndEntity, GetEntityPinName( oldEndPoint ) );
                    ( (IConnection) connection ).Tag = null;
                    EntityCommands.CoreEntityCommands.AddConnection( startEntity, GetEntityPinName( connection.From ), endEntity, GetEntityPinName( connection.To ) );
                }
            }

            #endregion

            #region ValidateConnectionBeginHandler

            /// <summary>
            /// Decides whether a drag may start from a pin. On an expanded element only its ThisPin
            /// is refused; on a collapsed element, Left and Top pins are refused. Otherwise the
            /// document's TryEnsureConnectionBeginnable check decides.
            /// </summary>
            private bool ValidateConnectionBeginHandler( IPin pin )
            {
                // Entity pins cannot be dragged from
                if ( pin.Element.IsExpanded )
                {
                    if ( IsThisPin( pin ) )
                    {
                        return false;
                    }
                }
                else if ( pin.Placement == Placement.Left || pin.Placement == Placement.Top )
                {
                    return false;
                }

                // The context entity is derived from the starting pin and passed on to the
                // beginnable check.
                Entity contextEntity = GetContextEntityFromConnectionBeginPin( pin );
                Entity entity = GetEntityFromGraphElement( pin.Element );

                return TryEnsureConnectionBeginnable( graphBinder.Document, contextEntity, entity );
            }

            #endregion

            #region ValidateConnectionEndHandler

            /// <summary>
            /// Decides whether a drag from fromPin may end on toPin. The add-connection constraint
            /// must pass first; then a placement-specific validator makes the final decision.
            /// </summary>
            private static bool ValidateConnectionEndHandler( IPin fromPin, IPin toPin )
            {
                Entity contextEntity = GetContextEntityFromConnectionBeginPin( fromPin );
                Entity fromPinEntity = GetEntityFromGraphElement( fromPin.Element );
                Entity toPinEntity = GetEntityFromGraphElement( toPin.Element );

                // The null argument matches the other constraint calls in this file.
                ConstraintResult result = EntityConstraints.CheckAddConnectionConstraint( contextEntity, fromPinEntity, toPinEntity, null );

                if ( !result.IsAllowed )
                {
                    return false;
                }

                switch ( fromPin.Placement )
                {
                    // The starting pin's placement picks the validator: Bottom for entity
                    // references, Top for exposed entities, and any other placement for ordinary
                    // pin connections.
                    case Placement.Bottom:
                        return GraphConnectionValidators.ValidateGraphEntityReferenceConnection( fromPin, toPin, fromPinEntity, toPinEntity );
                    case Placement.Top:
                        return GraphConnectionValidators.ValidateGraphExposedEntityConnection( fromPin, toPin, fromPinEntity, toPinEntity );
                    default:
                        return GraphConnectionValidators.ValidateGraphPinConnection( fromPin, toPin, fromPinEntity, toPinEntity );
                }
            }

            #endregion

            #region Modification validators

            /// <summary>
            /// Asks whether the entities behind the elements may be modified. The Select is lazy
            /// and is evaluated by TryEnsureGraphEntityModifiable.
            /// </summary>
            private bool ValidateElementModificationHandler( IEnumerable<IElement> elements )
            {
                IEnumerable<Entity> entities = elements.Select( GetEntityFromGraphElement );
                return TryEnsureGraphEntityModifiable( graphBinder.Document, entities );
            }

            /// <summary>
            /// A connection edit is checked against its context entity, which must be found, as the
            /// assert states.
            /// </summary>
            private bool ValidateConnectionModificationHandler( IPinConnection connection )
            {
                Entity entity = GetContextEntityFromConnection( connection );

                G2Debug.Assert( entity != null, "Unable to discern context entity from connection" );

                return TryEnsureGraphEntityModifiable( graphBinder.Document, new[] { entity } );
            }

            #endregion

            #region ToolTipRequestedHandler

            /// <summary>
            /// Builds the tooltip text for whatever is under the cursor. Pins are handled by
            /// placement, then error icons; everything else gets the empty string.
            /// </summary>
            private string ToolTipRequestedHandler( IElement element, IElementConnection elementConnection, IPin pin, IPinConnection connection, IErrorIcon erroricon )
            {
                // Build special tooltips for pins
                if ( pin != null )
                {
                    // The entity of the pin's own element is passed to each pin tooltip builder.
                    Entity entity = GetEntityFromGraphElement( pin.Element );

                    if ( pin.Placement == Placement.Bottom )
                    {
                        // Entity reference pins

                        return CreateReferencePinToolTip( pin, entity );
                    }
                    else if ( pin.Placement == Placement.Top )
                    {
                        if ( !IsThisPin( pin ) )
                        {
                            // Exposed entity reference pins (although nothing is 'inside' the graph box)

                            return CreateExposedEntityToolTip( pin, entity );
                        }
                        else
                        {
                            // Exposed entity reference pin

                            return CreateThisPinToolTip( pin, entity );
                        }
                    }
                    else if ( pin.Placement == Placement.Left )
                    {
                        // Input pins

                        return CreateInputPinToolTip( pin, entity );
                    }
                    else if ( pin.Placement == Placement.Right )
                    {
                        // Output pins

                        return CreateOutputPinToolTip( pin, entity );
                    }
                }
                else if ( erroricon != null )
                {
                    // Compiler error icon

                    return CreateErrorIconToolTip( erroricon );
                }

                // not built-in
                return string.Empty;
            }

            /// <summary>
            /// Produces "name:help" from the pin's PinInfo, with the help text formatted with its
            /// data type. If no PinInfo is found, the pin's name followed by " (missing)" is shown
            /// instead.
            /// </summary>
            private static string CreatePinToolTip( Entity entity, IPin pin )
            {
                string toolTip;

                PinInfo pininfo;

                if ( TryGetPinInfo( entity, pin, out pininfo ) )
                {
                    // CreateHelpText receives both the data type ID and the help text from the
                    // PinInfo.
                    toolTip = pininfo.Name + ":" + CreateHelpText( pininfo.DataTypeID, pininfo.HelpText );
                }
                else
                {
                    toolTip = GetEntityPinName( pin ) + " (missing)";
                }

                return toolTip;
            }

            /// <summary>
            /// Adds a "CONNECTED TO:" line listing the targets after the basic pin tooltip, but
            /// only when there is at least one target.
            /// </summary>
            private static string CreateOutputPinToolTip( IPin pin, Entity entity )
            {
                string toolTip = CreatePinToolTip( entity, pin );

                string connectionTargetsString = CreateConnectionTargetsString( pin );

                // An empty targets string means no connections, so no line is appended.
                if ( connectionTargetsString.Length > 0 )
                {
                    toolTip += "\nCONNECTED TO: " + connectionTargetsString;
                }

                return toolTip;
            }

            /// <summary>
            /// Lists the targets of connections leaving this pin, taken from the element's
            /// ExternalConnections where From is the pin.
            /// </summary>
            private static string CreateConnectionTargetsString( IPin pin )
            {
                List<string> connectionTargets = new List<string>();

                foreach ( IPinConnection connection in pin.Element.ExternalConnections.Where( ( con ) => con.From == pin ) )
                {
                    connectionTargets.Add( CreateElementPinString( connection.To ) );
                }

                // Sorting gives a stable order regardless of connection order. For example, target
                // strings "b" and "a" are joined as "a, b". An empty list yields "", which callers
                // treat as no connections.
                connectionTargets.Sort();

                return string.Join( ", ", connectionTargets.ToArray() );
            }

            /// <summary>
            /// Mirrors the output-pin tooltip but lists sources from CreateConnectionSourcesString,
            /// under the same "CONNECTED TO:" label.
            /// </summary>
            private static string CreateInputPinToolTip( IPin pin, Entity entity )
            {
                string toolTip = CreatePinToolTip( entity, pin );

                string connectionSourcesString = CreateConnectionSourcesString( pin );

                if ( connectionSourcesString.Length > 0 )
                {
                    toolTip += "\nCONNECTED TO: " + connectionSourcesString;
                }

                return toolTip;
            }

            #endregion
        }
    }
}
