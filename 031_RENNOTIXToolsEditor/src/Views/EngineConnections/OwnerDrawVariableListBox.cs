/*
 * Shows a list of T items in a WinForms list box whose measuring and drawing are handed to an
 * IListItemPainter<T>, with OnPaint drawing every item itself. The selected item is cached in
 * selectedConnection, and changes are reported through SelectedConnectionChanging and
 * SelectedConnectionChanged. When a selection survives ReplaceItems or RefreshItems,
 * SelectedConnectionRefreshed is raised. On mouse movement the painter reports what lies under the
 * cursor, and that data, the item index and the subscribers' tooltip text form the hovered link
 * behind the tooltip and the LinkClicked and LinkDoubleClicked events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using System.Collections.Generic;



namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{

 internal class OwnerDrawVariableListBox<T> : RefreshableListBox, IKeyboardShortcutScope
		where T : class
	{
		/// <summary>
		/// Every event is kept in a private delegate field behind explicit add/remove accessors and
		/// raised through a null-checking helper, so raising with no subscribers does nothing.
		/// </summary>
		private event Action nSelectedConnectionRefreshed;
		private event Action nSelectedConnectionChanging;
		private event Action nSelectedConnectionChanged;
		private event Action nSelectedConnectionCopied;
		private event GetToolTipTextHandler nGetToolTipText;
		private event LinkClickedHandler nLinkClicked;
		private event LinkClickedHandler nLinkDoubleClicked;
		private ToolTip toolTip;
		private Link hoveredLink;
		/// <summary>
		/// Cached copy of SelectedItem, updated only in OnSelectedIndexChanged, where it is
		/// compared with SelectedItem to tell real selection changes from repeated notifications.
		/// </summary>
		private T selectedConnection;
		private IListItemPainter<T> painter;
		/// <summary>
		/// Set for the duration of RefreshItems so that OnSelectedIndexChanged ignores the
		/// selection churn while the base class rebuilds the items.
		/// </summary>
		private readonly ScopeFlag ignoreEnginesListBoxSelectionChanged =
			new ScopeFlag ();



		public OwnerDrawVariableListBox ()
		{
			// With UserPaint the control paints all items in OnPaint, and double buffering keeps
			// the repeated hover invalidations from flickering.
			SetStyle (ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
					  ControlStyles.OptimizedDoubleBuffer, true);
			toolTip = new ToolTip ();
			// OwnerDrawVariable makes the list box ask OnMeasureItem for each item's height, so
			// items can differ in size.
			DrawMode = DrawMode.OwnerDrawVariable;
		}



		public IListItemPainter<T> Painter {
			get {
				return painter;
			}
			set {
				painter = value;
			}
		}

		public override ContextMenuStrip ContextMenuStrip {
			get {
				return
					base.ContextMenuStrip;
			}
			// Moves the Opening handler from the old strip to the new one, so only the current
			// strip selects the item under the cursor.
			set {
				if (ContextMenuStrip != null) {
					ContextMenuStrip.Opening -= ContextMenuStrip_Opening;
				}

				base.ContextMenuStrip = value;

				if (ContextMenuStrip != null) {
					ContextMenuStrip.Opening += ContextMenuStrip_Opening;
				}
			}
		}


		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			// Only key-down is handled, as SupportedEvents states; HandleShortcutKey returns false
			// in every case, including after raising the copy event.
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		public bool HandleShortcutKey(Keys keys)
		{
			// Only raises SelectedConnectionCopied; the copying itself is left to subscribers.
			if (keys == (Keys.Control | Keys.C) && selectedConnection != null)
			{
				RaiseSelectedConnectionCopied();
			}
			return
				false;
		}

		public new T this [int index] {
			get {
				return (T) Items [index];
			}
		}

		public T SelectedConnection {
			get {
				return selectedConnection;
			}
			set {
				// Null clears the selection through index -1, which passes through
				// OnSelectedIndexChanged like any other change.
				if (value == null) {
					SelectedIndex =
						-1;
					return;
				}

				int index = Items.IndexOf (value);
				// Only asserts in debug builds; an item missing from the list gives index -1 and
				// so clears the selection.
				G2Debug.Assert (index != -1, "Item not in list.");
				SelectedIndex =
					index;
			}
		}

		public event Action SelectedConnectionRefreshed
		{
			add {
				nSelectedConnectionRefreshed =
					(Action) Delegate.Combine (nSelectedConnectionRefreshed, value);
			}
			remove {
				nSelectedConnectionRefreshed =
					(Action) Delegate.Remove (nSelectedConnectionRefreshed, value);
			}
		}

		public event Action SelectedConnectionChanging {
			add {
				nSelectedConnectionChanging =
					(Action)Delegate.Combine (nSelectedConnectionChanging, value);
			}
			remove {
				nSelectedConnectionChanging =
					(Action)Delegate.Remove (nSelectedConnectionChanging, value);
			}
		}

		public event Action SelectedConnectionChanged {
			add {
				nSelectedConnectionChanged =
					(Action) Delegate.Combine (nSelectedConnectionChanged, value);
			}
			remove {
				nSelectedConnectionChanged =
					(Action) Delegate.Remove (nSelectedConnectionChanged, value);
			}
		}

		public event Action SelectedConnectionCopied {
			add {
				nSelectedConnectionCopied =
					(Action) Delegate.Combine (nSelectedConnectionCopied, value);
			}
			remove {
				nSelectedConnectionCopied =
					(Action) Delegate.Remove (nSelectedConnectionCopied, value);
			}
		}

		public event GetToolTipTextHandler GetToolTipText {
			add {
				nGetToolTipText =
					(GetToolTipTextHandler) Delegate.Combine (nGetToolTipText, value);
			}
			remove {
				nGetToolTipText =
					(GetToolTipTextHandler) Delegate.Remove (nGetToolTipText, value);
			}
		}

		public event LinkClickedHandler LinkClicked {
			add {
				nLinkClicked =
					(LinkClickedHandler) Delegate.Combine (nLinkClicked, value);
			}
			remove {
				nLinkClicked =
					(LinkClickedHandler) Delegate.Remove (nLinkClicked, value);
			}
		}

		public event LinkClickedHandler LinkDoubleClicked {
			add {
				nLinkDoubleClicked =
					(LinkClickedHandler) Delegate.Combine (nLinkDoubleClicked, value);
			}
			remove {
				nLinkDoubleClicked =
					(LinkClickedHandler) Delegate.Remove (nLinkDoubleClicked, value);
			}
		}



		/// <summary>
		/// Swaps the whole item list while keeping the scroll position and, where possible, the
		/// selection. newItems is enumerated twice (copy and lookup), so it must yield the same
		/// sequence both times. For example, with B selected, new items [B, A] select index 0 and
		/// raise SelectedConnectionRefreshed, while [A, C] leave nothing selected and raise the
		/// change notifications after EndUpdate instead.
		/// </summary>
		public void ReplaceItems (IEnumerable<T> newItems)
		{
			bool itemsChanged =
				false;

			BeginUpdate ();
			try {
				int topIndex =
					TopIndex;
				T lastSelection =
					SelectedConnection;

				Items.Clear ();
				Items.AddRange (newItems.Cast<object> ().ToArray ());

				int newSelectedIndex =
					-1;

				if (lastSelection != null) {
					newSelectedIndex =
						EnumerableUtil.IndexOf (newItems, lastSelection);
					itemsChanged =
						newSelectedIndex == -1;
				}

				SelectedIndex =
					newSelectedIndex;
				TopIndex =
					topIndex;
			} finally {
				EndUpdate ();
			}

			if (itemsChanged) {
				OnSelectedValueChanged (EventArgs.Empty);
				OnSelectedIndexChanged (EventArgs.Empty);
			} else if (SelectedIndex != -1) {
				RaiseSelectedConnectionRefreshed ();
			}
		}

		/// <summary>
		/// The base rebuild runs with selection handling suppressed, so a kept selection is
		/// reported only as a refresh.
		/// </summary>
		public override void RefreshItems ()
		{
			using (ignoreEnginesListBoxSelectionChanged.Set ()) {
				base.RefreshItems ();
			}

			if (SelectedIndex != -1) {
				RaiseSelectedConnectionRefreshed ();
			}
		}



		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				// The tooltip is disposed only on an explicit Dispose, not from a finalizer.
				DisposableUtil.DisposeAndNull (ref toolTip);
			}

			base.Dispose (disposing);
		}

		protected override void OnDoubleClick (EventArgs e)
		{
			// Uses the link found at the last mouse move or enter; it is not hit-tested again at
			// click time.
			if (hoveredLink != null) {
				RaiseLinkDoubleClicked (hoveredLink.itemIndex, hoveredLink.data);
			}

			base.OnDoubleClick (e);
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			UpdateHoveredLink ();

			base.OnMouseMove (e);
		}

		private void ContextMenuStrip_Opening (object sender, CancelEventArgs e)
		{
			// A right-click on an unselected item selects it before the menu opens, so menu
			// commands act on the item under the cursor.
			int itemIndex = IndexFromPoint (PointToClient (Control.MousePosition));

			if (itemIndex == -1 || SelectedIndex == itemIndex) {
				return;
			}
			if (itemIndex != ListBox.NoMatches) {
				SelectedIndex = itemIndex;
			}
		}

		protected override void OnSelectedIndexChanged (EventArgs e)
		{
			// An early return also skips base.OnSelectedIndexChanged, so ordinary
			// SelectedIndexChanged subscribers are not notified either.
			if (ignoreEnginesListBoxSelectionChanged)
				return;
			if (selectedConnection == SelectedItem)
				return;

			// Changing is raised while selectedConnection still holds the old item; Changed is
			// raised after it holds the new one, and base.OnSelectedIndexChanged follows.
			if (nSelectedConnectionChanging != null) {
				nSelectedConnectionChanging ();
			}

			selectedConnection =
				(T) SelectedItem;

			if (nSelectedConnectionChanged != null) {
				nSelectedConnectionChanged ();
			}

			base.OnSelectedIndexChanged (e);
		}

		protected override void OnMeasureItem (MeasureItemEventArgs e)
		{
			if (painter != null) {
				int itemHeight;
				object hoveredData;
				bool widthOverflow;

				// Only the height is used here; the item width is set to the control width, and
				// the hover data and overflow flag are discarded. Without a painter the base class
				// measures the item.
				painter.MeasureItem (e.Graphics, Bounds, PointToClient (Control.MousePosition),
									 this [e.Index], out itemHeight, out widthOverflow,
									 out hoveredData);

				e.ItemHeight = itemHeight;
				e.ItemWidth = Width;
			}

			base.OnMeasureItem (e);
		}

		protected override void OnDrawItem (DrawItemEventArgs e)
		{
			if (painter != null) {
				// An index of -1 passes default(T) (null for this reference type) to the painter.
				painter.DrawItem (e, PointToClient (Control.MousePosition),
								  e.Index == -1 ? default (T) : this [e.Index]);
			}

			base.OnDrawItem (e);
		}

		protected override void OnMouseLeave (EventArgs e)
		{
			SetHoveredLink (null);

			base.OnMouseLeave (e);
		}

		protected override void OnMouseEnter (EventArgs e)
		{
			UpdateHoveredLink ();

			base.OnMouseEnter (e);
		}

		protected override void OnMouseClick (MouseEventArgs e)
		{
			if (hoveredLink != null) {
				RaiseLinkClicked (hoveredLink.itemIndex, hoveredLink.data);
			}

			base.OnMouseClick (e);
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			for (int i = 0; i < Items.Count; ++i) {
				Rectangle bounds =
					GetItemRectangle (i);

				if (e.ClipRectangle.IntersectsWith (e.ClipRectangle)) {
					// An item counts as selected when it is in SelectedItems or is SelectedItem;
					// it is drawn with Selected or Default state using the control's font and
					// colors.
					if (SelectedItems.Contains (Items [i])
						|| SelectedItem == Items [i]) {
						OnDrawItem (new DrawItemEventArgs (e.Graphics,
										Font, bounds, i, DrawItemState.Selected,
										ForeColor, BackColor));
					} else {
						OnDrawItem (new DrawItemEventArgs (e.Graphics,
										Font, bounds, i, DrawItemState.Default,
										ForeColor, BackColor));
					}
				}
			}
		}

		private void UpdateHoveredLink ()
		{
			if (painter == null) {
				return;
			}

			Point clientPoint =
				PointToClient (Control.MousePosition);

			int itemIndex =
				IndexFromPoint (clientPoint);

			if (itemIndex == -1 || itemIndex == ListBox.NoMatches) {
				SetHoveredLink (null);
				return;
			}

			Rectangle itemRectangle =
				GetItemRectangle (itemIndex);

			// The rectangle check rules out points outside the returned item's bounds, leaving no
			// link hovered.
			if (!itemRectangle.Contains (clientPoint)) {
				SetHoveredLink (null);
				return;
			}

			using (Graphics graphics = Graphics.FromHwnd (Handle)) {
				object hoveredData;
				int itemHeight;
				bool widthOverflow;
				// Measuring again with the item's real rectangle and the cursor point gives the
				// painter's hit-test data and overflow flag, which drive the tooltip request.
				painter.MeasureItem (graphics, itemRectangle, clientPoint,
								 this [itemIndex], out itemHeight, out widthOverflow,
								 out hoveredData);

				string toolTipText =
					RaiseGetToolTipText (itemIndex, hoveredData, widthOverflow);
				SetHoveredLink (new Link (itemIndex, hoveredData, toolTipText));
			}
		}

		private void SetHoveredLink (Link newHoveredLink)
		{
			// Equal links (same index, tooltip text and data) return at once, so ordinary mouse
			// movement causes no repaint or tooltip reset.
			if (ObjectUtil.SafeEquals (hoveredLink, newHoveredLink))
			{
				return;
			}

			// The index check guards against a link left over from a longer item list.
			if (hoveredLink != null && hoveredLink.itemIndex < Items.Count)
			{
				Invalidate (GetItemRectangle (hoveredLink.itemIndex));
			}

			hoveredLink =
				newHoveredLink;

			string toolTipText =
				null;

			if (hoveredLink != null)
			{
				// Both the old and the new item are invalidated so the painter can redraw their
				// hover state.
				Invalidate (GetItemRectangle (hoveredLink.itemIndex));
				toolTipText =
					hoveredLink.toolTipText;
			}

			if (toolTipText != null) {
				toolTip.SetToolTip (this, toolTipText);
			} else {
				// With no link or no tooltip text, every tooltip on the control is cleared.
				toolTip.RemoveAll ();
			}
		}

		private void RaiseSelectedConnectionCopied ()
		{
			if (nSelectedConnectionCopied != null) {
				nSelectedConnectionCopied ();
			}
		}

		private void RaiseLinkClicked (int itemIndex, object linkData)
		{
			if (nLinkClicked != null) {
				nLinkClicked (itemIndex, linkData);
			}
		}

		private void RaiseLinkDoubleClicked (int itemIndex, object linkData)
		{
			if (nLinkDoubleClicked != null) {
				nLinkDoubleClicked (itemIndex, linkData);
			}
		}

		private string RaiseGetToolTipText (int itemIndex, object hoveredData,
											bool widthOverflow)
		{
			GetToolTipTextEventArgs e =
				new GetToolTipTextEventArgs (itemIndex, hoveredData, widthOverflow);

			if (nGetToolTipText != null) {
				nGetToolTipText (e);
			}

			// Stays null when there are no subscribers or none set the text, which removes the
			// tooltip.
			return
				e.ToolTipText;
		}

		private void RaiseSelectedConnectionRefreshed ()
		{
			if (nSelectedConnectionRefreshed != null) {
				nSelectedConnectionRefreshed ();
			}
		}

		/// <summary>
		/// Value object for the hovered spot; Equals and GetHashCode use the same three fields,
		/// keeping them consistent.
		/// </summary>
		private sealed class Link
		{
			public readonly string toolTipText;
			public readonly int itemIndex;
			public readonly object data;



			public Link (int itemIndex, object data, string toolTipText)
			{
				this.itemIndex = itemIndex;
				this.toolTipText = toolTipText;
				this.data = data;
			}



			public override bool Equals (object obj)
			{
				Link other =
					obj as Link;

				return other != null
					&& itemIndex == other.itemIndex
					&& toolTipText == other.toolTipText
					&& ObjectUtil.SafeEquals (data, other.data);
			}

			public override int GetHashCode ()
			{
				Hasher h =
					new Hasher ();
				h.Append (itemIndex);
				h.Append (toolTipText);
				h.AppendObject (data);
				return
					h.Value;
			}
		}
	}

}
