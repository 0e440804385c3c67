namespace RENNOTIX.Tools.Editor.MaterialEditor.GuiControls
{
	public delegate void MaterialInstanceElementEditorChangedHandler(IMaterialInstanceElementEditor sender);

	/// <summary>
	/// An editor for one attribute of a material instance; ValueChanged follows every edit.
	/// </summary>
	public interface IMaterialInstanceElementEditor
	{
		event MaterialInstanceElementEditorChangedHandler ValueChanged;
	}
}
