/*
 * Recolors node text when it is drawn, for nodes whose tag is an IColorableNode. The constructor
 * hooks the DrawText handler. On unselected rows the handler applies the node's text and
 * background colors, so selection highlighting is left intact; the font style is applied whether
 * or not the row is selected.
 */
using Aga.Controls.Tree.NodeControls;
using System.Drawing;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.TreeViewExt
{
	public class NodeColorableTextBox : NodeTextBox
	{
		#region PUBLIC
		////////////////
		// Constructors

		public NodeColorableTextBox()
		{
			DrawText += NodeColorableTextBox_DrawText;
		}
		#endregion
		#region PRIVATE
		////////////////////////
		// Member Implementation

		private void NodeColorableTextBox_DrawText(object sender, DrawEventArgs args)
		{
			if (args.Node.Tag is IColorableNode)
			{
				IColorableNode node = args.Node.Tag as IColorableNode;

				// Don't blend in with the selection color
				if (args.Context.DrawSelection == DrawSelectionMode.None)
				{
					// Color.Empty on the node means the default color is kept.
					if (node.TextColor != Color.Empty)
					{
						args.TextColor = node.TextColor;
					}

					if (node.BackColor != Color.Empty)
					{
						args.BackgroundBrush = new SolidBrush(node.BackColor);
					}

                    if (node.FontStyle.HasValue)
                    {
                        // The new font keeps the current family and size and changes only the
                        // style.
                        args.Font = new Font(args.Font, node.FontStyle.Value);
                    }
				}
				else
				{
					// If we have a FontStyle set and are selected, use it
                    if (node.FontStyle.HasValue)
                    {
                        args.Font = new Font(args.Font, node.FontStyle.Value);
                    }
				}

			}

		}

		#endregion
	}
}
