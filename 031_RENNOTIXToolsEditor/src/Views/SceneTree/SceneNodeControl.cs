/*
 * Renders and edits the rows of the scene tree, which is built on Aga TreeViewAdv. EntityComparer
 * orders entity nodes by their containing brick file name and then by entity name.
 * SceneNodeBackgroundControl paints each row's background according to the node's brick scope.
 * SceneNodeControl draws a left-to-right run of icons, then the text, then right-aligned frozen
 * and hidden icons; MeasureSize, Draw and GetIconInfos must reserve the same widths, so a change
 * to one must be mirrored in the others. Inline rename goes CreateEditor, then editor_TextChanged,
 * then DoApplyChanges, sharing the node in editedSceneNode. All fonts, brushes, image attributes
 * and images come from one SceneNodeControlParameters, which disposes them.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using TelmeVex;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Editor.EntityCommands;
using Aga.Controls.Tree;
using MetaDB;
using System.Xml.Linq;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
	public class EntityComparer : System.Collections.IComparer
	{
		
		/// <summary>
		/// Both arguments are cast to SceneEntityNode, so any other node type throws
		/// InvalidCastException. When both have entities, different brick files are ordered by
		/// ordinal file name: an entity named "B" in file "a" sorts before "A" in file "b". If the
		/// files are the same object, either file is null, or the names match, only the ordinal
		/// entity names decide. If either entity is null, the culture-sensitive node Text is
		/// compared instead.
		/// </summary>
		public int Compare(object x, object y)
		{
			Entity e1 = ((SceneEntityNode)x).Entity;
			Entity e2 = ((SceneEntityNode)y).Entity;
			if (e1 != null && e2 != null)
			{
				BrickFile brickFile1 = e1.ContainingBrickFile;
				BrickFile brickFile2 = e2.ContainingBrickFile;
				if (brickFile1 != null && brickFile2 != null && brickFile1 != brickFile2)
				{
					int brickFileCompare = string.CompareOrdinal(brickFile1.Name, brickFile2.Name);
					if (brickFileCompare != 0)
					{
						return brickFileCompare;
					}
				}
				return string.CompareOrdinal(e1.Name, e2.Name);
			}
			else
			{
				return string.Compare(((Aga.Controls.Tree.Node) x).Text, ((Aga.Controls.Tree.Node) y).Text);
			}
		}
	}

	public class SceneNodeBackgroundControl : Aga.Controls.Tree.NodeControls.NodeTextBox
	{
		private readonly SceneNodeControlParameters parameters;

		public SceneNodeBackgroundControl (SceneNodeControlParameters parameters)
		{
			EditEnabled = false;
			this.parameters = parameters;
		}

		public override void Draw(Aga.Controls.Tree.TreeNodeAdv treeNode, Aga.Controls.Tree.DrawContext context)
		{
			// The row is filled only when a brush is returned; a null brush leaves the background
			// as drawn by the tree.
			System.Drawing.Brush brush = GetBackgroundBrush(treeNode, parameters);
			if (brush != null) context.Graphics.FillRectangle(brush, context.Bounds);
		}

		private static System.Drawing.Brush GetBackgroundBrush(Aga.Controls.Tree.TreeNodeAdv treeNode, SceneNodeControlParameters parameters)
		{
			SceneNode node = (SceneNode)treeNode.Tag;
			// Containment in the active brick is tested first, so a node that is both contained
			// and reachable gets the active brush.
			if (node.IsContainedInActiveBrick)
			{
				return parameters.ActiveBrickBackgroundBrush;
			}
			else if (node.IsReachableFromActiveBrick)
			{
				return parameters.ReachableBrickBackgroundBrush;
			}
			return parameters.UnreachableBrickBackgroundBrush;
		}
	}

	public class SceneNodeControl : Aga.Controls.Tree.NodeControls.NodeTextBox
	{
		private SceneNode editedSceneNode;
		private SceneNodeControlParameters parameters;
		private readonly int imageWidth;


		public SceneNodeControl (SceneNodeControlParameters parameters)
		{
			this.parameters = parameters;
			this.imageWidth = parameters.ImageWidth;
		}

		/// <summary>
		/// Widths added here must match the advances in GetIconInfos and the right-side
		/// reservations in Draw. Example with imageWidth 16, text 50 wide, include root and
		/// read-only set, no category icon, not frozen or hidden: 50 + 17 + 17 + 17 (node type
		/// icon) = 101. The height is fixed at imageWidth + 1, whatever the measured text height.
		/// </summary>
		public override System.Drawing.Size MeasureSize(Aga.Controls.Tree.TreeNodeAdv treeNode, Aga.Controls.Tree.DrawContext context)
		{
			SceneNode node = (SceneNode)treeNode.Tag;
			bool fontCreated;
			System.Drawing.Font font = GetNodeCurrentFont(node, out fontCreated);
			System.Drawing.Size textSize = GetTextSize(context, node, font);
			textSize.Height = imageWidth + 1;
			if (node.MustShowInGraph)
			{
				// The show-in-graph marker is 8 pixels wide, narrower than the other icons.
				textSize.Width = textSize.Width + 8;
			}
			if (node.IsIncludeRoot)
			{
				textSize.Width = textSize.Width + imageWidth + 1;
			}
			if (node.IsOverrideDeleted)
			{
				textSize.Width = textSize.Width + imageWidth + 1;
			}

			if (node.IsReadOnly)
			{
				textSize.Width = textSize.Width + imageWidth + 1;
			}

			textSize.Width = textSize.Width + imageWidth + 1;

			EntityCategory cat = node.EntityCategory;
			if (cat != null && cat.Icon != null)
			{
				textSize.Width = textSize.Width + cat.Icon.Width + 1;
			}
			// A frozen row reserves 1 + w + 1 + w + 1 (35 for w = 16), which covers both the
			// frozen and hidden icon slots, so hidden needs no extra width in that branch; hidden
			// alone reserves 1 + w + 1.
			if (node.FrozenState || node.HasFrozenChildren)
			{
				
				textSize.Width = textSize.Width + 1 + imageWidth + 1 + imageWidth + 1;
			}
			else if (node.EditorHidden)
			{
				textSize.Width = textSize.Width + 1 + imageWidth + 1;
			}
			// Only a font made by GetNodeCurrentFont for a category style is disposed; the shared
			// fonts stay alive.
			if (fontCreated)
			{
				DisposeFont(font);
			}
			return textSize;
		}

		internal static System.Drawing.Brush GetSelectedNodeBackgroundBrush(Aga.Controls.Tree.DrawContext context, SceneNodeControlParameters parameters)
		{
			switch (context.DrawSelection)
			{
				case DrawSelectionMode.Active:
					return parameters.SelectionBackgroundBrush;
				case DrawSelectionMode.Inactive:
					return parameters.InactiveSelectionBackgroundBrush;
			}
			// DrawSelectionMode.None and any other mode give null; Draw calls this only for Active
			// and Inactive.
			return null;
		}

		internal static System.Drawing.Color GetTextColor(Aga.Controls.Tree.TreeNodeAdv treeNode, Aga.Controls.Tree.DrawContext context, SceneNodeControlParameters parameters, bool isHidden, bool isUnreachableFromActiveBrick)
		{

			SceneNode node = (SceneNode)treeNode.Tag;
			System.Drawing.Color textColor;
			switch (context.DrawSelection)
			{
				case DrawSelectionMode.Active:
					textColor = System.Drawing.SystemColors.HighlightText;
					break;
				case DrawSelectionMode.Inactive:
					textColor = System.Drawing.Color.Black;
							
					break;
				case DrawSelectionMode.None:
				{
						EntityCategory cat = node.EntityCategory;
						if (cat != null && cat.Color != System.Drawing.Color.Empty)
						{
							textColor = cat.Color;
						}
						else
						{
							textColor = parameters.TextColor;
						}
					break;
				}
				default:
					textColor = parameters.TextColor;
					break;
			}
			// With HiddenAlpha at 0.6, the alpha is (int)(255 * 0.6f) = 153. An unreachable node
			// first drops its selection or category color for the base text color, then gets the
			// same alpha as a hidden one.
			if (isHidden || isUnreachableFromActiveBrick)
			{
					// color for unreachable node is controlled by backcolor of node
					// hidden node color is controlled by alpha of node color
				textColor = (isUnreachableFromActiveBrick) ?  parameters.TextColor : textColor;
				textColor = System.Drawing.Color.FromArgb((int)((float)255 * parameters.HiddenAlpha), textColor);
			}
			return textColor;
		}

		public override void Draw(Aga.Controls.Tree.TreeNodeAdv treeNode, Aga.Controls.Tree.DrawContext context)
		{
			SceneNode node = (SceneNode)treeNode.Tag;
			// Scope is split three ways: normal (contained in the active brick), super (reachable
			// but not contained) and unreachable (neither). Gray-scaling for unreachable takes
			// priority over alpha for hidden when choosing icon attributes.
			bool isFrozen = node.FrozenState || node.HasFrozenChildren;
			bool isHidden = node.EditorHidden;
			bool isNormalScope = node.IsContainedInActiveBrick;
			bool isSuperScope = node.IsReachableFromActiveBrick && !isNormalScope;
			bool isUnreachable = !isSuperScope && !isNormalScope;

			System.Drawing.Imaging.ImageAttributes alphaImageAttributes;
			if (isUnreachable)
			{
				alphaImageAttributes = parameters.GrayScaleImageAttributes;
			}
			else if (isHidden)
			{
				alphaImageAttributes = parameters.AlphaScaleImageAttributes;
			}
			else
			{
				alphaImageAttributes = parameters.DefaultImageAttributes;
			}

			bool fontCreated;
			System.Drawing.Font font = GetNodeCurrentFont(node, out fontCreated);
			IconInfo[] infos = GetIconInfos(node, context.Bounds.Location, parameters);
			// Each icon takes its bounds width plus a 1-pixel gap; the text starts at this offset.
			int offsetX = infos.Sum((i) => (i.Bounds.Width + 1));

			{
				// The right end of the text area is shortened by the width MeasureSize reserved
				// for the frozen and hidden icons, so the text does not run under them.
				System.Drawing.Rectangle textBounds = new System.Drawing.Rectangle(context.Bounds.Left + offsetX, context.Bounds.Top, context.Bounds.Width - offsetX, context.Bounds.Height);
				if (isFrozen)
				{
					textBounds.Width -= (1 + imageWidth + 1 + imageWidth + 1);
				}
				else if (isHidden)
				{
					textBounds.Width -= (1 + imageWidth + 1);
				}
				
				if (context.DrawSelection == DrawSelectionMode.Active || context.DrawSelection == DrawSelectionMode.Inactive)
				{
					// The selection highlight spans only the icons, the measured text and 8 extra
					// pixels, not the full row width.
					System.Drawing.Rectangle selectionBounds = new System.Drawing.Rectangle(context.Bounds.Left, context.Bounds.Top, offsetX + GetTextSize(context, node, font).Width + 8, context.Bounds.Height);
					System.Drawing.Brush selectionBrush = GetSelectedNodeBackgroundBrush(context, parameters);
					context.Graphics.FillRectangle(selectionBrush, selectionBounds);
					if (context.DrawFocus)
					{
						System.Drawing.Rectangle focusRect = selectionBounds;
						// The rectangle is shrunk by one pixel because DrawRectangle paints its
						// right and bottom edges one pixel outside the given size, which would
						// fall outside the filled selection.
						focusRect.Height = focusRect.Height - 1;
						focusRect.Width = focusRect.Width - 1;
						context.Graphics.DrawRectangle(parameters.FocusPen, focusRect);
					}
				}

				foreach (var info in infos)
				{
					// The source rectangle is always the top-left 16x16 pixels of each image,
					// whatever imageWidth is.
					context.Graphics.DrawImage(info.Image, info.Bounds, 0, 0, 16, 16, System.Drawing.GraphicsUnit.Pixel, alphaImageAttributes);
				}

				System.Drawing.Color textColor = GetTextColor(treeNode, context, parameters, isHidden, isUnreachable);
				using (var nodeBrush = new System.Drawing.SolidBrush(textColor))
				{
					context.Graphics.DrawString(node.Text, font, nodeBrush, textBounds, parameters.StringFormat);
				}
				// The font is disposed right after the text is drawn, because nothing below uses
				// it.
				if (fontCreated)
				{
					DisposeFont(font);
				}
				if (isFrozen)
				{

					System.Drawing.Imaging.ImageAttributes imageAttrForFrozenNode;
					// When node.IsFrozen is set, the frozen icon is opaque (gray only if
					// unreachable); otherwise it is drawn alpha-scaled, with gray added when
					// unreachable.
					if (node.IsFrozen)
					{
						imageAttrForFrozenNode = (isUnreachable) ? parameters.GrayScaleImageAttributes : parameters.DefaultImageAttributes;
					}
					else
					{
						imageAttrForFrozenNode = (isUnreachable) ? parameters.GrayAndAlphaScaleImageAttributes :  parameters.AlphaScaleImageAttributes;
					}
					// The frozen icon sits two image slots from the right edge, leaving the last
					// slot for the hidden icon.
					System.Drawing.Rectangle frozenIconBounds = new System.Drawing.Rectangle(context.Bounds.Right - imageWidth - 1 - imageWidth - 1, context.Bounds.Top, 16, 16);
					context.Graphics.DrawImage(parameters.GetImage(FROZEN_ICON_INDEX), frozenIconBounds, 0, 0, 16, 16, System.Drawing.GraphicsUnit.Pixel, imageAttrForFrozenNode);
				}
				if (isHidden)
				{
					System.Drawing.Imaging.ImageAttributes imageAttrForHiddenNode = (isUnreachable) ? parameters.GrayScaleImageAttributes :  parameters.DefaultImageAttributes;

					System.Drawing.Rectangle hiddenIconBounds = new System.Drawing.Rectangle(context.Bounds.Right - imageWidth - 1, context.Bounds.Top, 16, 16);
					context.Graphics.DrawImage(parameters.GetImage(HIDDEN_ICON_INDEX), hiddenIconBounds, 0, 0, 16, 16, System.Drawing.GraphicsUnit.Pixel, imageAttrForHiddenNode);
				}


			}
		}

		protected override System.Drawing.Size CalculateEditorSize(Aga.Controls.Tree.EditorContext context)
		{
			var size = base.CalculateEditorSize(context);
			
			// Keeps the rename box at least 100 pixels wide, even for short names.
			size.Width = Math.Max(size.Width, MIN_EDITOR_WIDTH);
			return size;
		}

		private const int MIN_EDITOR_WIDTH = 100;

		protected override System.Windows.Forms.Control CreateEditor(Aga.Controls.Tree.TreeNodeAdv node)
		{
			// The edited node is kept in a field because editor_TextChanged and DoApplyChanges
			// read it later.
			editedSceneNode = (SceneNode)node.Tag;

			var editor = (System.Windows.Forms.TextBox) base.CreateEditor(node);
			
			editor.Left -= 4;
			// On focus the box is refilled from the node's current Text and fully selected, so
			// typing replaces the whole name.
			editor.Enter += (sender, args) =>
			{
				editor.Text = editedSceneNode.Text;
				editor.SelectAll();
			};
			editor.TextChanged += editor_TextChanged;
			return editor;
		}

		protected override bool CanEdit(TreeNodeAdv node)
		{
			if (!base.CanEdit(node)) return false;
			var entityNode = (SceneNode)node.Tag;
			var entity = entityNode.Entity;
			// Renaming is allowed only if the entity passes the change constraint and the current
			// document can be made modifiable; the document check receives the constraint result
			// and returns the final verdict.
			ConstraintResult result = EntityConstraints.CheckChangeEntitiesConstraint(new[] {entity}, null);
			result = Workspace.Workspace.Instance.CurrentDocument.TryEnsureModifiable(result);
			return result.IsAllowed;
		}

		private void editor_TextChanged(object sender, EventArgs e)
		{
			var editor = ((System.Windows.Forms.TextBox)sender);
			SceneNode node = editedSceneNode;
			var entity = node.Entity;
			// The text turns red when the name fails EntityNaming.IsValidName or is already in use
			// under the entity's parent, as a warning before the rename is applied.
			if (!EntityNaming.IsValidName(editor.Text) || EntityNaming.IsNameInUse(entity, entity.Parent, editor.Text))
			{
				editor.ForeColor = System.Drawing.Color.Red;
			}
			else
			{
				editor.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}

		protected override void DoApplyChanges(Aga.Controls.Tree.TreeNodeAdv node, System.Windows.Forms.Control editor)
		{
			// The value is taken from CurrentEditor, not from the editor parameter.
			var newValue = CurrentEditor.Text;
			// A missing or deleted entity ends the edit silently; editedSceneNode is then left
			// set.
			if (editedSceneNode == null || editedSceneNode.Entity == null || editedSceneNode.Entity.IsDeleted) return;
			var entity = editedSceneNode.Entity;
			// The same checks as editor_TextChanged are repeated, because a red name can still be
			// submitted; an invalid name throws ArgumentException instead of renaming.
			if (!EntityNaming.IsValidName(newValue) || EntityNaming.IsNameInUse(entity, entity.Parent, newValue))
			{
				throw new ArgumentException("Invalid name specified to the entity");
			}
			CoreEntityCommands.RenameEntity(entity, newValue);
			// Cleared only after a successful rename.
			editedSceneNode = null;
		}

		/// <summary>
		/// Indexed by (int)node.GetNodeType(), so node types must map to 0, 1 or 2; any other value
		/// throws IndexOutOfRangeException.
		/// </summary>
		private static readonly int[] MAP_NODETYPE_TO_IMAGE_INDEX = new[]{4, 2, 3};
		private struct IconInfo
		{
			public System.Drawing.Rectangle Bounds;
			public System.Drawing.Image Image;
		}

		/// <summary>
		/// Indices into the image list copied in SceneNodeControlParameters; they depend on the
		/// order of the images in the ImageList.
		/// </summary>
		private const int INCLUDE_ROOT_INDEX = 0;
		private const int STICKY_INCLUDE_ROOT_INDEX = 6;
		private const int TRANSIENT_STICKY_INCLUDE_ROOT_INDEX = 7;
		private const int READONLY_INDEX = 1;
		private const int SHOW_IN_GRAPH_INDEX = 5;
		private const int FROZEN_ICON_INDEX = 8;
		private const int HIDDEN_ICON_INDEX = 9;
		private const int ISOVERRIDEDELETED_ICON_INDEX = 10;
		private const int ISOVERRIDEDELETEDDIRECTLY_ICON_INDEX = 11;
		/// <summary>
		/// Builds the left-side icons in a fixed order: show-in-graph marker, include root,
		/// override-deleted, read-only, node type (always present) and category icon. Each bound is
		/// 16x16 (8x16 for the marker), but the position advances by imageWidth + 1, by 8 for the
		/// marker, and by the icon's own width + 1 for the category.
		/// </summary>
		private IconInfo[] GetIconInfos(SceneNode node, System.Drawing.Point startPoint, SceneNodeControlParameters parameters)
		{
			var result = new List<IconInfo>();
			System.Drawing.Point point = startPoint;

			if (node.MustShowInGraph)
			{
				result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 8, 16), Image = parameters.GetImage(SHOW_IN_GRAPH_INDEX) } );
				point.Offset(8, 0);
			}

			if (node.IsIncludeRoot)
			{
				// A sticky include root gets its own image; otherwise the plain include-root image
				// is used.
				var imageId = node.IsStickyIncludeRoot ? STICKY_INCLUDE_ROOT_INDEX : INCLUDE_ROOT_INDEX;
				result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 16, 16), Image = parameters.GetImage(imageId) });

				point.Offset(imageWidth + 1, 0);
			}

			if (node.IsOverrideDeleted)
			{
				// Directly override-deleted nodes get a different image from nodes marked as
				// override-deleted otherwise.
				result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 16, 16), Image = parameters.GetImage(node.IsOverrideDeletedDirectly ? ISOVERRIDEDELETEDDIRECTLY_ICON_INDEX : ISOVERRIDEDELETED_ICON_INDEX) });

				point.Offset(imageWidth + 1, 0);
			}
			if (node.IsReadOnly)
			{
				result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 16, 16), Image = parameters.GetImage(READONLY_INDEX) });
				point.Offset(imageWidth + 1, 0);
			}

			result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 16, 16), Image = parameters.GetImage(MAP_NODETYPE_TO_IMAGE_INDEX[(int)(node.GetNodeType())]) });
			point.Offset(imageWidth + 1, 0);

			EntityCategory cat = node.EntityCategory;
			if (cat != null && cat.Icon != null)
			{
				result.Add(new IconInfo { Bounds = new System.Drawing.Rectangle(point.X, point.Y, 16, 16), Image = cat.Icon });
				point.Offset(cat.Icon.Width + 1, 0);
			}

			return result.ToArray();
		}

		private static System.Drawing.Size GetTextSize(Aga.Controls.Tree.DrawContext context, SceneNode node, System.Drawing.Font font)
		{
			float countSizeX = context.Graphics.MeasureString(node.Text, font).Width;
			
			// Both dimensions are rounded up to whole pixels so the measured text is not clipped.
			var textSize = new System.Drawing.Size((int)(Math.Ceiling(countSizeX)), (int)(Math.Ceiling(context.Graphics.MeasureString(node.Text, font).Height)));
			return textSize;
		}

		private System.Drawing.Font GetNodeCurrentFont(SceneNode node, out bool fontCreated)
		{
			fontCreated = false;

			// The context entity gets its own font; a category with a FontStyle then derives a new
			// font from that base, and the caller must dispose it when fontCreated is true.
			var font = node.IsContextEntity ? parameters.ContextEntityFont : parameters.Font;
			{
				EntityCategory cat = node.EntityCategory;
				if (cat != null)
				{
					if (cat.FontStyle != null)
					{
						font = new System.Drawing.Font(font, cat.FontStyle.Value);
						fontCreated = true;
					}
				}
			}
			return font;
		}

		private void DisposeFont(System.Drawing.Font font)
		{
			// Never disposes the two shared fonts, even if called with one of them.
			if (font != parameters.Font && font != parameters.ContextEntityFont)
				font.Dispose();
		}

	}
	


	/// <summary>
	/// Holds the drawing resources that every node control shares and owns them: Dispose also
	/// disposes the fonts passed to the constructor, so callers must not dispose those fonts
	/// themselves.
	/// </summary>
	public class SceneNodeControlParameters : RENNOTIX.Tools.G2Utility.DisposableUtil.StrictDisposable
	{
		// stuff to make drawing faster
		private float hiddenAlpha;
		private System.Windows.Forms.TextFormatFlags textFormat;
		private System.Drawing.Font font;
		private System.Drawing.Font contextEntityFont;
		private System.Windows.Forms.ImageList images;
		private List<System.Drawing.Image> imageList;
		private System.Drawing.Color textColor;
		private System.Drawing.Pen focusPen;
		private System.Drawing.Brush activeBrickBackgroundBrush;
		private System.Drawing.Brush reachableBrickBackgroundBrush;
		private System.Drawing.Brush unreachableBrickBackgroundBrush;
		private System.Drawing.Brush selectionBackgroundBrush;
		private System.Drawing.Brush inactiveSelectionBackgroundBrush;
		private System.Drawing.Imaging.ImageAttributes defaultImageAttributes;
		private System.Drawing.Imaging.ImageAttributes grayScaleImageAttributes;
		private System.Drawing.Imaging.ImageAttributes alphaScaleImageAttributes;
		private System.Drawing.Imaging.ImageAttributes grayAndAlphaScaleImageAttributes;
		private System.Drawing.StringFormat stringFormat;

		public SceneNodeControlParameters(System.Drawing.Font font, System.Drawing.Font contextEntityFont, System.Drawing.Color textColor, System.Windows.Forms.ImageList images)
		{
			if (font == null)
				throw new ArgumentNullException("font");

			if (contextEntityFont == null)
				throw new ArgumentNullException("contextEntityFont");

			if (images == null)
				throw new ArgumentNullException("images");
			// The ImageList images are copied once into a list, and GetImage indexes that list.
			imageList = new List<System.Drawing.Image>();
			for (int i = 0; i < images.Images.Count; i++)
			{
				imageList.Add(images.Images[i]);
			}
			this.font = font;
			this.contextEntityFont = contextEntityFont;
			this.images = images;

			this.textColor = textColor;

			focusPen = new System.Drawing.Pen(System.Drawing.Color.Black);
			focusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.textFormat = System.Windows.Forms.TextFormatFlags.PreserveGraphicsClipping | System.Windows.Forms.TextFormatFlags.PreserveGraphicsTranslateTransform;
			// The same 0.6 factor drives both the text alpha in GetTextColor and the alpha-scaled
			// image attributes built below.
			this.hiddenAlpha = 0.6f;
			reachableBrickBackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(230, 230, 230));
			unreachableBrickBackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(205, 205, 205));

			defaultImageAttributes = new System.Drawing.Imaging.ImageAttributes();
			grayScaleImageAttributes = RENNOTIX.Tools.G2Utility.ImageUtil.CreateGrayScaleImageAttributes();
			alphaScaleImageAttributes = RENNOTIX.Tools.G2Utility.ImageUtil.CreateAlphaScaleImageAttributes(hiddenAlpha);
			grayAndAlphaScaleImageAttributes = RENNOTIX.Tools.G2Utility.ImageUtil.CreateGrayAndAlphaScaleImageAttributes(hiddenAlpha);
			selectionBackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0, 122, 204));
			inactiveSelectionBackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(178, 178, 178));

			this.stringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
			// NoWrap keeps each name on one line within the text bounds.
			this.stringFormat.FormatFlags = this.stringFormat.FormatFlags | System.Drawing.StringFormatFlags.NoWrap;
		}

		public System.Drawing.Font Font
		{
			get
			{
				return this.font;
			}
			set
			{
				this.font = value;
			}
		}

		public System.Drawing.Font ContextEntityFont
		{
			get
			{
				return this.contextEntityFont;
			}
			set
			{
				this.contextEntityFont = value;
			}
		}

		public System.Drawing.Pen FocusPen
		{
			get
			{
				return this.focusPen;
			}
		}

		public System.Drawing.Color TextColor
		{
			get
			{
				return this.textColor;
			}
			set
			{
				this.textColor = value;
			}
		}

		public System.Windows.Forms.TextFormatFlags TextFormat
		{
			get
			{
				return this.textFormat;
			}
			set
			{
				this.textFormat = value;
			}
		}

		/// <summary>
		/// Read from the ImageList each time, so it follows any change to its ImageSize.
		/// </summary>
		public int ImageWidth
		{
			get
			{
				return images.ImageSize.Width;
			}
		}

		public System.Drawing.Image GetImage(int index)
		{
			// An index outside the copied list throws ArgumentOutOfRangeException.
			return imageList[index];
		}


		public System.Drawing.Brush SelectionBackgroundBrush
		{
			get
			{
				return selectionBackgroundBrush;
			}
		}

		public System.Drawing.Brush InactiveSelectionBackgroundBrush
		{
			get
			{
				return inactiveSelectionBackgroundBrush;
			}
		}

		public System.Drawing.Brush ActiveBrickBackgroundBrush
		{
			get
			{
				return this.activeBrickBackgroundBrush;
			}
		}

		public System.Drawing.Brush ReachableBrickBackgroundBrush
		{
			get
			{
				return this.reachableBrickBackgroundBrush;
			}
		}

		public System.Drawing.Brush UnreachableBrickBackgroundBrush
		{
			get
			{
				return this.unreachableBrickBackgroundBrush;
			}
		}

		public float HiddenAlpha
		{
			get
			{
				return hiddenAlpha;
			}
		}

		public System.Drawing.Imaging.ImageAttributes DefaultImageAttributes
		{
			get
			{
				return this.defaultImageAttributes;
			}
		}

		public System.Drawing.Imaging.ImageAttributes GrayScaleImageAttributes
		{
			get
			{
				return this.grayScaleImageAttributes;
			}
		}

		public System.Drawing.Imaging.ImageAttributes AlphaScaleImageAttributes
		{
			get
			{
				return this.alphaScaleImageAttributes;
			}
		}

		public System.Drawing.Imaging.ImageAttributes GrayAndAlphaScaleImageAttributes
		{
			get
			{
				return this.grayAndAlphaScaleImageAttributes;
			}
		}

		public System.Drawing.StringFormat StringFormat
		{
			get
			{
				return this.stringFormat;
			}
		}

		/// <summary>
		/// Each resource is disposed and its field set to null; the ImageList and the copied images
		/// are not disposed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.font);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.contextEntityFont);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.focusPen);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.activeBrickBackgroundBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.reachableBrickBackgroundBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.unreachableBrickBackgroundBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.selectionBackgroundBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.inactiveSelectionBackgroundBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.defaultImageAttributes);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.grayScaleImageAttributes);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.alphaScaleImageAttributes);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.grayAndAlphaScaleImageAttributes);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.stringFormat);
			}
		}
	}
}
