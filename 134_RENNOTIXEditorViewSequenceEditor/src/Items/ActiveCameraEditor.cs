/*
 * Draws an active-camera track item as the camera's name centred in the item, with a small square
 * handle in the middle. A click on that handle selects the camera entity in the current document.
 * Hit testing finds only that handle; rectangle selection, control points and handle deletion do
 * nothing for this item.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// Item editor of the active camera item: shows the name of the referenced camera; its one handle,
	/// a small box in the centre of the item, selects the camera entity when clicked.
	/// </summary>
	internal sealed class ActiveCameraEditor : TrackItemEditorBase
	{
		private const int HANDLE_SIZE = 8;

		private readonly ActiveCameraItem mItem;
		private readonly ActiveCameraHandle mHandle;

		public ActiveCameraEditor(ActiveCameraItem item) : base(item)
		{
			mItem = item;
			mHandle = new ActiveCameraHandle(this, OnHandleClicked);
		}

		private void OnHandleClicked(object sender, System.EventArgs e)
		{
			var selectedCamera = mItem.SelectedCamera;
			if (selectedCamera == null)
				return;
			// Without a selected camera nothing happens. Otherwise the reference is looked up in
			// the current document's scene, and if no entity is found there nothing is selected.
			var entity = DisposableSingleton<Workspace>.Instance.CurrentDocument.SceneEntity.FindEntity(selectedCamera);
			if (entity != null)
				CoreEntityCommands.SelectEntities(new[] { entity });
		}

		public override void Paint(Graphics g, bool loop)
		{
			Rectangle rect = new Rectangle(Point.Empty, Size);
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(mItem.CameraName, SystemFonts.DefaultFont, Brushes.Black, rect, format);
			}
			g.DrawRectangle(Pens.Black, GetHandleRect());
		}

		private Rectangle GetHandleRect()
		{
			// Example: an item of 100 by 20 pixels puts the handle at (46, 6), 8 pixels square, in
			// item-local coordinates.
			return new Rectangle((Size.Width - HANDLE_SIZE) / 2, (Size.Height - HANDLE_SIZE) / 2, HANDLE_SIZE, HANDLE_SIZE);
		}

		public override ITrackItemHandle HitTest(Point pos)
		{
			// Points outside the handle box return null, so clicks on the rest of the item hit no
			// handle.
			return GetHandleRect().Contains(pos) ? mHandle : null;
		}

		public override IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect)
		{
			return Enumerable.Empty<ITrackItemHandle>();
		}

		public override void Select(ITrackItemHandle handle)
		{
		}

		public override void Unselect(ITrackItemHandle handle)
		{
		}

		public override ITrackItemHandle CreateNewControlPointAt(Point pos)
		{
			return null;
		}

		public override void DeleteHandles(IEnumerable<ITrackItemHandle> handles)
		{
		}
	}
}
