// Stands in for the node controls of the Aga.Controls tree view library
// (Aga.Controls.Tree.NodeControls): the pieces that draw and edit one cell of a TreeViewAdv row.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
	public abstract class NodeControl : Component
	{
		public TreeViewAdv Parent { get; internal set; }
		public TreeColumn ParentColumn { get; set; }
		public int LeftMargin { get; set; }
		public IToolTipProvider ToolTipProvider { get; set; }

		public abstract Size MeasureSize(TreeNodeAdv node, DrawContext context);
		public abstract void Draw(TreeNodeAdv node, DrawContext context);

		public virtual void MouseDown(TreeNodeAdvMouseEventArgs args)
		{
		}

		public virtual void MouseUp(TreeNodeAdvMouseEventArgs args)
		{
		}

		public virtual void MouseDoubleClick(TreeNodeAdvMouseEventArgs args)
		{
		}

		protected Rectangle GetBounds(TreeNodeAdv node, DrawContext context)
		{
			return context.Bounds;
		}
	}

	public class NodeControlValueEventArgs : EventArgs
	{
		public NodeControlValueEventArgs(TreeNodeAdv node)
		{
			Node = node;
		}

		public TreeNodeAdv Node { get; private set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// A node control showing the property DataPropertyName of the node's Tag.
	/// </summary>
	public abstract class BindableControl : NodeControl
	{
		public string DataPropertyName { get; set; }
		public bool IncrementalSearchEnabled { get; set; }

		public virtual object GetValue(TreeNodeAdv node)
		{
			PropertyInfo property = GetProperty(node);
			return property == null ? null : property.GetValue(node.Tag, null);
		}

		public virtual void SetValue(TreeNodeAdv node, object value)
		{
			PropertyInfo property = GetProperty(node);
			if (property != null && property.CanWrite)
				property.SetValue(node.Tag, value, null);
		}

		private PropertyInfo GetProperty(TreeNodeAdv node)
		{
			if (node == null || node.Tag == null || string.IsNullOrEmpty(DataPropertyName))
				return null;
			return node.Tag.GetType().GetProperty(DataPropertyName);
		}
	}

	/// <summary>
	/// A bindable control whose value can be edited in place by a WinForms editor control.
	/// </summary>
	public abstract class EditableControl : BindableControl
	{
		private Control editor;
		private TreeNodeAdv editNode;

		public bool EditEnabled { get; set; }

		/// <summary>The editor control while an edit is open, until its changes are applied.</summary>
		protected Control CurrentEditor { get; private set; }

		public event CancelEventHandler EditorShowing;
		public event EventHandler EditorHided;
		public event EventHandler<NodeControlValueEventArgs> IsEditEnabledValueNeeded;

		protected virtual bool CanEdit(TreeNodeAdv node)
		{
			if (!EditEnabled || node == null)
				return false;
			if (IsEditEnabledValueNeeded != null)
			{
				NodeControlValueEventArgs args = new NodeControlValueEventArgs(node);
				args.Value = true;
				IsEditEnabledValueNeeded(this, args);
				return args.Value is bool && (bool)args.Value;
			}
			return true;
		}

		/// <summary>Opens the editor over the current node of the tree.</summary>
		public void BeginEdit()
		{
			TreeViewAdv tree = Parent;
			if (tree == null || editor != null)
				return;
			TreeNodeAdv node = tree.CurrentNode ?? tree.SelectedNode;
			if (!CanEdit(node))
				return;
			CancelEventArgs showing = new CancelEventArgs();
			if (EditorShowing != null)
				EditorShowing(this, showing);
			if (showing.Cancel)
				return;
			tree.EnsureVisible(node);
			editNode = node;
			editor = CreateEditor(node);
			CurrentEditor = editor;
			EditorContext context = new EditorContext();
			context.CurrentNode = node;
			context.Editor = editor;
			context.Owner = this;
			int row = tree.Rows.IndexOf(node);
			// The editor is laid over the whole row, from the node's indent to the right edge of
			// the tree. The library places it over this control's own cell instead. So columns,
			// LeftMargin and the other controls on the row are not taken into account here.
			int x = (node.Level) * 16;
			context.Bounds = new Rectangle(x, Math.Max(0, row) * tree.RowHeight, Math.Max(20, tree.ClientSize.Width - x), tree.RowHeight);
			editor.Bounds = new Rectangle(context.Bounds.Location, CalculateEditorSize(context));
			editor.KeyDown += EditorKeyDown;
			editor.LostFocus += (s, e) => EndEdit(true);
			tree.Controls.Add(editor);
			editor.Focus();
		}

		public void EndEdit(bool applyChanges)
		{
			Control ed = editor;
			if (ed == null)
				return;
			editor = null;
			if (applyChanges)
				DoApplyChanges(editNode, ed);
			CurrentEditor = null;
			if (ed.Parent != null)
				ed.Parent.Controls.Remove(ed);
			ed.Dispose();
			editNode = null;
			if (Parent != null)
			{
				Parent.Focus();
				Parent.Invalidate();
			}
			if (EditorHided != null)
				EditorHided(this, EventArgs.Empty);
		}

		private void EditorKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				EndEdit(true);
			else if (e.KeyCode == Keys.Escape)
				EndEdit(false);
		}

		protected virtual Size CalculateEditorSize(EditorContext context)
		{
			return context.Bounds.Size;
		}

		protected abstract Control CreateEditor(TreeNodeAdv node);
		protected abstract void DoApplyChanges(TreeNodeAdv node, Control editor);
	}

	public class DrawEventArgs : EventArgs
	{
		public DrawEventArgs(TreeNodeAdv node, DrawContext context, string text)
		{
			Node = node;
			Context = context;
			Text = text;
		}

		public TreeNodeAdv Node { get; private set; }
		public DrawContext Context { get; private set; }
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public Brush BackgroundBrush { get; set; }
		public Font Font { get; set; }
	}

	/// <summary>
	/// Draws the bound value as text, formatted by FormatLabel.
	/// </summary>
	public abstract class BaseTextControl : EditableControl
	{
		public HorizontalAlignment TextAlign { get; set; }
		public StringTrimming Trimming { get; set; }
		public Font Font { get; set; }

		public event EventHandler<DrawEventArgs> DrawText;

		public virtual string GetLabel(TreeNodeAdv node)
		{
			object value = GetValue(node);
			if (value == null && string.IsNullOrEmpty(DataPropertyName) && node != null)
				value = node.Tag;
			return value == null ? string.Empty : FormatLabel(value);
		}

		protected virtual string FormatLabel(object obj)
		{
			return obj.ToString();
		}

		public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			Font font = Font ?? context.Font;
			Size size = TextRenderer.MeasureText(GetLabel(node), font);
			return new Size(size.Width, Math.Max(size.Height, 1));
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			DrawEventArgs args = new DrawEventArgs(node, context, GetLabel(node));
			args.Font = Font ?? context.Font;
			args.TextColor = context.DrawSelection == DrawSelectionMode.Active ? SystemColors.HighlightText : SystemColors.ControlText;
			if (context.DrawSelection == DrawSelectionMode.Active)
				args.BackgroundBrush = SystemBrushes.Highlight;
			else if (context.DrawSelection == DrawSelectionMode.Inactive)
				args.BackgroundBrush = SystemBrushes.InactiveBorder;
			if (DrawText != null)
				DrawText(this, args);
			Rectangle bounds = context.Bounds;
			if (args.BackgroundBrush != null)
				context.Graphics.FillRectangle(args.BackgroundBrush, bounds);
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
			if (TextAlign == HorizontalAlignment.Right)
				flags |= TextFormatFlags.Right;
			else if (TextAlign == HorizontalAlignment.Center)
				flags |= TextFormatFlags.HorizontalCenter;
			TextRenderer.DrawText(context.Graphics, args.Text ?? string.Empty, args.Font, bounds, args.TextColor, flags);
			if (context.DrawFocus)
				ControlPaint.DrawFocusRectangle(context.Graphics, bounds);
		}
	}

	/// <summary>A text cell edited in place with a TextBox.</summary>
	public class NodeTextBox : BaseTextControl
	{
		public NodeTextBox()
		{
			EditEnabled = true;
		}

		public event EventHandler LabelChanged;

		protected override Control CreateEditor(TreeNodeAdv node)
		{
			TextBox textBox = new TextBox();
			textBox.Text = GetLabel(node);
			textBox.SelectAll();
			return textBox;
		}

		protected override void DoApplyChanges(TreeNodeAdv node, Control editor)
		{
			string label = editor.Text;
			if (label == GetLabel(node))
				return;
			SetValue(node, label);
			if (LabelChanged != null)
				LabelChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>Draws the Image the bound property gives.</summary>
	public class NodeIcon : BindableControl
	{
		protected virtual Image GetIcon(TreeNodeAdv node)
		{
			return GetValue(node) as Image;
		}

		public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			Image image = GetIcon(node);
			return image == null ? Size.Empty : image.Size;
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Image image = GetIcon(node);
			if (image != null)
				context.Graphics.DrawImage(image, new Rectangle(context.Bounds.Location, image.Size));
		}
	}

	/// <summary>An icon that shows a different image for leaves, closed and open branches.</summary>
	public class NodeStateIcon : NodeIcon
	{
		public Image LeafImage { get; set; }
		public Image OpenedImage { get; set; }
		public Image ClosedImage { get; set; }

		protected override Image GetIcon(TreeNodeAdv node)
		{
			Image image = base.GetIcon(node);
			if (image != null)
				return image;
			if (node.IsLeaf)
				return LeafImage;
			return node.IsExpanded ? OpenedImage : ClosedImage;
		}
	}

	/// <summary>A check box cell; a click cycles the state through SetCheckState.</summary>
	public class NodeCheckBox : BindableControl
	{
		private const int Size = 13;

		public bool ThreeState { get; set; }
		public bool EditEnabled { get; set; }

		public NodeCheckBox()
		{
			EditEnabled = true;
		}

		protected virtual CheckState GetCheckState(TreeNodeAdv node)
		{
			object value = GetValue(node);
			if (value is CheckState)
				return (CheckState)value;
			if (value is bool)
				return (bool)value ? CheckState.Checked : CheckState.Unchecked;
			return CheckState.Unchecked;
		}

		protected virtual void SetCheckState(TreeNodeAdv node, CheckState value)
		{
			object current = GetValue(node);
			if (current is bool)
				SetValue(node, value == CheckState.Checked);
			else
				SetValue(node, value);
		}

		public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			return new Size(Size, Size);
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Rectangle bounds = new Rectangle(context.Bounds.X, context.Bounds.Y + Math.Max(0, (context.Bounds.Height - Size) / 2), Size, Size);
			CheckState state = GetCheckState(node);
			ButtonState buttonState = state == CheckState.Checked ? ButtonState.Checked : state == CheckState.Indeterminate ? ButtonState.Checked | ButtonState.Inactive : ButtonState.Normal;
			ControlPaint.DrawCheckBox(context.Graphics, bounds, buttonState | ButtonState.Flat);
		}

		public override void MouseDown(TreeNodeAdvMouseEventArgs args)
		{
			if (args.Button != MouseButtons.Left || !EditEnabled)
				return;
			CheckState state = GetCheckState(args.Node);
			CheckState next = state == CheckState.Checked ? (ThreeState ? CheckState.Indeterminate : CheckState.Unchecked) : state == CheckState.Indeterminate ? CheckState.Unchecked : CheckState.Checked;
			SetCheckState(args.Node, next);
			if (Parent != null)
				Parent.Invalidate();
			args.Handled = true;
		}
	}
}

namespace Aga.Controls.Tree.NodeControls
{
	/// <summary>
	/// Shows an animated icon beside a node while its children are loaded in the background.
	/// This tree view loads children synchronously, so no node is ever expanding and the control
	/// takes no room.
	/// </summary>
	public class ExpandingIcon : NodeControl
	{
		public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			return Size.Empty;
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
		}
	}
}
