/*
 * Shows a dock window for editing the ten colour-correction curves of one entity. EditEntity loads
 * each listed property into the matching editor channel and subscribes to the entity's scene.
 * Edits made in the editor are written back through entity commands, bracketed by the editor's
 * begin and end change events. Scene events feed outside changes back into the editor, and removal
 * of the entity, a document switch or Escape detaches it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.CurveEditor;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility.CurveModel;
using Keys = System.Windows.Forms.Keys;

namespace RENNOTIX.Editor.CurveEditorServices
{
	public class ColorCorrectionEditorView : DockWindow
	{
		/// <summary>
		/// The array index is cast straight to ColorCorrectionChannel, so this order must match the
		/// channel order; for example "m_RedOfGreen" at index 4 feeds channel 4.
		/// </summary>
		readonly string[] mPropertyNames = new string[] {
			"m_Grey",
			"m_RedOfRed",
			"m_GreenOfRed",
			"m_BlueOfRed",
			"m_RedOfGreen",
			"m_GreenOfGreen",
			"m_BlueOfGreen",
			"m_RedOfBlue",
			"m_GreenOfBlue",
			"m_BlueOfBlue",
		};

		System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		ColorCorrectionEditor Editor;

		void InitializeComponent()
		{
			this.Editor = new global::RENNOTIX.Tools.CurveEditor.ColorCorrectionEditor();
			this.SuspendLayout();
			// 
			// Editor
			// 
			this.Editor.BackColor = global::System.Drawing.SystemColors.Control;
			this.Editor.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.Editor.Location = new global::System.Drawing.Point(0, 0);
			this.Editor.MinimumSize = new global::System.Drawing.Size(200, 150);
			this.Editor.Name = "Editor";
			this.Editor.Size = new global::System.Drawing.Size(400, 300);
			this.Editor.TabIndex = 0;
			this.Editor.Text = "colorCorrectionEditor1";
			this.Editor.ColorCorrectionChanged += new global::RENNOTIX.Tools.CurveEditor.ColorCorrectionChangedHandler(this.Editor_ColorCorrectionChanged);
			this.Editor.EndChanges += new global::RENNOTIX.Tools.G2Utility.EndChangesHandler(this.Editor_EndChanges);
			this.Editor.BeginChanges += new global::RENNOTIX.Tools.G2Utility.BeginChangesHandler(this.Editor_BeginChanges);
			this.Editor.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.Editor_KeyDown);
			// 
			// ColorCorrectionEditorView
			// 
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Editor);
			this.Name = "ColorCorrectionEditorView";
			this.Size = new global::System.Drawing.Size(400, 300);
			this.Text = "ColorCorrectionEditorView";
			this.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.ColorCorrectionEditorView_KeyDown);
			this.ResumeLayout(false);

		}

		Entity mEditedEntity;
		Scene mScene;

		public ColorCorrectionEditorView(CurveEditorService service)
		{
			InitializeComponent();

			// The editor stays hidden until EditEntity has loaded an entity's curves.
			Editor.Visible = false;
			this.Text = "ColorCorrection Editor";

			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			G2Debug.Assert(domService != null);

			domService.CurrentDocumentChanged += OnDocumentChanged;
		}

		void OnDocumentChanged(IEntityDocument newCurrentDocument)
		{
			if (newCurrentDocument == null) {
				return;
			}

			// Passing true clears the entity without unsubscribing from the old scene's events.
			Detach(true);
		}

		public void EditEntity(Entity entity)
		{
			// Asking for the entity already shown does nothing, so its curves are not reloaded.
			if (entity != mEditedEntity) {
				Detach(false);

				mEditedEntity = entity;
				mScene = mEditedEntity.Scene;

				this.Text = string.Format("ColorCorrection editor - {0}", entity.Name);

				for (int i = 0; i < mPropertyNames.Length; ++i) {
					object o = mEditedEntity.GetPropertyValue(mPropertyNames[i]);
					G2Debug.Assert(o != null && o is Curve);
					Editor.SetCurve((ColorCorrectionChannel)i, o as Curve);
				}

				// Detach(false) unsubscribes these handlers when another entity is chosen.
				mScene.HierarchyChanged += Scene_HierarchyChanged;
				mScene.EntityPropertyValueChanged += Scene_EntityPropertyValueChanged;

				Editor.Visible = true;
			}
		}

		void Detach(bool sceneChanged)
		{
			// Calling Detach with nothing edited is a no-op, so repeated calls are harmless.
			if (mEditedEntity != null) {
				Editor.Visible = false;

				if (!sceneChanged) {
					mScene.HierarchyChanged -= Scene_HierarchyChanged;
					mScene.EntityPropertyValueChanged -= Scene_EntityPropertyValueChanged;
				}

				mEditedEntity = null;
				mScene = null;

				this.Text = "ColorCorrection Editor";
			}
		}

		/// <summary>
		/// True while this view is writing a curve, so the property-change event from its own write
		/// is not pushed back into the editor.
		/// </summary>
		bool mChangingCurve;

		void Scene_EntityPropertyValueChanged(Entity entity, string propertyName, object previousValue)
		{
			if (mChangingCurve) {
				return;
			}

			if (entity == mEditedEntity) {
				// Properties not in the list give -1 and are ignored.
				int i = Array.IndexOf(mPropertyNames, propertyName);
				if (i >= 0) {
					object o = entity.GetPropertyValue(propertyName);
					G2Debug.Assert(o != null && o is Curve);
					Editor.SetCurve((ColorCorrectionChannel)i, o as Curve);
				}
			}
		}

		void Scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			// Only removals matter; moves and additions keep the edited entity.
			if (changeType != EntitySceneData.HierarchyChangeType.Remove) {
				return;
			}

			foreach (Entity e in entities) {
				if (e == mEditedEntity) {
					Detach(false);
					return;
				}
			}
		}
		void Editor_ColorCorrectionChanged(object sender, ColorCorrectionChannel channel)
		{
			mChangingCurve = true;
			string propertyName = mPropertyNames[(int)channel];
			Curve curve = Editor.GetCurve(channel);
			CoreEntityCommands.SetProperty(mEditedEntity, propertyName, curve);
			mChangingCurve = false;
		}

		void Editor_BeginChanges(object sender, string description)
		{
			// Begin and end wrap a whole editor gesture into one command, so one undo reverts it.
			RENNOTIX.Tools.CommandSystem.CommandManager.BeginCommand(description);
		}

		void Editor_EndChanges(object sender, bool cancelChanges)
		{
			RENNOTIX.Tools.CommandSystem.CommandManager.EndCommand();
		}

		void HandleKeyDown(Keys keyData)
		{
			// KeyData must match exactly, so extra modifiers such as Ctrl+Shift+Z do nothing.
			switch (keyData) {
				case Keys.Control | Keys.Z:
					Undo();
					break;
				case Keys.Control | Keys.Y:
					Redo();
					break;
				case Keys.Escape:
					Detach(false);
					break;
			}
		}

		void Undo()
		{
			if (CommandManager.CanUndo) {
				CommandManager.Undo();
			}
		}

		void Redo()
		{
			if (CommandManager.CanRedo) {
				CommandManager.Redo();
			}
		}

		void ColorCorrectionEditorView_ToolWindowVisibleChanged(object sender, EventArgs e)
		{
			// Hiding the view releases the edited entity.
			if (!Visible) {
				Detach(false);
			}
		}

		void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			// Both the editor and the view route keys here, so shortcuts work whichever one has
			// focus.
			HandleKeyDown(e.KeyData);
		}

		void ColorCorrectionEditorView_KeyDown(object sender, KeyEventArgs e)
		{
			HandleKeyDown(e.KeyData);
		}
	}
}
