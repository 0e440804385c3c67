using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.SelectionSetServices
{
	/// <summary>
	/// Custom node control for showing/modifying SelectionSetNodes.
	/// </summary>
	public class SelectionSetNodeControl : NodeTextBox
	{
		/// <summary>
		/// Behaves the same as NodeTextBox.
		/// </summary>
		public SelectionSetNodeControl()
		{
		}
	}
}
