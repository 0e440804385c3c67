/*
 * Edits a search expression as a tree of node controls under one root node and serves itself as
 * the search logic for the search window. Expressions come in through SetExpression or ReadXml,
 * which rebuild the tree from an expression. They go out through CreateSearchExpression or
 * WriteXml, which generate a new expression from the tree. Node controls report focus, hover and
 * edits through the internal methods, and each report recomputes one shared error tooltip.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using RENNOTIX.Editor.SceneSearchService.AdvancedPaneControls;
using RENNOTIX.Tools.SceneSearchEngine;
using String = System.String;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using TelmeVex;

namespace RENNOTIX.Editor.SceneSearchService
{
	public class AdvancedPane : System.Windows.Forms.UserControl, ISearchWindowPane, IEntitySearchLogic, System.Xml.Serialization.IXmlSerializable
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Readonly; Clear empties the tree through this node instead of replacing it.
		/// </summary>
		private readonly ExpressionNodeControl rootNode;
		/// <summary>
		/// When both are set, the hovered node wins over the focused node when choosing whose error
		/// to show.
		/// </summary>
		private ExpressionNodeControl focusedNode;
		private ExpressionNodeControl mouseOverNode;

		private NxTooltipWindow errorTooltip;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing)
			{
				// The tooltip is not added to components, so it is disposed separately here.
				DisposableUtil.DisposeAndNull(ref errorTooltip);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// AdvancedPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Name = "AdvancedPane";
			this.Size = new System.Drawing.Size(517, 359);
			this.ResumeLayout(false);

		}
		#endregion

		public AdvancedPane()
		{
			InitializeComponent();

			rootNode = new ExpressionNodeControl(null);
			var bounds = ClientRectangle;
			rootNode.Location = bounds.Location;
			rootNode.Width = bounds.Width;
			Controls.Add(rootNode);
			// The first layout starts at the client origin. Later layouts use AutoScrollPosition,
			// which is (0,-40) after scrolling down 40 pixels, so the tree is then placed from y =
			// -40.
			rootNode.RecalcBounds(bounds.Location);
			rootNode.TreeChanged += this.rootNode_TreeChanged;

			Tag = new HelpTopic("Advanced search");

			errorTooltip = new NxTooltipWindow
			{
				ForeColor = System.Drawing.Color.DarkRed,
				BackColor = System.Drawing.Color.Gainsboro,
				BackColor2 = System.Drawing.Color.LightGray,
				ShowDelayTime = 0
			};
		}

		public void SetExpression(IEntitySearchExpression expression)
		{
			rootNode.UpdateFromSearchExpression(expression);
		}

		private void rootNode_TreeChanged(object sender, EventArgs e)
		{
			rootNode.RecalcBounds(AutoScrollPosition);
		}

		public string PaneName
		{
			get { return "Advanced"; }
		}
		public void Clear()
		{
			rootNode.Remove();
		}
		public IEntitySearchLogic SearchLogic
		{
			get
			{
				return this;
			}
		}
		public void LogicUpdated()
		{
			// nothing
		}

		public bool Validate(out string errorMessage)
		{
			var isValid = rootNode.IsTreeValid();
			// A valid tree yields an empty message, not null.
			errorMessage = isValid ? "" : "Some of the nodes are invalid. They are colored red. Fix them!";
			return isValid;
		}

		public IEntitySearchExpression CreateSearchExpression()
		{
			return rootNode.GenerateSearchExpression();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			var expression = EntitySearchExpressionHelper.ReadExpressionXml(reader);
			rootNode.UpdateFromSearchExpression(expression);
		}

		public void WriteXml(XmlWriter writer)
		{
			var expression = rootNode.GenerateSearchExpression();
			EntitySearchExpressionHelper.WriteExpressionXml(writer, expression);
		}

		#region Validation error tooltips

		internal void SetFocusedNode(ExpressionNodeControl node)
		{
			focusedNode = node;
			UpdateValidationErrorTooltip();
		}

		internal void SetMouseOverNode(ExpressionNodeControl node)
		{
			mouseOverNode = node;
			UpdateValidationErrorTooltip();
		}

		internal void NodeChanged(ExpressionNodeControl node)
		{
			UpdateValidationErrorTooltip();
		}

		/// <summary>
		/// Shows a control-specific message directly, bypassing the hover/focus choice of node.
		/// </summary>
		internal void ShowValueError(Control c, string message)
		{
			ShowErrorTooltip(c, message);
		}
		internal void HideValueError()
		{
			// Restores whichever node error applies instead of just hiding, so a node error is not
			// lost.
			UpdateValidationErrorTooltip();
		}

		protected override void OnEnter(EventArgs e)
		{
			UpdateValidationErrorTooltip();

			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			HideErrorTooltip();

			base.OnLeave(e);
		}

		private void UpdateValidationErrorTooltip()
		{
			// For example, hovering a valid node while a red node has focus hides the tooltip,
			// because the hovered node is chosen first.
			var node = mouseOverNode ?? focusedNode;
			if (node != null && !String.IsNullOrEmpty(node.ValidationErrorMessage))
			{
				ShowErrorTooltip(node, node.ValidationErrorMessage);
			}
			else
			{
				HideErrorTooltip();
			}
		}

		private void ShowErrorTooltip(Control c, string message)
		{
			// If focus is outside the pane, nothing is shown and a visible tooltip is left as it
			// is.
			if (ContainsFocus)
			{
				// Anchors the tooltip at the control's bottom-left corner in screen coordinates.
				var pos = c.PointToScreen(new System.Drawing.Point(0, c.Height));
				errorTooltip.UpdateText(message, pos);
			}
		}

		private void HideErrorTooltip()
		{
			errorTooltip.Hide(true);
		}

		#endregion
	}
}
