using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls {
    /// <summary>
    /// ToolStripComboBox with public RefreshItem() methods.
    /// Also, it does not fire SelectionChangedEvent while refreshing
    /// </summary>
    public sealed class RefreshableToolStripComboBox : ToolStripComboBox {

        /// <summary>
        /// Sometime, the same objects exists in Items, but with new properies or new idea.
        /// Sometime, Items also has same object twice or sometimes three times.
        /// But, we must still sure that the item which is in ComboBox and item in the ListConstraint are the same.
        /// We can't simply clear items from ComboBox and recreate the items from LC (because the item text changed because of list order or something like that, selection will also be changed).
        /// This function has been specially designed for this purpose.
        /// </summary>
        /// <param name="newItems">My new items</param>
        /// <param name="newSelectedItem"></param>
        public void ReplaceItems( object[] newItems, object newSelectedItem ) {
            // Clearing and re-adding would otherwise raise selection changes that listeners see as
            // user changes.
            using( refreshing.Set() ) {
                var oldSelecteItem = SelectedItem;

                Items.Clear();
                Items.AddRange( newItems );

                // Restores the old selection by Equals, so an equal object in newItems is selected
                // without a notification.
                SelectedItem = oldSelecteItem;
            }

            // Only a real difference raises the selection-change event, outside the suppressed
            // scope; a null target clears the selection.
            if( SelectedItem == null ? newSelectedItem != null : !SelectedItem.Equals( newSelectedItem ) ) {
                SelectedItem = newSelectedItem;
            }
        }
        /// <summary>
        /// Redraws all items in this control
        /// </summary>
        public void RefreshItems() {
            using( refreshing.Set() ) {
                // Re-adding the same objects makes the list re-read each item's text, picking up
                // changed ToString results.
                var old = SelectedItem;
                var array = new object[Items.Count];
                Items.CopyTo( array, 0 );
                Items.Clear();
                Items.AddRange( array );
                
                SelectedItem = old;
            }
        }
        /// <summary>
        /// Suppresses the selection change notification while refreshing
        /// </summary>
        protected override void OnSelectedIndexChanged( EventArgs e ) {
            // Implicit bool conversion of ScopeFlag; true only inside a Set() using block.
            if( !refreshing )
                base.OnSelectedIndexChanged( e );
        }

        /// <summary>
        /// Is control refreshing(true) or not(false)
        /// </summary>
        private readonly ScopeFlag refreshing = new ScopeFlag();
    }
}
