/*
 * Exercises the list view's ScrollToIndex on a form that SetUp shows, so the control has a handle.
 * The parameterized test sizes the list view to an exact height and can leave a partially visible
 * last row. It then fills the list, scrolls to seeded random indices and checks the top item
 * against a computed last valid top index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

using RENNOTIX.ToolsBase.Controls.Tests.Properties;

namespace RENNOTIX.ToolsBase.Controls.Tests {
	[TestFixture]
	public class ListViewExScrollToIndexTests {
		#region test code

		private System.Windows.Forms.ImageList imageList;
		private ListViewExTestForm testForm;

		[SetUp]
		public void SetUp() {
			this.imageList = new System.Windows.Forms.ImageList();
			this.testForm = new ListViewExTestForm();

			this.imageList.Images.Add(Resources.LargeTestImage);
			this.imageList.Images.Add(Resources.SmallTestImage);

			this.testForm.Show();
			G2Debug.Assert(this.testForm.ListView.IsHandleCreated);
		}

		[TearDown]
		public void TearDown() {
			DisposableUtil.DisposeAndNull(ref this.testForm);
			DisposableUtil.DisposeAndNull(ref this.imageList);
		}

		[Test]
		public void ScrollToIndexWithEmptyList() {
			// Items.Count is zero here and Random.Next(0) returns 0, so every requested index is
			// 0.
			foreach (int index in this.GetRandomIndices(10)) {
				bool result = this.testForm.ListView.ScrollToIndex(index);
				Assert.That(this.GetTopItemIndex(), Is.EqualTo(-1));
				Assert.That(result, Is.False);
				
			}
		}

		/// <summary>
		/// Combinatorial runs every combination of the values, 96 cases.
		/// </summary>
		[Test]
		[Combinatorial]
		public void ScrollToIndex([Values(1, 3, 7, 13, 30, 43, 128, 2213)] int count, [Values(true, false)] bool images, [Values(true, false)] bool partialLastItem,
			[Values(0, 100, 300)] int height) {

			// windowEdge is the form's non-client height, so the list view is expected to fill the
			// whole client area.
			int windowEdge = this.testForm.Height - this.testForm.ClientSize.Height;
			this.testForm.Height = height + windowEdge;
			Assert.That(this.testForm.ListView.Height, Is.EqualTo(height));
			
			this.ShrinkToNoPartial();

			if (partialLastItem) {
				this.GrowToPartial();
			}

			this.PopulateItems(count, images);

			int lastValidTopItemIndex = this.GetLastValidTopItemIndex();
			int itemCountPerPage = this.testForm.ListView.GetItemCountPerPage();

			foreach (int index in this.GetRandomIndices(100)) {
				int origTopItemIndex = this.GetTopItemIndex();

				bool result = this.testForm.ListView.ScrollToIndex(index);
				int newTopItemIndex = this.GetTopItemIndex();

				// Scrolling must report false when there is no scrollable range or no full item
				// fits a page.
				bool expectFalse = (lastValidTopItemIndex <= 0 || itemCountPerPage <= 0);

				if (expectFalse) {
					Assert.That(result, Is.False);
				}
				else {
					// In-range indices must become the top item exactly, and later ones clamp to
					// the last valid top.
					bool inBounds = (index <= lastValidTopItemIndex);
					if (inBounds) {
						Assert.That(newTopItemIndex, Is.EqualTo(index),
							"Failed scrolling from item {0} to item {1}, instead hit item {2}", origTopItemIndex, index, newTopItemIndex);
					}
					else {
						Assert.That(newTopItemIndex, Is.EqualTo(lastValidTopItemIndex),
							"Failed scrolling from item {0} to item {1}, instead hit item {2}", origTopItemIndex, lastValidTopItemIndex, newTopItemIndex);
					}
				}
			}
		}

		/// <summary>
		/// Shrinks the form one pixel at a time until one fewer full item fits, then grows it back
		/// one pixel. This leaves the smallest height for that count, with no partial row.
		/// GrowToPartial's single extra pixel then exposes part of the next row.
		/// </summary>
		private void ShrinkToNoPartial() {
			int height = this.testForm.ListView.Height;
			if (height == 0) { return; }

			int itemCountPerPage = this.testForm.ListView.GetItemCountPerPage();
			if (itemCountPerPage <= 0) { return; }

			do {
				--this.testForm.Height;
			} while (this.testForm.ListView.GetItemCountPerPage() == itemCountPerPage);

			++this.testForm.Height;

			Assert.That(this.testForm.ListView.GetItemCountPerPage(), Is.EqualTo(itemCountPerPage));
		}

		private void GrowToPartial() {
			++this.testForm.Height;
		}

		private int GetLastValidTopItemIndex() {
			int firstIllegalTop = (this.testForm.ListView.GetItemCountPerPage() + 1);
			if (firstIllegalTop < 0) { return (0); }

			// The result is the item count minus the page size minus one; 13 items at 5 per page
			// gives 7.
			int lastValidTop = (this.testForm.ListView.Items.Count - 1 - (firstIllegalTop - 1));
			return (lastValidTop);
		}

		private int GetTopItemIndex() {
			var topItem = this.testForm.ListView.TopItem;
			if (topItem == null) { return (-1); }
			return (topItem.Index);
		}

		private IEnumerable<int> GetRandomIndices(int count) {
			// The fixed seed keeps the index sequence the same every run, bounded by the current
			// item count.
			var random = new Random(42);
			for (int i = 0; i < count; ++i) {
				yield return random.Next(this.testForm.ListView.Items.Count);
			}
		}

		private void PopulateItems(int count, bool images) {
			// BeginUpdate holds redraw while items go in, and the finally block makes EndUpdate
			// run even if adding throws.
			this.testForm.ListView.BeginUpdate();
			try {
				var column1 = new System.Windows.Forms.ColumnHeader();
				column1.Text = "Column #1";
				this.testForm.ListView.Columns.Add(column1);

				if (images) {
					this.testForm.ListView.SmallImageList = this.imageList;
				}

				for (int i = 0; i < count; ++i) {
					var item = new System.Windows.Forms.ListViewItem();
					item.Text = string.Format("Item #{0}", i + 1);
					if (images) {
						// Image indices cycle through the image list, alternating between the two
						// images added in SetUp.
						item.ImageIndex = (i % this.imageList.Images.Count);
					}

					this.testForm.ListView.Items.Add(item);
				}
			}
			finally {
				this.testForm.ListView.EndUpdate();
			}
		}

		#endregion
	}
}
