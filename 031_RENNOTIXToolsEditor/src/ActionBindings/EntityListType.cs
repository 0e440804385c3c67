namespace RENNOTIX.Tools.Editor.ActionBindings
{
	/// <summary>
	/// The entity list windows the editor's own commands fill, by list index: found or
	/// highlighted entities go to the first list.
	/// </summary>
	internal enum EntityListType
	{
		Highlight = 0
	}
}
