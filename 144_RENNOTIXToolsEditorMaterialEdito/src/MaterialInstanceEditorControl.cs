/*
 * Shows a material instance as a column of editors and saves it after each edit. StartEdit clears
 * the panel, loads the instance into the shared materialInstance field and walks the GUI roll-ups
 * of the PC platform's class. AddElements recurses through nested groups into one flat, top-down
 * panel and adds a BoolEditor or a ResourceIDEditor wherever an element matches an attribute. Each
 * editor's ValueChanged goes to Editor_ValueChanged, which saves the instance held in that field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.MaterialEditor.GuiControls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
	/// <summary>
	/// Edits one material instance (.mi): an element editor for each check box and resource field
	/// of its PC platform, laid out after the GUI roll-ups of its material class. Every change is
	/// saved at once, after a source-control checkout.
	/// </summary>
	public class MaterialInstanceEditorControl : DockWindow
	{
		private readonly Label titleLabel = new Label();
		private readonly FlowLayoutPanel elementPanel = new FlowLayoutPanel();
		/// <summary>
		/// Null while nothing is shown. StartEdit sets it, and every editor's change handler saves
		/// it.
		/// </summary>
		private MaterialInstance materialInstance;

		public MaterialInstanceEditorControl()
		{
			Text = "Material Editor";
			titleLabel.Dock = DockStyle.Top;
			elementPanel.Dock = DockStyle.Fill;
			elementPanel.FlowDirection = FlowDirection.TopDown;
			elementPanel.WrapContents = false;
			elementPanel.AutoScroll = true;
			// The panel is added before the label, so the label sits at the back of the z-order.
			// WinForms docks from the back, so the label takes the top strip and the panel fills
			// the rest.
			Controls.Add(elementPanel);
			Controls.Add(titleLabel);
		}

		/// <summary>
		/// Shows the given instance. ResourceID.Empty, or an instance that does not load, leaves
		/// the editor empty.
		/// </summary>
		public void StartEdit(ResourceID id)
		{
			// Disposing a child removes it from the panel, so this loop ends when the panel is
			// empty. A foreach would change the collection while walking it.
			while (elementPanel.Controls.Count > 0)
				elementPanel.Controls[0].Dispose();
			// Cleared before loading, so an empty id or a failed load leaves no previous instance
			// behind.
			materialInstance = null;
			titleLabel.Text = "No material";
			if (ResourceID.IsNullOrEmpty(id))
				return;

			string error;
			materialInstance = MaterialInstance.Load(id, out error);
			if (materialInstance == null)
			{
				Dialog.ShowError(error);
				return;
			}
			titleLabel.Text = id.ToString();

			MaterialPlatformInstance platform;
			// Only the "PC" platform is edited. With no PC entry or no class, the title shows the
			// id but no editors are added.
			if (!materialInstance.Platforms.TryGetValue("PC", out platform) || platform.Class == null)
				return;
			MaterialCommonDefinitions definitions = platform.Class.MaterialCommonDefinitions;
			foreach (MaterialGuiGroup rollUp in definitions.GuiRollUps)
				AddElements(rollUp, platform, definitions);
		}

		/// <summary>
		/// Adds a bold label for each titled group. Nested groups are flattened into the same panel
		/// in order. An element is skipped when it is not a simple element or when the platform has
		/// no attribute of its name.
		/// </summary>
		private void AddElements(MaterialGuiGroup group, MaterialPlatformInstance platform, MaterialCommonDefinitions definitions)
		{
			if (!string.IsNullOrEmpty(group.Title))
				elementPanel.Controls.Add(new Label { Text = group.Title, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });

			foreach (MaterialGuiElement element in group.GuiElements)
			{
				if (element is MaterialGuiGroup)
				{
					AddElements((MaterialGuiGroup)element, platform, definitions);
					continue;
				}
				MaterialSimpleGuiElement simpleElement = element as MaterialSimpleGuiElement;
				MaterialAttribute attribute;
				if (simpleElement == null || !platform.Attributes.TryGetValue(simpleElement.AttributeName, out attribute))
					continue;

				// ValueChanged is hooked after Initialize, which already sets the loaded value.
				MaterialCommonDefinitions.AttributeDefinition definition;
				// An editor needs both the attribute type and the GUI class to match. A bool
				// attribute shown with another class gets no editor. A resource attribute also
				// needs a definition of its name.
				if (attribute is MaterialBoolAttribute &&
					(simpleElement.GuiElementClass == "ZMaterialGuiCheckBox" || simpleElement.GuiElementClass == "ZMaterialGuiEnumCheckBox"))
				{
					BoolEditor editor = new BoolEditor();
					editor.Initialize(simpleElement, attribute);
					editor.ValueChanged += Editor_ValueChanged;
					elementPanel.Controls.Add(editor);
				}
				else if (attribute is MaterialResourceAttribute && simpleElement.GuiElementClass == "ZMaterialGuiResourceIdentifierEditGroup" &&
					definitions.AttributeDefinitions.TryGetValue(attribute.Name, out definition))
				{
					ResourceIDEditor editor = new ResourceIDEditor();
					editor.Initialize(simpleElement, attribute, definition);
					editor.ValueChanged += Editor_ValueChanged;
					elementPanel.Controls.Add(editor);
				}
			}
		}

		/// <summary>
		/// Saves the whole instance on every edit, whichever editor sent it. If the checkout does
		/// not end as CheckedOut, it returns without saving.
		/// </summary>
		private void Editor_ValueChanged(IMaterialInstanceElementEditor sender)
		{
			ResourceID id = materialInstance.ResourceID;
			var sourceControl = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			if (sourceControl.TryEnsureResourceCheckedOut(id, id + " is not checked out. You must do this in order to save your changes.", true) != CheckoutState.CheckedOut)
				return;

			try
			{
				materialInstance.Save();
			}
			catch (UnauthorizedAccessException)
			{
				// Only UnauthorizedAccessException is caught here. Any other failure from Save
				// propagates to the caller.
				MessageBox.Show("File is currently read-only, probably opened by another program, possibly a packer. Please try again later.");
			}
		}
	}
}
