/*
 * Creates entities in the current workspace document and sets the context entity. Both creation
 * paths open a CompositeCommandScope, so creation, renaming, positioning and selection are grouped
 * under one command name, and Commit is reached only at the end of the method; any early return
 * leaves the scope uncommitted. InsertEntityInEntity places a child under an explicit parent.
 * CreateEntityInActiveScope picks the parent from the active view and selection, reports
 * constraint failures to the user, places the new entity in the 3D and graph views, and selects
 * it. Document is read from the workspace singleton on every access.
 */
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.UserDialog;
using System.Drawing;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Tools.Editor
{
	public static class EntityActions
	{
		#region Static public properties
		public static readonly ResourceID COMPOSITE_ENTITY_TYPE_RESOURCE =
			new ResourceID("[modules:/runtime.entity.moduleinfo?ZCompositeEntity.class].entitytype");
		public static readonly ResourceID EDITOR_GROUP_TYPE_RESOURCE =
			new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntity.class].entitytype");
		#endregion

		#region Public static methods
		public static Entity InsertEntityInEntity(Entity parentEntity, ResourceID entityTypeResourceID, bool exposeInGraph, string name)
		{
			using (CompositeCommandScope scope = new CompositeCommandScope("Insert entity"))
			{
				// Returns null without creating anything when the parent cannot be modified, so
				// callers must handle a null result.
				if (!Document.TryEnsureModifiable(parentEntity))
				{
					return null;
				}

				Entity child = AuxillaryEntityCommands.CreateEntityFromTypeResource(entityTypeResourceID, parentEntity, exposeInGraph);

				// Uniquify the name.
				if (name != null)
				{
					// GetUniqueEntityName is given the child's parent, so the siblings decide the
					// final name; a null name keeps whatever name creation gave the entity.
					child.Name = EntityNaming.GetUniqueEntityName(child, child.Parent, name);
				}

				scope.Commit();

				return child;
			}
		}

		public static bool CanSetContextEntity(Entity entity)
		{
			// Offered only for an existing entity that is not already the context entity.
			return (entity != null) && (!entity.IsContextEntity);
		}

		public static void SetContextEntity(Entity entity)
		{
			CoreEntityCommands.SetContextEntity(entity);
		}

		public static void CreateEntityInActiveScope(string commandName, ResourceID resourceID, string entityName, bool expose = true)
		{
			using (CompositeCommandScope scope = new CompositeCommandScope(commandName))
			{
				bool exposeInGraph = expose;
				// An active graph view forces exposure in the graph whatever expose says; expose
				// still decides the positioning branch further down.
				if (MainForm.MainApplicationForm.GraphView.IsActive)
				{
					exposeInGraph = true;
				}

				// Check if new entity can be created as requested.
				Entity parentEntity;
				if (MainForm.MainApplicationForm.SceneView.IsActive)
				{
					// If there is only one selection on Scene view (could be an entity that is a
					// sibling to the group, or the group itself) then that should be the parent.
					// Otherwise, use the context entity.
					parentEntity = GetInsertSiteFromSelection();
				}
				else
				{
					// Outside the scene view, the new entity always goes under the scene's context
					// entity.
					parentEntity = Document.SceneEntity.ContextEntity;
				}

				ConstraintResult result;

				// The create constraint result is passed on to TryEnsureModifiable, and whichever
				// result comes back decides whether the error dialog is shown.
				result = EntityConstraints.CheckCreateEntityConstraint(parentEntity);
				result = Document.TryEnsureModifiable(result);
				if (!result.IsAllowed)
				{
					Dialog.ShowError(string.Format("Cannot create entity:\n{0}", result.ErrorText));
					return;
				}

				// Create entity.
				Entity entity;
				// Only resources with the extension "entitytype" are built directly from the type;
				// every other extension goes through CreateEntityFromResourceID.
				if (resourceID.Extension == "entitytype")
				{
					entity = AuxillaryEntityCommands.CreateEntityFromTypeResource(resourceID, parentEntity, exposeInGraph);
				}
				else
				{
					// Ask plugin to create new entity.
					entity = AuxillaryEntityCommands.CreateEntityFromResourceID(resourceID, parentEntity, exposeInGraph);
				}

				// A null entity returns silently, with no error dialog and with the scope left
				// uncommitted.
				if (entity == null)
				{
					return;
				}

				// Uniquify the name.
				if (entityName != null)
				{
					entity.Name = EntityNaming.GetUniqueEntityName(entity, entity.Parent, entityName);
				}

				// Center in 3D view.
				MainForm.MainApplicationForm.EngineView.MoveEntityToCamera(entity);

				// Set where in graph should it be placed.
				if (MainForm.MainApplicationForm.GraphView.IsActive)
				{
					// In an active graph view, the entity is placed where the context menu was
					// opened, stored as extra data under the graph position key.
					CoreEntityCommands.SetExtraData("Move Entity to Context Menu", entity, GraphBinder.GraphLocalPositionKey, (PointD)MainForm.MainApplicationForm.GraphView.ContextMenuPositionAbsolute);
				}
				else if (expose)
				{
					// Set position of new entity to roughly where it was last known in graph view.
					PointD newEntityPosition = new PointD(0, 0);
					PointF viewCenter = new PointF(400f, 400f);
					// A fixed view-space point is converted to absolute graph coordinates by the
					// graph control and stored under the same key as the context-menu position.
					newEntityPosition = MainForm.MainApplicationForm.GraphView.GraphControl.ConvertViewToAbs(viewCenter);
					CoreEntityCommands.SetExtraData("Move Entity to Context Menu", entity, GraphBinder.GraphLocalPositionKey, newEntityPosition);
				}

				// Select the newly created entity.
				Singleton<SelectionManager>.Instance.SetMainSelection(new Entity[] { entity });

				// Commit comes after selection, so every step above belongs to the one named
				// command.
				scope.Commit();
			}
		}
		#endregion

		#region Private static methods
		/// <summary>
		/// IsSingle decides the parent: exactly one selected entity is returned as the parent
		/// itself, while an empty or multiple selection falls back to the scene entity.
		/// </summary>
		private static Entity GetInsertSiteFromSelection()
		{
			Entity singleSelectedEntity;

			if (Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle())
			{
				singleSelectedEntity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
			}
			else
			{
				singleSelectedEntity = Document.SceneEntity;
			}

			return singleSelectedEntity;
		}
		#endregion

		#region Private static properties
		static private Workspace.EntityDocument Document
		{
			get { return DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument; }
		}
		#endregion
	}
}
