/*
 * Lays out one engine-connection list row and either paints it or only measures it, using a single
 * code path for both. DrawItem and MeasureItem each build a short-lived DrawState over the entry,
 * bounds and mouse position, then call Run. Run walks the row top to bottom: first a header with
 * the target icon, the expand and status indicators, the heartbeat and the description, then
 * optional auto-connect, progress and per-error rows. Every step advances one y cursor, so the
 * measured height equals the height that drawing covers. During layout the state records which
 * clickable element lies under the mouse and whether any text was cut short, and MeasureItem hands
 * these back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Properties;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.Tools.Editor.Views;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
	internal sealed class EngineConnectionPainter : DisposableUtil.ManagedStrictDisposable, IListItemPainter<EngineConnectionsEntry>
	{
		#region fields

		/// <summary>
		/// Marker object set as hovered data when the mouse is over the expand/collapse and error
		/// indicator at the right of the header.
		/// </summary>
		public static readonly object indicatorIconTag = new object();

		/// <summary>
		/// Marker object set as hovered data when the mouse is over the heartbeat icon, which is
		/// only laid out for connected entries.
		/// </summary>
		public static readonly object heartbeatIconTag = new object();

		/// <summary>
		/// Icon per console target type. A targetType value missing from this table makes
		/// DrawAndMeasureLabel throw KeyNotFoundException while drawing. Entries with no targetType
		/// use the manual-connection icon instead.
		/// </summary>
		static readonly Dictionary<TargetType, Image> targetTypeIcons =
			new Dictionary<TargetType, Image>() {
			{ TargetType.Xbox360, Properties.Resources.EngineConnectionsView_Xbox360 },
			{ TargetType.PS3, Properties.Resources.EngineConnectionsView_PS3 },
			{ TargetType.XboxOne, Properties.Resources.EngineConnectionsView_XboxOne },
			{ TargetType.PS4, Properties.Resources.EngineConnectionsView_PS4 }
			};

		#endregion.

		#region fields

		const int MAX_ERRORMESSAGE_LINES = 5;
		const int MAX_TEXT_HEIGHT = 256;
		const int LINE_MARGIN = 4;
		const int ICON_MARGIN = 2;
		const int TARGET_ICON_SIZE = 24;
		const int SMALL_ICON_SIZE = 16;
		/// <summary>
		/// Alpha out of 255 used for the text of entries that are not connectable, giving roughly
		/// half opacity.
		/// </summary>
		const int DIMMED_ALPHA = 128;

		/// <summary>
		/// Passed to DrawState to choose painting; MEASURING_ONLY runs the same layout without
		/// drawing anything.
		/// </summary>
		const bool DRAWING = true;
		const bool MEASURING_ONLY = !DRAWING;

		StringFormat stringFormat;
		ImageAttributes hoveredImageAttributes;

		Brush textBrush;
		Brush dimmedTextBrush;
		Brush highlightTextBrush;
		Brush dimmedHighlightTextBrush;

		Font highlightFont;

		EngineConnectionsDiagnostics diagnostics;

		Font font;
		#endregion

		/// <summary>
		/// Every brush, font, format and attribute object created here belongs to this painter and
		/// is disposed in DisposeManagedResources.
		/// </summary>
		public EngineConnectionPainter(EngineConnectionsDiagnostics diagnostics, Color foreColor, Font font)
		{
			this.diagnostics = diagnostics;
			this.font = font;

			textBrush = new SolidBrush(foreColor);
			dimmedTextBrush = new SolidBrush(Color.FromArgb(DIMMED_ALPHA, foreColor));
			highlightTextBrush = new SolidBrush(SystemColors.HotTrack);
			dimmedHighlightTextBrush = new SolidBrush(Color.FromArgb(DIMMED_ALPHA, SystemColors.HotTrack));

			highlightFont = new Font(font, FontStyle.Underline);

			// Cloned so that changing trimming and wrapping leaves the shared GenericDefault
			// untouched. Single-line text with an ellipsis is what lets DrawAndMeasureText detect
			// width overflow.
			stringFormat = (StringFormat)StringFormat.GenericDefault.Clone();
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap;

			hoveredImageAttributes = new ImageAttributes();
			// DrawClickableImage uses these attributes to render a hovered icon with gamma 2.0, so
			// it looks different from an unhovered one.
			hoveredImageAttributes.SetGamma(2.0f);
		}

		/// <summary>
		/// Any status other than connectedState, in-progress ones included, reads as "not
		/// connected"; e.g. label "Kit A" while connecting gives "Kit A (not connected)".
		/// </summary>
		public static string GetDescriptionLine(EngineConnectionsEntry entry)
		{
			var descriptionLine = entry.Info.Label;
			descriptionLine += string.Format(" ({0})",
				entry.ConnectionStatus == DetailedConnectionStatus.connectedState ? "connected" : "not connected");

			return descriptionLine;
		}

		static string GetAddressDescription(string address)
		{
			return string.IsNullOrEmpty(address) ? "Unknown" : address;
		}

		/// <summary>
		/// An empty or null game address shows as "Unknown"; e.g. an empty addr with port 4600
		/// gives "Game IP: Unknown:4600". The dev address segment is only appended when devAddr is
		/// non-empty.
		/// </summary>
		public static string GetAddressLine(EngineConnectionsEntry entry)
		{
			var addressLine =
				 string.Format("Game IP: {0}:{1}", GetAddressDescription(entry.Info.addr), entry.Info.port);

			if (!string.IsNullOrEmpty(entry.Info.devAddr))
			{
				addressLine += string.Format(" Dev. IP: {0}", GetAddressDescription(entry.Info.devAddr));
			}

			return addressLine;
		}

		/// <summary>
		/// Background and focus rectangle are painted before the null check, so a slot with no
		/// entry is still cleared. The hover and overflow results of the drawing pass are not used
		/// here.
		/// </summary>
		public void DrawItem(DrawItemEventArgs drawItemEventArgs, Point mousePosition, EngineConnectionsEntry entry)
		{
			if (drawItemEventArgs != null)
			{
				drawItemEventArgs.DrawBackground();
				drawItemEventArgs.DrawFocusRectangle();
			}

			if (entry == null)
				return;

			var drawState = new DrawState(
					owner: this,
					location: drawItemEventArgs.Bounds.Location,
					width: drawItemEventArgs.Bounds.Width,
					mousePosition: mousePosition,
					graphics: drawItemEventArgs.Graphics,
					drawing: DRAWING,
					entry: entry);

			drawState.Run();
		}

		/// <summary>
		/// Runs the same layout as DrawItem without painting. It returns the row height, whether
		/// any text needed more than its width, and the data of the clickable element under
		/// mousePosition. A null entry measures as zero height.
		/// </summary>
		public void MeasureItem(Graphics graphics, Rectangle bounds, Point mousePosition, EngineConnectionsEntry entry, out int measuredHeight, out bool widthOverflow, out object hoveredData)
		{
			if (entry == null)
			{
				measuredHeight = 0;
				hoveredData = null;
				widthOverflow = false;
				return;
			}

			var drawState = new DrawState(
					owner: this,
					location: bounds.Location,
					width: bounds.Width,
					mousePosition: mousePosition,
					graphics: graphics,
					drawing: MEASURING_ONLY,
					entry: entry);

			drawState.Run();

			measuredHeight = drawState.MeasuredHeight;
			hoveredData = drawState.HoveredData;
			widthOverflow = drawState.WidthOverflow;
		}

		/// <summary>
		/// font and diagnostics came from the constructor's caller, so they are only dropped, not
		/// disposed.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			DisposableUtil.DisposeAndNull(ref this.textBrush);
			DisposableUtil.DisposeAndNull(ref this.highlightTextBrush);
			DisposableUtil.DisposeAndNull(ref this.dimmedTextBrush);
			DisposableUtil.DisposeAndNull(ref this.dimmedHighlightTextBrush);

			DisposableUtil.DisposeAndNull(ref this.highlightFont);

			DisposableUtil.DisposeAndNull(ref this.stringFormat);
			DisposableUtil.DisposeAndNull(ref this.hoveredImageAttributes);

			font = null;
			diagnostics = null;
		}

		/// <summary>
		/// Flattens help topics depth-first: each message's own topics come before those of its
		/// InnerMessages, at any nesting depth.
		/// </summary>
		static IEnumerable<HelpTopic> GetHelpTopicsRecursive(IEnumerable<ErrorMessage> errorMessages)
		{
			return errorMessages.SelectMany(errorMessage => errorMessage.HelpTopics.Concat(GetHelpTopicsRecursive(errorMessage.InnerMessages)));
		}

		/// <summary>
		/// Splits on newline characters, then rejoins whatever TakeWithEllipsis yields for maxLines
		/// with "..." as the marker. Run uses it to cap error descriptions at
		/// MAX_ERRORMESSAGE_LINES.
		/// </summary>
		static string GetLineEllipsedText(string text, int maxLines)
		{
			return StringUtil.Join("\n", text.Split('\n').TakeWithEllipsis(maxLines, "..."));
		}

		#region Nested Type: DrawState

		/// <summary>
		/// Holds the layout cursor and results for a single measure or draw pass. A new instance is
		/// made for each call, so no state carries over between rows.
		/// </summary>
		private sealed class DrawState
		{
			/// <summary>
			/// Extra width passed to MeasureString so that text longer than the available width
			/// measures wider than it; this is how overflow is detected.
			/// </summary>
			const int OVERFLOW_DETECTION_MARGIN = 64;

			readonly EngineConnectionPainter owner;
			readonly EngineConnectionsEntry entry;

			/// <summary>
			/// Last clickable element found under the mouse; later steps in Run overwrite earlier
			/// ones.
			/// </summary>
			object hoveredData;

			bool widthOverflow;
			int measuredBottom;

			readonly bool drawing;
			readonly Point location;
			readonly int width;
			readonly Point mousePosition;
			readonly Graphics graphics;

			public DrawState(EngineConnectionPainter owner, Point location, int width, Point mousePosition, Graphics graphics, bool drawing, EngineConnectionsEntry entry)
			{
				this.owner = owner;
				this.location = location;
				this.entry = entry;

				this.drawing = drawing;
				this.width = width;
				this.mousePosition = mousePosition;
				this.graphics = graphics;
			}

			public object HoveredData { get { return hoveredData; } }
			/// <summary>
			/// Run stores the final cursor in measuredBottom, so the height includes the top
			/// LINE_MARGIN and every row's trailing margin.
			/// </summary>
			public int MeasuredHeight { get { return measuredBottom - location.Y; } }
			public bool WidthOverflow { get { return widthOverflow; } }

			public void Run()
			{
				var y = location.Y + LINE_MARGIN;

				var errorMessages =
					owner.diagnostics.GetErrorMessages(entry)
					.ToList();

				// The collapsed header shows one icon, the one for the smallest Severity value
				// among the errors. Once the entry is expanded the errors get their own rows, so
				// no summary icon is shown.
				var indicatorIcon =
					errorMessages.IsNullOrEmpty() || entry.Expanded ?
					null :
					Singleton<ErrorMessageIconMap>.Instance[errorMessages.Min(error => error.Severity)];

				DrawAndMeasureLabel(indicatorIcon, ref y);

				if (entry.Info.autoConnect)
				{
					DrawAndMeasureSmallIcon(
					icon: Properties.Resources.EngineConnectionsView_AutoConnect,
					text: "Connects on editor start-up.",
					y: ref y,
					data: null,
					helpData: null
					);
				}

				if (entry.ConnectionStatus != DetailedConnectionStatus.connectedState &&
					 entry.ConnectionStatus != DetailedConnectionStatus.disconnectedState)
				{
					// fillAmount follows a triangle wave over 12 ticks: ticks 0..11 give
					// 6,5,4,3,2,1,0,1,2,3,4,5.
					var fillAmount = Math.Abs(6 - entry.ProgressTickCount % 12);
					DrawAndMeasureSmallHourGlass(fillAmount, entry.ConnectionStatus.ToString(), ref y);
				}

				if (entry.Expanded)
				{
					foreach (var error in errorMessages)
					{
						// Topics are gathered per error, inner messages included, so each row's
						// help data holds only that error's topics. Rows without topics get no
						// help icon.
						var localErrorTopics = new ByValueList<HelpTopic>(GetHelpTopicsRecursive(new[] { error }));
						// The wrapper becomes hovered data when the mouse is over this error's
						// text.
						DrawAndMeasureSmallIcon(
							icon: Singleton<ErrorMessageIconMap>.Instance[error.Severity],
							text: GetLineEllipsedText(error.Description, MAX_ERRORMESSAGE_LINES),
							y: ref y,
							data: new ErrorMessageIgnoreTimeWrapper(error),
							helpData: (localErrorTopics.Count > 0) ? localErrorTopics : null
							);
					}
				}

				measuredBottom = y;
			}

			void DrawAndMeasureLabel(Image indicatorIcon, ref int y)
			{
				// Expanded rows use the 24-pixel target icon and collapsed rows the 16-pixel one.
				// The header is always at least this tall.
				var iconSize = this.entry.Expanded ? TARGET_ICON_SIZE : SMALL_ICON_SIZE;

				if (drawing)
				{
					Image icon = Properties.Resources.EngineConnectionsView_Manual;
					if (entry.Info.targetType.HasValue)
					{
						icon = targetTypeIcons[entry.Info.targetType.Value];
					}
					graphics.DrawImage(icon, x: location.X, y: y, width: iconSize, height: iconSize);
				}

				var bottom = y + iconSize;

				var x = location.X + iconSize + ICON_MARGIN;
				var maxWidth = width;
				
				// ===== Error/Warning =====
				var indicatorRect = new Rectangle(maxWidth - (SMALL_ICON_SIZE + ICON_MARGIN), y, SMALL_ICON_SIZE, SMALL_ICON_SIZE);
				// The indicator sits at x = width − 18, and the space left for text shrinks by 20.
				// E.g. width 300 puts it at 282 and leaves maxWidth 280; a connected entry's
				// heartbeat then takes 262..277, leaving 260.
				maxWidth -= indicatorRect.Width + LINE_MARGIN;

				if (drawing)
				{
					if (indicatorIcon != null)
						DrawClickableImage(indicatorIcon, indicatorRect);

					// The expand or collapse overlay is drawn on top of any severity icon in the
					// same rectangle.
					var expandIndicatorImage = this.entry.Expanded ? Properties.Resources.EngineConnectionsView_Collapse : Properties.Resources.EngineConnectionsView_ExpandOverlay;

					DrawClickableImage(expandIndicatorImage, indicatorRect);
				}

				// Hover is tested in both passes, so measuring also reports the indicator tag.
				if (indicatorRect.Contains(mousePosition))
					hoveredData = indicatorIconTag;

				// ===== Heartbeat =====
				if (entry.ConnectionStatus == DetailedConnectionStatus.connectedState)
				{
					var heartbeatIconRect = new Rectangle(maxWidth - (SMALL_ICON_SIZE + ICON_MARGIN), y, SMALL_ICON_SIZE, SMALL_ICON_SIZE);
					if (drawing)
					{
						var heartbeatIcon = entry.IsNotResponding ?
							Properties.Resources.EngineConnectionsView_EngineNotResponding : Properties.Resources.EngineConnectionsView_EngineResponding;

						graphics.DrawImage(heartbeatIcon, heartbeatIconRect);
					}

					if (heartbeatIconRect.Contains(mousePosition))
						hoveredData = heartbeatIconTag;

					maxWidth -= heartbeatIconRect.Width + LINE_MARGIN;
				}

				// ===== Description =====
				var descriptionLine = GetDescriptionLine(entry);
				// Text runs from x up to maxWidth, stopping before the icons reserved at the
				// right.
				y += DrawAndMeasureText(descriptionLine, x, y, maxWidth - x, null);

				// ===== Address =====
				if (entry.Expanded)
				{
					var addressLine = GetAddressLine(entry);
					y += DrawAndMeasureText(addressLine, x, y, maxWidth - x, null);
				}

				// The header ends below whichever is taller, the text lines or the target icon,
				// plus a margin.
				y = Math.Max(y, bottom) + LINE_MARGIN;
			}

			void DrawAndMeasureSmallIcon(Image icon, string text, ref int y, object data, object helpData)
			{
				// Detail rows are indented past the 24-pixel target-icon column, whatever size the
				// header icon has.
				var x = location.X + TARGET_ICON_SIZE + ICON_MARGIN;
				var maxWidth = width;

				// === Icon ===
				if (drawing)
					graphics.DrawImage(icon, x: x, y: y, width: SMALL_ICON_SIZE, height: SMALL_ICON_SIZE);

				x += SMALL_ICON_SIZE + 2;

				// === Help Icon ===
				if (helpData != null)
				{
					var helpIconRect = new Rectangle(maxWidth - (SMALL_ICON_SIZE + ICON_MARGIN), y, SMALL_ICON_SIZE, SMALL_ICON_SIZE);
					if (drawing)
						DrawClickableImage(Properties.Resources.EngineConnectionsView_Help, helpIconRect);

					if (helpIconRect.Contains(mousePosition))
						hoveredData = helpData;

					// Reserves the help icon's width plus a margin so the text stops before it.
					maxWidth -= SMALL_ICON_SIZE + LINE_MARGIN;
				}

				// === Text ===
				var textHeight = DrawAndMeasureText(text, x, y, maxWidth - x, data);
				// Each detail row is at least one small icon tall, plus LINE_MARGIN.
				y += Math.Max(SMALL_ICON_SIZE, textHeight) + LINE_MARGIN;
			}

			void DrawAndMeasureSmallHourGlass(int fillAmount, string text, ref int y)
			{
				var x = location.X + TARGET_ICON_SIZE + ICON_MARGIN;
				if (drawing)
				{
					// The 16-pixel icon is assembled from two source images in two 8-pixel halves
					// (LINE_MARGIN * 2). In the top half, 2 + fillAmount rows come from the empty
					// image and the rest from the full one. The bottom half starts with 6 −
					// fillAmount empty rows. E.g. fillAmount 6 gives an empty top and a full
					// bottom; fillAmount 0 gives 6 full rows on top and 2 at the bottom.
					var topHeight = 2 + fillAmount;
					graphics.DrawImage(Properties.Resources.EngineConnectionsView_WorkingEmpty, x, y, new Rectangle(0, 0, SMALL_ICON_SIZE, topHeight), GraphicsUnit.Pixel);
					graphics.DrawImage(Properties.Resources.EngineConnectionsView_WorkingFull, x, y + topHeight, new Rectangle(0, topHeight, SMALL_ICON_SIZE, LINE_MARGIN * 2 - topHeight), GraphicsUnit.Pixel);

					var bottomHeight = 6 - fillAmount;
					graphics.DrawImage(Properties.Resources.EngineConnectionsView_WorkingEmpty, x, y + LINE_MARGIN * 2, new Rectangle(0, LINE_MARGIN * 2, SMALL_ICON_SIZE, bottomHeight), GraphicsUnit.Pixel);
					graphics.DrawImage(Properties.Resources.EngineConnectionsView_WorkingFull, x, y + LINE_MARGIN * 2 + bottomHeight, new Rectangle(0, LINE_MARGIN * 2 + bottomHeight, SMALL_ICON_SIZE, LINE_MARGIN * 2 - bottomHeight), GraphicsUnit.Pixel);
				}

				// Progress text carries no hover data and may use the full width up to the row's
				// right edge.
				var textHeight = DrawAndMeasureText(text, x + SMALL_ICON_SIZE + 2, y);
				y += Math.Max(SMALL_ICON_SIZE, textHeight) + LINE_MARGIN;
			}

			int DrawAndMeasureText(string text, int x, int y)
			{
				return DrawAndMeasureText(text, x, y, width - x, null);
			}

			int DrawAndMeasureText(string text, int x, int y, int maxWidth, object data)
			{
				// NoWrap plus the extra margin yields a single-line width that can exceed
				// maxWidth; any excess is clamped below and flagged as overflow.
				var sizeF = graphics.MeasureString(text, owner.font, maxWidth + OVERFLOW_DETECTION_MARGIN, owner.stringFormat);

				var rect = new Rectangle(x, y, (int)Math.Ceiling(sizeF.Width), (int)Math.Ceiling(sizeF.Height));
				if (rect.Width > maxWidth)
				{
					rect.Width = maxWidth;
					this.widthOverflow = true;
				}

				// Only text carrying data reacts to the mouse. This local flag shadows the field
				// and selects the underlined font and the HotTrack brush.
				var hovered = rect.Contains(mousePosition);
				var hoveredData = false;
				if (hovered && data != null)
				{
					hoveredData = true;
					this.hoveredData = data;
				}

				if (drawing)
				{
					var font = hoveredData ? owner.highlightFont : owner.font;
					// Entries that are not connectable are drawn with the half-transparent
					// brushes.
					var brush = entry.IsConnectable ?
						(hoveredData ? owner.highlightTextBrush : owner.textBrush) :
						(hoveredData ? owner.dimmedHighlightTextBrush : owner.dimmedTextBrush);

					// Drawn into a rectangle MAX_TEXT_HEIGHT tall, but the returned height is the
					// measured one.
					graphics.DrawString(text, font, brush, new RectangleF(x, y, maxWidth, MAX_TEXT_HEIGHT), owner.stringFormat);
				}

				return rect.Height;
			}

			void DrawClickableImage(Image image, Rectangle dstImageArea)
			{
				if (dstImageArea.Contains(mousePosition))
				{
					// When hovered, the top-left source region at the target's pixel size is
					// copied with the gamma attributes. When not hovered, the whole image is
					// scaled into the rectangle.
					graphics.DrawImage(image, dstImageArea, 0, 0, dstImageArea.Width, dstImageArea.Height, GraphicsUnit.Pixel, owner.hoveredImageAttributes);
				}
				else
				{
					graphics.DrawImage(image, dstImageArea);
				}
			}
		}

		#endregion
	}
}
