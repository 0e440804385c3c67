/*
 * Supplies the property-grid editor for single entity references and lists of them: a read-only
 * text cell that shows the referenced path or list, accepts dragged reference lists, and offers
 * context-menu commands that sync the list with the scene's main selection or select the
 * referenced entities. The factory hands its static handlers to
 * TextualPropertyEditorWithDragAndDrop, which calls them back with the property wrapper. Menu
 * items carry that wrapper in their Tag so the click handlers can read and write it. Whether a
 * property is a list or a single reference is decided at each call from the runtime type of the
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;


namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
	public sealed class EntityReferencePropertyEditorFactory : IPropertyEditorFactory
	{
		public IEnumerable<Type> SupportedTypes
		{
			// Both types share the same handlers, which branch on the runtime type of the value
			// rather than on the declared type.
			get { return new[] { typeof(EntityReference), typeof(List<EntityReference>) }; }
		}


		public string Name
		{
			get { return "EntityReferenceArray"; }
		}


		public bool SupportsExternalPropertyEditor
		{
			get { return true; }
		}


		public bool SupportsExternalPropertyViewer
		{
			get { return true; }
		}


		public bool SupportsFlyOutPropertyEditor
		{
			get { return false; }
		}


		public void InvokeExternalPropertyEditor(IPropertyWrapper target)
		{
			ReferenceView.Edit(target.TargetEntities, target.Name);
		}

		/// <summary>
		/// Viewing opens the same ReferenceView call as editing, so the viewer is not read-only
		/// here.
		/// </summary>
		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			ReferenceView.Edit(target.TargetEntities, target.Name);
		}


		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			// Readonly editing means no text can be typed; values change only through drag and
			// drop, the context menu or the external view.
			var editor = new TextualPropertyEditorWithDragAndDrop(
				TextualPropertyEditor.Editing.Readonly,
				TextualPropertyEditor.Alignment.Left,
				ConvertReferenceArrayToString,
				null,
				OnDragOver,
				OnDragDrop
			);

			editor.ContextMenuExtendHandler = ExtendContextMenu;

			return editor;
		}


		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			// SupportsFlyOutPropertyEditor returns false, so callers that check it should not
			// reach this.
			throw new InvalidOperationException("This factory does not support fly-out property editors.");
		}


		#region Context Menu

		private static void ExtendContextMenu(IPropertyWrapper target, ContextMenuStrip menu)
		{
			object rawValue = target.Get();

			var values = rawValue as List<EntityReference>;

			if (values != null)
			{
				menu.Items.Add(new ToolStripSeparator());

				var menuItem = new ToolStripMenuItem("Add scene selection", null, AddSelection);
				menuItem.Tag = target;
				menu.Items.Add(menuItem);

				menuItem = new ToolStripMenuItem("Remove scene selection", null, RemoveSelection);
				menuItem.Tag = target;
				menu.Items.Add(menuItem);

				// Selecting referenced entities is offered only when the wrapper reports a single
				// value and the list has at least one entry.
				if (target.SingleValue && values.Count > 0)
				{
					menuItem = new ToolStripMenuItem("Select referenced entities", null, SelectEntities);
					menuItem.Tag = target;
					menu.Items.Add(menuItem);
				}
			}
			else
			{
				// Relies on SupportedTypes: any value that is not a list is expected to be an
				// EntityReference.
				var value = (EntityReference)target.Get();

				if (value != null && !value.IsNull)
				{
					var entity = target.FirstTargetEntity.Scene.FindEntity(value.entityID);

					if (entity != null)
					{
						menu.Items.Add(new ToolStripSeparator());

						// The lambda captures the entity resolved while the menu is built, not
						// when it is clicked.
						var menuItem = new ToolStripMenuItem("Select referenced entity", null, (s, a) => SelectEntity(entity));

						menu.Items.Add(menuItem);
					}
				}
			}
		}


		private static void SelectEntity(Entity entity)
		{
			CoreEntityCommands.SelectEntities(new[] { entity });

			Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelection();
		}


		private static void SelectEntities(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			var target = (IEntityPropertyWrapper)menuItem.Tag;

			var value = (List<EntityReference>)target.Get();
			var scene = target.FirstTargetEntity.Scene;

			// References that no longer resolve are dropped; for example, three references with
			// one deleted entity select two.
			var entities = (from entityRef in value select scene.FindEntity(entityRef)).Where(entity => entity != null).ToList();

			CoreEntityCommands.SelectEntities(entities);

			Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelection();
		}


		private static void AddSelection(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			var target = (IEntityPropertyWrapper)menuItem.Tag;

			// With differing values across targets it starts empty, so every target is overwritten
			// with just the selection. The Set drops duplicates: [A,B] plus selection {B,C} gives
			// A, B and C.
			var value = target.SingleValue ? new Set<EntityReference>((List<EntityReference>)target.Get()) : new Set<EntityReference>();

			foreach (var entity in Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
			{
				value.Add(new EntityReference(entity.ID));
			}

			target.Set(new List<EntityReference>(value));
		}


		private static void RemoveSelection(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			var target = (IEntityPropertyWrapper)menuItem.Tag;

			// In the multi-value case this removes from an empty set, so every target ends with an
			// empty list.
			var value = target.SingleValue ? new Set<EntityReference>((List<EntityReference>)target.Get()) : new Set<EntityReference>();

			foreach (var entity in Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
			{
				value.Remove(new EntityReference(entity.ID));
			}

			target.Set(new List<EntityReference>(value));
		}

		#endregion

		#region Drag and Drop

		private static void OnDragOver(IPropertyWrapper target, DragEventArgs e)
		{
			var references = e.Data.GetData(typeof(List<EntityReference>)) as List<EntityReference>;

			// Only non-empty List<EntityReference> data gets the Link effect; otherwise the effect
			// is left unchanged.
			if (references != null && references.Count > 0)
			{
				e.Effect = DragDropEffects.Link;
			}
		}


		private static void OnDragDrop(IPropertyWrapper target, DragEventArgs e)
		{
			var references = e.Data.GetData(typeof(List<EntityReference>)) as List<EntityReference>;

			if (references != null && references.Count > 0)
			{
				// Shift or Control on a list property appends per target entity instead of
				// replacing the value.
				if ((ControlUtil.GetKeyStateAsKeys(e) & (Keys.Shift|Keys.Control)) != 0 && target.Get(target.FirstTargetEntity) is List<EntityReference>)
				{
					bool unique = target.HasParsedConstraintText("Unique");

					var values = new Dictionary<Entity, List<EntityReference>>();

					foreach (var entity in target.TargetEntities)
					{
						var oldRefs = (IEnumerable<EntityReference>)target.Get(entity);
						IEnumerable<EntityReference> newRefs = references;

						// With the Unique constraint, old [A,B] and dropped [B,C] give [A,B,C];
						// without it, [A,B,B,C].
						if (unique)
						{
							// Remove existing references
							newRefs = references.Except(oldRefs).ToList();
						}

						// Targets with nothing new are left out of SetMultiple, so their value
						// stays as it was.
						if (!newRefs.IsEmpty())
						{
							values.Add(entity, (oldRefs.Concat(newRefs)).ToList());
						}
					}

					target.SetMultiple(values);
				}

				else
				{
					// A plain drop replaces a list wholesale, or sets a single reference to the
					// first dropped entry.
					var value = target.Get() as List<EntityReference>;

					if (value != null)
					{
						target.Set(references);
					}
					else
					{
						target.Set(references.FirstOrDefault());
					}
				}
			}
		}

		#endregion

		#region Helpers

		private static string ConvertReferenceArrayToString(IPropertyWrapper target, object value, bool editing)
		{
			var scene = target.FirstTargetEntity.Scene;

			var references = value as List<EntityReference>;

			if (references != null)
			{
				return GlobalReferenceUtilities.ConvertReferenceArrayToString(scene, references);
			}
			else
			{
				var reference = value as EntityReference;

				if (reference != null && !reference.IsNull)
				{
					return GlobalReferenceUtilities.GetReferencePath(reference, scene);
				}
				else if (!editing)
				{
					// An empty reference shows "[None]" when displayed but an empty string while
					// editing, so the placeholder never becomes edit text.
					return "[None]";
				}
				else
				{
					return "";
				}
			}
		}

		#endregion
	}
}
