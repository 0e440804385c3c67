/*
 * A WinForms user control that lists the animations currently playing, with their weights, and the
 * animations played recently. It rebuilds both lists from a base64 binary snapshot passed to
 * OnPlayingAnimationsChanged, but only while the control is visible. UpdateView decodes the
 * runtime IDs and maps them through AnimationResourceDictionary. It then updates the
 * currently-playing list view in place and rebuilds the recently-played list box, keeping that
 * box's selection and scroll position. Column clicks re-sort the list view through
 * CurrentlyPlayingSorter, and OnModelChanged empties both lists.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Editor.AnimationDebugger.Forms;
using RENNOTIX.Editor.AnimationDebugger.Model;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Editor.AnimationDebugger.View
{
   
   ///   
   ///Summary description for PlayingAnimationsView.   
   ///
   public class PlayingAnimationsView : UserControl
   {
      #region Members

      private IContainer components;
      private SplitContainer splitContainer1;
      private FlickerFreeListView currentlyPlayingListBox;
      private Label label1;
      private FlickerFreeListBox recentlyPlayedListBox;
      private Label label2;
      private ColumnHeader Animation_resource;
      private CurrentlyPlayingSorter currentlyPlayingSorter;
      private ColumnHeader weight;

      #endregion

      #region Constructors

      

      public PlayingAnimationsView()
      {
         InitializeComponent();

         this.currentlyPlayingSorter = new CurrentlyPlayingSorter();

         // The sorter has to be installed as the ListViewItemSorter so that the Sort call in the
         // column-click handler uses the SortColumn and Order set on it.
         this.currentlyPlayingListBox.ListViewItemSorter = this.currentlyPlayingSorter;
      }

      #endregion

      #region Methods

      ///   
      ///Clean up any resources being used.    
      ///   
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code

      ///   
      ///Required method for Designer support - do not modify    
      ///the contents of this method with the code editor.    
      ///   
      private void InitializeComponent()
      {
         this.splitContainer1 = new System.Windows.Forms.SplitContainer();
         this.currentlyPlayingListBox = new RENNOTIX.Editor.AnimationDebugger.Forms.FlickerFreeListView();
         this.Animation_resource = new System.Windows.Forms.ColumnHeader();
         this.weight = new System.Windows.Forms.ColumnHeader();
         this.label1 = new System.Windows.Forms.Label();
         this.recentlyPlayedListBox = new RENNOTIX.Editor.AnimationDebugger.Forms.FlickerFreeListBox();
         this.label2 = new System.Windows.Forms.Label();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
         this.splitContainer1.Panel1.SuspendLayout();
         this.splitContainer1.Panel2.SuspendLayout();
         this.splitContainer1.SuspendLayout();
         this.SuspendLayout();
         // 
         // splitContainer1
         // 
         this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.splitContainer1.Location = new System.Drawing.Point(0, 0);
         this.splitContainer1.Name = "splitContainer1";
         this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // splitContainer1.Panel1
         // 
         this.splitContainer1.Panel1.Controls.Add(this.currentlyPlayingListBox);
         this.splitContainer1.Panel1.Controls.Add(this.label1);
         // 
         // splitContainer1.Panel2
         // 
         this.splitContainer1.Panel2.Controls.Add(this.recentlyPlayedListBox);
         this.splitContainer1.Panel2.Controls.Add(this.label2);
         this.splitContainer1.Size = new System.Drawing.Size(664, 429);
         this.splitContainer1.SplitterDistance = 199;
         this.splitContainer1.TabIndex = 1;
         // 
         // currentlyPlayingListBox
         // 
         this.currentlyPlayingListBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right;
         this.currentlyPlayingListBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Animation_resource,this.weight});
         this.currentlyPlayingListBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.currentlyPlayingListBox.Location = new System.Drawing.Point(7, 21);
         this.currentlyPlayingListBox.MultiSelect = false;
         this.currentlyPlayingListBox.Name = "currentlyPlayingListBox";
         this.currentlyPlayingListBox.Size = new System.Drawing.Size(654, 175);
         this.currentlyPlayingListBox.TabIndex = 1;
         this.currentlyPlayingListBox.UseCompatibleStateImageBehavior = false;
         this.currentlyPlayingListBox.View = System.Windows.Forms.View.Details;
         this.currentlyPlayingListBox.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.currentlyPlayingListBox_ColumnClick);
         // 
         // Animation_resource
         // 
         this.Animation_resource.Text = "Animation resource";
         this.Animation_resource.Width = 600;

         this.weight.Text = "Weight";
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(4, 4);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(140, 13);
         this.label1.TabIndex = 0;
         this.label1.Text = "Currently playing animations:";
         // 
         // recentlyPlayedListBox
         // 
         this.recentlyPlayedListBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right;
         this.recentlyPlayedListBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.recentlyPlayedListBox.FormattingEnabled = true;
         this.recentlyPlayedListBox.IntegralHeight = false;
         this.recentlyPlayedListBox.Location = new System.Drawing.Point(7, 21);
         this.recentlyPlayedListBox.Name = "recentlyPlayedListBox";
         this.recentlyPlayedListBox.Size = new System.Drawing.Size(654, 202);
         this.recentlyPlayedListBox.TabIndex = 2;
         this.recentlyPlayedListBox.DoubleClick += new System.EventHandler(this.recentlyPlayedListBox_DoubleClick);
         this.recentlyPlayedListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.recentlyPlayedListBox_MouseDown);
         // 
         // label2
         // 
         this.label2.AutoSize = true;
         this.label2.Location = new System.Drawing.Point(4, 4);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(139, 13);
         this.label2.TabIndex = 0;
         this.label2.Text = "Recently played animations:";
         // 
         // PlayingAnimationsView
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.splitContainer1);
         this.Name = "PlayingAnimationsView";
         this.Size = new System.Drawing.Size(664, 429);
         this.splitContainer1.Panel1.ResumeLayout(false);
         this.splitContainer1.Panel1.PerformLayout();
         this.splitContainer1.Panel2.ResumeLayout(false);
         this.splitContainer1.Panel2.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
         this.splitContainer1.ResumeLayout(false);
         this.ResumeLayout(false);

      }

      #endregion

      private void ClearView()
      {
         currentlyPlayingListBox.Items.Clear();
         recentlyPlayedListBox.Items.Clear();
      }

      private void SetViewEnabled(bool enabled)
      {
         currentlyPlayingListBox.Enabled = enabled;
         recentlyPlayedListBox.Enabled = enabled;
      }

      private static void RestoreListBoxIndex(ListBox listBox, GenericDelegates.VoidFunc<int> setIndexDelegate, int index)
      {
         // An empty list has no valid index to restore, so nothing is set.
         if (listBox.Items.Count == 0) { return; }

         // Clamps the old index to the new item count. For example, an old index of 7 with only 5
         // items now gives 4. An old value of -1 stays -1.
         int newIndex = Math.Min(index, listBox.Items.Count - 1);

         setIndexDelegate(newIndex);
      }

      private static void SelectAtPoint(ListBox listBox, Point point)
      {
         // IndexFromPoint returns ListBox.NoMatches (-1) when the click falls below the last item,
         // so such a click clears the selection.
         listBox.SelectedIndex = listBox.IndexFromPoint(point.X, point.Y);
      }

      private static void LaunchAnimationToolOnSelection(ListBox listBox)
      {
         // Acts only when exactly one item is selected.
         if (listBox.SelectedItems.Count != 1) { return; }


         if (listBox.SelectedItem as ResourceID != null)
         {
            LaunchAnimationTool((ResourceID)listBox.SelectedItem);
         }
      }

      private static void LaunchAnimationTool(ResourceID animationResourceID)
      {
         if (!BuildPath.IsValid)
            return;
      } 

      #region IPluginView Members

      public void OnModelChanged(EventArgs e)
      {
         // Returns early so a notification that arrives after disposal does not touch disposed
         // controls.
         if (IsDisposed)
            return;

         ClearView();
      }

      public void OnPlayingAnimationsChanged(string playingAnimationsBase64)
      {
         if (IsDisposed)
            return;

         // A hidden view skips the decode entirely. The lists catch up on the next notification
         // that arrives while the view is visible.
         if (Visible)
         {
            UpdateView(playingAnimationsBase64);
         }
      }

      private void UpdateView(string playingAnimationsBase64)
      {
         // Suspends redrawing during the bulk changes. These calls pair with the EndUpdate calls
         // at the end of the method.
         currentlyPlayingListBox.BeginUpdate();
         recentlyPlayedListBox.BeginUpdate();

         // Captured before Items.Clear, because clearing resets the selection and the scroll
         // position.
         int recentlyPlayedListBoxSelectedIndex = recentlyPlayedListBox.SelectedIndex;
         int recentlyPlayedListBoxTopIndex = recentlyPlayedListBox.TopIndex;

         recentlyPlayedListBox.Items.Clear();

         SetViewEnabled(true);

         // Keyed by ResourceID, so if the same animation appears twice, the last weight read wins.
         Dictionary<ResourceID,float> playingTable = new Dictionary<ResourceID,float>();

         if (playingAnimationsBase64 != null)
         {
            byte[] playingAnimations = Convert.FromBase64String(playingAnimationsBase64);

            using (MemoryStream stream = new MemoryStream(playingAnimations))
            {
               BinaryReader reader = new BinaryReader(stream);

               // The payload may hold several blocks in a row. Each block has a UInt16 count
               // followed by (UInt64 runtime ID, Single weight) pairs, then a UInt16 count
               // followed by UInt64 runtime IDs. All blocks add to the same table and the same
               // list.
               while (stream.Position < stream.Length)
               {
                  ushort currentlyPlayingReferencesCount = reader.ReadUInt16();
                  for (ushort currentlyPlayingRefIndex = 0; currentlyPlayingRefIndex < currentlyPlayingReferencesCount; ++currentlyPlayingRefIndex)
                  {
                     RuntimeResourceID animationRuntimeResourceID = RuntimeResourceID.FromULong(reader.ReadUInt64());
                     ResourceID animResourceID = AnimationResourceDictionary.Instance[animationRuntimeResourceID];

                     // Turns the weight into a percentage. For example, 0.375 becomes 37.5 and is
                     // shown as "37.50".
                     var weight = reader.ReadSingle() * 100.0f;
                     playingTable[animResourceID] = weight;
                  }

                  ushort recentlyPlayedReferencesCount = reader.ReadUInt16();
                  for (ushort referenceIndex = 0; referenceIndex < recentlyPlayedReferencesCount; ++referenceIndex)
                  {
                     RuntimeResourceID animationRuntimeResourceID = RuntimeResourceID.FromULong(reader.ReadUInt64());
                     ResourceID animResourceID = AnimationResourceDictionary.Instance[animationRuntimeResourceID];
                     recentlyPlayedListBox.Items.Add(animResourceID.SourceResourceID);
                  }
               }
            }
         }

         var playingRemoveList = new List<ListViewItem>();

         // Existing rows are updated rather than recreated so they keep their place. Each matched
         // entry is removed from playingTable, so only new animations remain to be appended
         // afterwards.
         foreach (ListViewItem item in currentlyPlayingListBox.Items)
         {
            var animationResourceID = (ResourceID) item.Tag;
            float weight;
            if (playingTable.TryGetValue(animationResourceID, out weight))
            {
               var weightSubItem = item.SubItems[1];
               weightSubItem.Text = weight.ToString("F02");
               playingTable.Remove(animationResourceID);
            }
            else
            {
               // Unmatched rows are collected and removed after the loop, because removing them
               // while enumerating Items would invalidate the enumeration.
               playingRemoveList.Add(item);
            }
         }

         foreach (var item in playingRemoveList)
         {
            currentlyPlayingListBox.Items.Remove(item);
         }

         foreach (var playingItem in playingTable)
         {
            // The row text is the source resource ID. The Tag holds the ResourceID that the next
            // update matches rows against, and the weight sub-item's Tag keeps the unformatted
            // float.
            var item = new ListViewItem(playingItem.Key.SourceResourceID.ToString());
            item.Tag = playingItem.Key;
            var weightSubItem = item.SubItems.Add(playingItem.Value.ToString("F02"));
            weightSubItem.Tag = playingItem.Value;
            currentlyPlayingListBox.Items.Add(item);
         }


         // Restores the selected index and the top index against the new item count, both clamped
         // by RestoreListBoxIndex.
         RestoreListBoxIndex(recentlyPlayedListBox, newIndex => recentlyPlayedListBox.SelectedIndex = newIndex, recentlyPlayedListBoxSelectedIndex);
         RestoreListBoxIndex(recentlyPlayedListBox, newIndex => recentlyPlayedListBox.TopIndex = newIndex, recentlyPlayedListBoxTopIndex);

         recentlyPlayedListBox.EndUpdate();
         currentlyPlayingListBox.EndUpdate();
      }

      #endregion

      #endregion

      private void recentlyPlayedListBox_MouseDown(object sender, MouseEventArgs e)
      {
         SelectAtPoint(((ListBox)sender), e.Location);
      }

      private void recentlyPlayedListBox_DoubleClick(object sender, EventArgs e)
      {
         LaunchAnimationToolOnSelection((ListBox)sender);
      }

      private void currentlyPlayingListBox_ColumnClick(object sender, ColumnClickEventArgs e)
      {
         // Clicking the sorted column again switches Descending to Ascending and anything else to
         // Descending, while clicking a different column starts at Ascending. So repeated clicks
         // on one column go Ascending, Descending, Ascending. The order must be decided before
         // SortColumn is overwritten, because the comparison uses the previous column.
         currentlyPlayingSorter.Order = e.Column == currentlyPlayingSorter.SortColumn ? currentlyPlayingSorter.Order == SortOrder.Descending ? SortOrder.Ascending : SortOrder.Descending : SortOrder.Ascending;
         currentlyPlayingSorter.SortColumn = e.Column;
         currentlyPlayingListBox.Sort();
      }
   }
}
