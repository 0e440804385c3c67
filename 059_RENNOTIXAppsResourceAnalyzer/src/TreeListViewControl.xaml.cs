/*
 * Wraps a TreeView that has grid columns so it can show tree items in rows with columns. Columns
 * added to the public collection are copied into the tree, and the first one is shown with a
 * template from the control's resources that presents the tree part. Column headers cannot be
 * dragged narrower than a minimum width, and item expansions are raised again through the
 * ViewItemExpanded event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.ResourceAnalyzer.TreeListView;
using RENNOTIX.Apps.ResourceAnalyzer.Utility;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for TreeListViewControl.xaml
    /// </summary>
    public partial class TreeListViewControl : UserControl, IDisposable
    {
        /// <summary>
        /// Every change to this collection copies all of its columns into the tree again.
        /// </summary>
        ObservableCollection<GridViewColumn> columns = new ObservableCollection<GridViewColumn>();
        private static readonly PropertyRegister<ObservableCollection<ResourceNode>> nodeRegister =
            new PropertyRegister<ObservableCollection<ResourceNode>>("NodeCollection", typeof(TreeListViewControl));

        /// <summary>
        /// Stored through nodeRegister for each instance rather than in a field; Dispose sets it to
        /// null for this instance.
        /// </summary>
        public ObservableCollection<ResourceNode> Nodes
        {
            get => nodeRegister.GetValue(this);
            set => nodeRegister.SetValue(value, this);
        }
        public event RoutedEventHandler ViewItemExpanded;

        public ObservableCollection<GridViewColumn> Columns
        {
            get { return columns; }
        }

        public TreeListViewItem SelectedItem
        {
            get { return TreeView.SelectedItem as TreeListViewItem; }
        }

        /// <summary>
        /// Gets the collection of items contained in the System.Windows.Controls.TreeView.
        /// </summary>
        public ItemCollection Items
        {
            get { return TreeView.Items; }
        }

        public TreeListViewControl()
        {
            InitializeComponent();
            // The final true also delivers drag events that the header has already marked handled,
            // so the width check still runs.
            TreeView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(SecureMinimumWidth), true);
            // Runs once for each add or remove, so adding three columns rebuilds the tree's
            // columns three times.
            columns.CollectionChanged += (sender, args) => { SetColumns(this, columns); };
        }

        public void Dispose()
        {
            if (nodeRegister != null)
            {
                nodeRegister.SetValue(null, this);
            }
        }

        /// <summary>
        /// Removes from the end until empty, then adds the columns again; an empty collection
        /// leaves the tree with no columns.
        /// </summary>
        private void SetColumns(TreeListViewControl control, ObservableCollection<GridViewColumn> columns)
        {
            while (control.TreeView.Columns.Count > 0)
                control.TreeView.Columns.RemoveAt(control.TreeView.Columns.Count - 1);

            var mainColumn = columns.FirstOrDefault();
            if (mainColumn != null)
            {
                var treeListViewColumnTemplate = this.Resources["MainColumn_Template"] as DataTemplate;

                // In a grid column DisplayMemberBinding takes precedence over CellTemplate, so it
                // is cleared to let the main column template show.
                mainColumn.DisplayMemberBinding = null;
                mainColumn.CellTemplate = treeListViewColumnTemplate;

                foreach (var col in columns)
                    control.TreeView.Columns.Add(col);
            }
        }

        /// <summary>
        /// Used to forbid shrinking the column width under a value of 40.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecureMinimumWidth(object sender, DragDeltaEventArgs e)
        {
            // Only thumbs whose templated parent is a column header are acted on; drags of any
            // other thumb are ignored.
            var gridViewColumnThumb = e.OriginalSource as Thumb;
            var gridViewColumnHeader = gridViewColumnThumb.TemplatedParent as GridViewColumnHeader;

            if (gridViewColumnHeader != null && (gridViewColumnHeader.Column.ActualWidth < 40))
                gridViewColumnHeader.Column.Width = 40;
        }

        /// <summary>
        /// Passes the same sender and arguments on to subscribers and does nothing when no one is
        /// subscribed.
        /// </summary>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            if (ViewItemExpanded != null)
            {
                ViewItemExpanded(sender, e);
            }
        }
    }
}
