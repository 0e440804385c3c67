/*
 * Supplies two columns, Item and Path, for rows that are TreePath items of a search tree model.
 * Titles and names come from the same array, and the width constraints pair with them by position:
 * Item is 200 and fixed, Path is 300 and changeable. For each path, GetColumns asks the model for
 * the node's text and its string.
 */
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Controls;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.TreeViewExt {
	/// <summary>
	/// Columns provider for this <see cref="TreeView"/> implementation.
	/// </summary>
	/// <remarks>
	/// Shows a column with the tree view's nodes and one with their paths.
	/// </remarks>
	sealed class TreePathColumnsProvider : IColumnsProvider {
		private ISearchTreeModel treeModel;
		
		public TreePathColumnsProvider(ISearchTreeModel treeModel) {
			this.treeModel = treeModel;
		}
		
		#region Columns Definition

		static readonly string [] columnNames = new [] {
			"Item", "Path"
		};

		static readonly ColumnWidthConstraint [] columnWidthConstraints = new [] {
			new ColumnWidthConstraint(200, true, ColumnWidthMutability.Fixed),
			new ColumnWidthConstraint(300, true, ColumnWidthMutability.Changeable)
		};
		
		#endregion
		
		#region Implementation of IColumnsProvider

		public IEnumerable<string> GetColumnTitles() {
			return columnNames;
		}

		public IEnumerable<string> GetColumnNames() {
			return columnNames;
		}

		public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints() {
			return columnWidthConstraints;
		}

		public IEnumerable<string> GetColumns(object item) {
			// Items must be TreePath; any other object makes this cast throw.
			TreePath itemPath = (TreePath) item;
			string s = treeModel.GetNodeText(itemPath);
			string s2 = treeModel.GetNodeString(itemPath);
			return new [] {
				s, s2
			};
		}

		/// <summary>
		/// No per-item styling is applied, so the style is left as it was passed in.
		/// </summary>
		public void GetStyle(object item, IItemStyle style) {
		}
		
		#endregion
	}
}
