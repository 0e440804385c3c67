/*
 * Extension helpers that go past the WinForms wrappers to native window messages for list views,
 * headers, text boxes and window placement, plus plain helpers for drag key states, screen
 * clamping and tool strips. Mono is detected once in a static field, and under it SetWindowPos,
 * IsPointInHeader and GetHeaderRect fall back to managed properties or a computed header
 * rectangle. SetVirtualItemCount relies on a private ListView field found by reflection in the
 * static constructor. NoRedrawScope turns WM_SETREDRAW off and on around a block and counts
 * nesting per thread, so only the outermost scope toggles drawing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public static class ControlUtil
	{
		#region Fields

		/// <summary>
		/// Private ListView field that holds the virtual item count; SetVirtualItemCount writes it
		/// directly after changing the native count.
		/// </summary>
		private static readonly FieldInfo listViewVirtualListSizeField;

		// Mono's user32 SetWindowPos moves nothing, and its SendMessage finds no list-view header.
		private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

		#endregion

		#region Constructor

		static ControlUtil()
		{
			// Reads the list view's private field so the managed VirtualListSize can be kept in
			// step with a count sent straight to the native control; it is null if the framework
			// has no such field.
			// Mono's ListView names it virtual_list_size.
			listViewVirtualListSizeField = typeof(ListView).GetField("virtualListSize", BindingFlags.NonPublic | BindingFlags.Instance)
				?? typeof(ListView).GetField("virtual_list_size", BindingFlags.NonPublic | BindingFlags.Instance);
            G2Debug.Assert(listViewVirtualListSizeField != null, "System.Windows.Forms.ListView class no longer has a virtualListSize field.");
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Maps the drag KeyState bits onto Keys flags: 0x1 left button, 0x2 right, 0x4 Shift, 0x8
		/// Ctrl, 0x10 middle, 0x20 Alt. For example, KeyState 0x9 gives LButton | Control, and any
		/// other bits are dropped.
		/// </summary>
		public static Keys GetKeyStateAsKeys(this DragEventArgs args)
		{
			Keys keys = Keys.None;

			if ((args.KeyState & 0x1) != 0)
			{
				keys |= Keys.LButton;
			}

			if ((args.KeyState & 0x2) != 0)
			{
				keys |= Keys.RButton;
			}

			if ((args.KeyState & 0x4) != 0)
			{
				keys |= Keys.Shift;
			}

			if ((args.KeyState & 0x8) != 0)
			{
				keys |= Keys.Control;
			}

			if ((args.KeyState & 0x10) != 0)
			{
				keys |= Keys.MButton;
			}

			if ((args.KeyState & 0x20) != 0)
			{
				keys |= Keys.Alt;
			}

			return keys;
		}

		/// <summary>
		/// Moves bounds without resizing them so they fit inside workingArea where possible. A
		/// rectangle above the top snaps to it; one past the bottom moves up by the overflow but
		/// never above the top. For example, with an area of 0..800, Y 700 and height 200, the
		/// bottom at 900 overflows by 100, so Y becomes 600. A rectangle taller or wider than the
		/// area ends up aligned to the top or left edge and still overflows the opposite side.
		/// </summary>
		public static Rectangle PushInsideWorkingArea(Rectangle bounds, Rectangle workingArea)
		{
			// Check top and bottom, and push window up or down.
			if (bounds.Top < workingArea.Top)
			{
				bounds.Y = workingArea.Top;
			}
			else if (bounds.Bottom > workingArea.Bottom)
			{
				bounds.Y = Math.Max(workingArea.Top, bounds.Y - (bounds.Bottom - workingArea.Bottom));
			}

			// Check right and left, and push window left or right.
			if (bounds.Right > workingArea.Right)
			{
				bounds.X = Math.Max(workingArea.Left, bounds.X - (bounds.Right - workingArea.Right));
			}
			else if (bounds.Left < workingArea.Left)
			{
				bounds.X = workingArea.Left;
			}

			return bounds;
		}

		/// <summary>
		/// Sets location, size or both in one native SetWindowPos call, without activating the
		/// control or changing its z-order. A null argument adds SWP_NOMOVE or SWP_NOSIZE, so the
		/// zero passed in its place is ignored, and redraw false adds SWP_NOREDRAW. Without a
		/// handle, or under Mono, it assigns Bounds, Location or Size instead and redraw has no
		/// effect.
		/// </summary>
		public static void SetWindowPos(this Control control, Point? location, Size? size, bool redraw = true)
		{
			// If we don't have a handle, we should be able to set the properties ourselves; under
			// Mono too.
			if (!control.IsHandleCreated || OnMono)
			{
				// Set directly, the properties take no redraw flag.
				if (location != null && size != null)
				{
					control.Bounds = new Rectangle(location.Value, size.Value);
				}
				else if (location != null)
				{
					control.Location = location.Value;
				}
				else if (size != null)
				{
					control.Size = size.Value;
				}

				return;
			}

			NativeMethods.SetWindowPosFlags flags = NativeMethods.SetWindowPosFlags.SWP_NOACTIVATE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER;

			if (location == null)
			{
				flags |= NativeMethods.SetWindowPosFlags.SWP_NOMOVE;
			}

			if (size == null)
			{
				flags |= NativeMethods.SetWindowPosFlags.SWP_NOSIZE;
			}

			if (!redraw)
			{
				flags |= NativeMethods.SetWindowPosFlags.SWP_NOREDRAW;
			}

			G2Debug.Assert(NativeMethods.SetWindowPos(control.Handle, IntPtr.Zero, location != null ? location.Value.X : 0, location != null ? location.Value.Y : 0,
				size != null ? size.Value.Width : 0, size != null ? size.Value.Height : 0, flags) != 0, "SetWindowPos call failed.");
		}

		/// <summary>
		/// Puts the given tool strips into the panel as one row, each placed at the previous
		/// strip's right edge starting from 0,0. Layout stays suspended throughout and is resumed
		/// in finally even if adding fails.
		/// </summary>
		public static void ArrangeToolStrips(this ToolStripPanel toolStripPanel, params ToolStrip[] toolStrips)
		{
			toolStripPanel.SuspendLayout();

			try
			{
				// Remove all toolstrips from the ToolStripPanel.
				ListUtil.RemoveRange(toolStripPanel.Controls, toolStrips);

				// Add the toolstrips in reverse order, because they are actually laid out from right to left, not left to right.
				Array.Reverse(toolStrips);
				// toolStrips was reversed in place just above, so an array the caller passed
				// directly comes back reversed.
				Point location = new Point(0, 0);
				foreach (ToolStrip toolStrip in toolStrips)
				{
					toolStripPanel.Controls.Add(toolStrip);
					toolStrip.Location = location;
					// Each strip starts where the previous one ends; for example, widths 100 and
					// 80 give X positions 0 and 100.
					location.X += toolStrip.Width;
				}
			}
			finally
			{
				toolStripPanel.ResumeLayout();
			}
		}

		/// <summary>
		/// Sets the prompt text through EM_SETCUEBANNER; reading Handle creates the native window
		/// if it does not exist yet.
		/// </summary>
		public static void SetCueBanner(this TextBox textBox, string bannerText)
		{
			NativeMethods.SendMessage(textBox.Handle, WindowsMessage.EM_SETCUEBANNER, IntPtr.Zero, bannerText);
		}

		/// <summary>
		/// Asks the native list view how many items fit in its visible area; before the handle
		/// exists it returns 0 instead of forcing the handle to be created.
		/// </summary>
		public static int GetItemCountPerPage(this ListView listView)
		{
			if (!listView.IsHandleCreated)
			{
				return 0;
			}

			IntPtr result = NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_GETCOUNTPERPAGE, 0, 0);
			return result.ToInt32();
		}

		/// <summary>
		/// Scrolls by x and y through LVM_SCROLL; the native call reports success with 1, which the
		/// assert checks.
		/// </summary>
		public static void Scroll(this ListView listView, int x, int y)
		{
			IntPtr result = NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_SCROLL, x, y);
			G2Debug.Assert(result.ToInt32() == 1, "G2Debug.Assert(result.ToInt32() == 1);");
		}

		/// <summary>
		/// Index -1 in LVM_SETITEMSTATE applies the state to every item, so one message selects
		/// them all, and stateMask limits the change to the selected bit.
		/// </summary>
		public static void SelectAll(this ListView listView)
		{
			NativeMethods.LV_ITEM item = new NativeMethods.LV_ITEM();
			item.stateMask = NativeMethods.ListItemStateFlags.LVIS_SELECTED;
			item.state = NativeMethods.ListItemStateFlags.LVIS_SELECTED;
			NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_SETITEMSTATE, -1, ref item);
		}

		/// <summary>
		/// Before the handle exists, setting VirtualListSize is enough. After that, the count goes
		/// straight to the native control with flags that skip the full repaint and keep the scroll
		/// position. The private field found by reflection is then written so that VirtualListSize
		/// reads back count.
		/// </summary>
		public static void SetVirtualItemCount(this ListView listView, int count)
		{
			if (!listView.IsHandleCreated)
			{
				listView.VirtualListSize = count;
				return;
			}

			NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_SETITEMCOUNT, count,
				NativeMethods.ListViewSetItemCountFlags.LVSICF_NOINVALIDATEALL | NativeMethods.ListViewSetItemCountFlags.LVSICF_NOSCROLL);
			listViewVirtualListSizeField.SetValue(listView, count);
		}

		/// <summary>
		/// Hit-tests the point against the header through HDM_HITTEST. The point counts as inside
		/// when it lies on a column, on a divider or in empty header space (HHT_NOWHERE). Under
		/// Mono the test uses the rectangle from GetHeaderRect instead.
		/// </summary>
		public static bool IsPointInHeader(this ListView listView, Point point)
		{
			if (OnMono)
			{
				return listView.GetHeaderRect(listView.ClientRectangle).Contains(point);
			}

			IntPtr header = NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_GETHEADER, 0, 0);
			G2Debug.Assert(header != IntPtr.Zero, "LVM_GETHEADER call failed.");

			NativeMethods.HD_HITTESTINFO hdHitTestInfo = new NativeMethods.HD_HITTESTINFO();
			hdHitTestInfo.pt = (NativeMethods.POINT)point;
			NativeMethods.SendMessage(header, WindowsMessage.HDM_HITTEST, IntPtr.Zero, ref hdHitTestInfo);

			return (hdHitTestInfo.flags & (NativeMethods.HeaderHitTestInfoFlags.HHT_NOWHERE | NativeMethods.HeaderHitTestInfoFlags.HHT_ONHEADER | NativeMethods.HeaderHitTestInfoFlags.HHT_ONDIVIDER)) != 0;
		}

		/// <summary>
		/// Asks the header control where it would place itself inside clientRect. HDM_LAYOUT reads
		/// a bounding RECT and writes a WINDOWPOS, both held in unmanaged memory, and that
		/// WINDOWPOS's x, y, cx and cy form the result. An empty rectangle is returned if either
		/// buffer pointer is zero, and the finally block frees whichever buffers were allocated.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Rectangle is not disposable.")]
		public static Rectangle GetHeaderRect(this ListView listView, Rectangle clientRect)
		{
			if (OnMono)
			{
				// Mono's header spans the client width, a line of the list's font (plus 5) high.
				return new Rectangle(clientRect.X, clientRect.Y, clientRect.Width, listView.HeaderStyle == ColumnHeaderStyle.None ? 0 : listView.Font.Height + 5);
			}

			IntPtr header = NativeMethods.SendMessage(listView.Handle, WindowsMessage.LVM_GETHEADER, 0, 0);
			G2Debug.Assert(header != IntPtr.Zero, "LVM_GETHEADER call failed.");

			NativeMethods.HD_LAYOUT hdLayout = new NativeMethods.HD_LAYOUT();

			try
			{
				hdLayout.prc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.RECT)));
				if (hdLayout.prc == IntPtr.Zero)
				{
					return default(Rectangle);
				}

				hdLayout.pwpos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.WINDOWPOS)));
				if (hdLayout.pwpos == IntPtr.Zero)
				{
					return default(Rectangle);
				}

				// The client rectangle is copied into the unmanaged buffer before the message,
				// because the header reads its bounds from there.
				Marshal.StructureToPtr((NativeMethods.RECT)clientRect, hdLayout.prc, false);
				IntPtr result = NativeMethods.SendMessage(header, WindowsMessage.HDM_LAYOUT, IntPtr.Zero, ref hdLayout);
				G2Debug.Assert(result != IntPtr.Zero, "G2Debug.Assert(result != 0);");

				NativeMethods.WINDOWPOS pos = (NativeMethods.WINDOWPOS)Marshal.PtrToStructure(hdLayout.pwpos, typeof(NativeMethods.WINDOWPOS));
				return new Rectangle(pos.x, pos.y, pos.cx, pos.cy);
			}
			finally
			{
				if (hdLayout.prc != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(hdLayout.prc);
				}

				if (hdLayout.pwpos != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(hdLayout.pwpos);
				}
			}
		}

		/// <summary>
		/// Looks the key up in the column's image list. A null key, a missing image list or an
		/// unknown key gives -1, which removes the icon.
		/// </summary>
		public static void SetIcon(this ColumnHeader columnHeader, string imageKey)
		{
			int imageIndex = (imageKey != null && columnHeader.ImageList != null) ? columnHeader.ImageList.Images.IndexOfKey(imageKey) : -1;
			SetIcon(columnHeader, imageIndex);
		}

		/// <summary>
		/// Rewrites the header item's format through HDM_SETITEMW: with an index the item shows
		/// both text and image, and with -1 it is reset to text only. HDI_FORMAT is always in the
		/// mask, so the format is replaced in both cases.
		/// </summary>
		public static void SetIcon(this ColumnHeader columnHeader, int imageIndex)
		{
			IntPtr header = NativeMethods.SendMessage(columnHeader.ListView.Handle, WindowsMessage.LVM_GETHEADER, 0, 0);
			G2Debug.Assert(header != IntPtr.Zero, "LVM_GETHEADER call failed.");

			NativeMethods.HD_ITEM hdItem = new NativeMethods.HD_ITEM();
			hdItem.mask = NativeMethods.HeaderItemFlags.HDI_FORMAT;
			if (imageIndex != -1)
			{
				hdItem.mask |= NativeMethods.HeaderItemFlags.HDI_IMAGE;
				hdItem.iImage = imageIndex;
				hdItem.fmt = NativeMethods.HeaderFormatFlags.HDF_STRING | NativeMethods.HeaderFormatFlags.HDF_IMAGE;
			}
			else
			{
				hdItem.fmt = NativeMethods.HeaderFormatFlags.HDF_STRING;
			}
			NativeMethods.SendMessage(header, WindowsMessage.HDM_SETITEMW, columnHeader.Index, ref hdItem);
		}

		/// <summary>
		/// Clamps the current size to MinimumSize and MaximumSize and assigns it back. An empty
		/// Size means no limit, and a zero maximum width or height leaves that side unlimited. For
		/// example, size 50x300 with minimum 100x0 and maximum 0x200 gives 100x200.
		/// </summary>
		public static void UpdateSizeToMinMax(this Control control)
		{
			Size size = control.Size;

			if (!control.MinimumSize.IsEmpty)
			{
				size.Width = Math.Max(size.Width, control.MinimumSize.Width);
				size.Height = Math.Max(size.Height, control.MinimumSize.Height);
			}

			if (!control.MaximumSize.IsEmpty)
			{
				size.Width = control.MaximumSize.Width > 0 ? Math.Min(size.Width, control.MaximumSize.Width) : size.Width;
				size.Height = control.MaximumSize.Height > 0 ? Math.Min(size.Height, control.MaximumSize.Height) : size.Height;
			}

			control.Size = size;
		}

		/// <summary>
		/// Scales each tab stop by 4/6 using integer division, so 30 becomes 20 and 10 becomes 6,
		/// working on a clone so the caller's array is unchanged. An empty array sends a zero
		/// count, which resets the control to its default stops.
		/// </summary>
		public static void SetTabStops(this TextBox textBox, int[] tabStops)
		{
			if (tabStops.Length > 0)
			{
				int[] normalizedTabStops = (int[])tabStops.Clone();
				for (int i = 0; i < normalizedTabStops.Length; ++i)
				{
					normalizedTabStops[i] = normalizedTabStops[i] * 4 / 6;
				}

				NativeMethods.SendMessage(textBox.Handle, WindowsMessage.EM_SETTABSTOPS, normalizedTabStops.Length, normalizedTabStops);
			}
			else
			{
				NativeMethods.SendMessage(textBox.Handle, WindowsMessage.EM_SETTABSTOPS, 0, 0);
			}
		}

		#endregion

		#region Public Methods: No Redraw Scope

        /// <summary>
        /// Only the outermost scope on a thread actually stops drawing, and drawing stays off until
        /// that scope is disposed, so wrap the call in a using block.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The caller is responsible for disposing the scope.")]
		public static NoRedrawScope CreateNoRedrawScope(this Control control, bool requestRefresh)
		{
			return new NoRedrawScope(control, requestRefresh);
		}

		#endregion

		#region Public Methods: Child Window From Point

		/// <summary>
		/// Returns the visible child window under a point and skips hidden children; the overloads
		/// without a parent pass a zero parent handle.
		/// </summary>
		public static IntPtr ChildWindowFromPoint(int x, int y)
		{
			return NativeMethods.ChildWindowFromPointEx(IntPtr.Zero, (NativeMethods.POINT)new Point(x, y), NativeMethods.ChildWindowFromPointExFlags.CWP_SKIPINVISIBLE);
		}

		public static IntPtr ChildWindowFromPoint(Point point)
		{
			return NativeMethods.ChildWindowFromPointEx(IntPtr.Zero, (NativeMethods.POINT)point, NativeMethods.ChildWindowFromPointExFlags.CWP_SKIPINVISIBLE);
		}

		/// <summary>
		/// The point is read relative to parent's client area, and reading parent.Handle creates
		/// the handle if needed.
		/// </summary>
		public static IntPtr ChildWindowFromPoint(Control parent, int x, int y)
		{
			return NativeMethods.ChildWindowFromPointEx(parent.Handle, (NativeMethods.POINT)new Point(x, y), NativeMethods.ChildWindowFromPointExFlags.CWP_SKIPINVISIBLE);
		}

		public static IntPtr ChildWindowFromPoint(Control parent, Point point)
		{
			return NativeMethods.ChildWindowFromPointEx(parent.Handle, (NativeMethods.POINT)point, NativeMethods.ChildWindowFromPointExFlags.CWP_SKIPINVISIBLE);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// WM_SETREDRAW with 0 stops the control from repainting and with 1 allows it again.
		/// Re-enabling does not repaint by itself, which is why NoRedrawScope can follow it with
		/// Refresh.
		/// </summary>
		public static void SetRedraw(Control control, bool redraw)
		{
			NativeMethods.SendMessage(control.Handle, WindowsMessage.WM_SETREDRAW, (redraw) ? new IntPtr(1) : IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// Adds a separator only when the collection has items and the last one is not already a
		/// separator, so this call never adds a leading or doubled separator. A supplied separator
		/// is left unused when nothing is added.
		/// </summary>
		public static void AppendSeparator(this ToolStripItemCollection toolStripItems, ToolStripSeparator separator = null)
		{
			if (toolStripItems.Count > 0 && !(toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator))
			{
				if (separator == null)
				{
					separator = new ToolStripSeparator();
				}

				toolStripItems.Add(separator);
			}
		}

		#endregion

		#region Sub-types

		/// <summary>
		/// Disables drawing for nested regions on one thread. The [ThreadStatic] depth counts open
		/// scopes, and only the first one sends WM_SETREDRAW off, to its own control. Whichever
		/// scope brings the depth back to zero turns drawing on for its control and refreshes it if
		/// it asked to. When scopes nest properly that is the outermost one, so the refresh flags
		/// of inner scopes are ignored.
		/// </summary>
		public class NoRedrawScope : IDisposable
		{
			#region Fields

            [ThreadStatic]
			private static int scopeDepth;

			private readonly Control control;
			private readonly bool requiresRefresh;
			/// <summary>
			/// Turns a second Dispose into a no-op so the shared depth drops once per scope.
			/// </summary>
			private bool isDisposed;

			#endregion

			#region Constructor

			public NoRedrawScope(Control control, bool requiresRefresh)
			{
				this.control = control;
				this.requiresRefresh = requiresRefresh;

				if ((scopeDepth == 0))
				{
					SetRedraw(control, false);
				}
				++scopeDepth;
			}

			#endregion

			#region Public Methods

			public void Dispose()
			{
				if (isDisposed)
				{
					return;
				}

				isDisposed = true;

                G2Debug.Assert(scopeDepth > 0, "Scope depth cannot be 0 or less. This can only happen if a scope was disposed multiple times.");
				--scopeDepth;
				if ((scopeDepth == 0))
				{
					SetRedraw(control, true);
					if (requiresRefresh)
					{
						control.Refresh();
					}
				}
			}

			#endregion
		}

		#endregion
	}
}
