using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls {
    /// <summary>
    /// ListBox with public RefreshItem() methods
    /// </summary>
    public class RefreshableListBox : ListBox {

        /// <summary>
        /// Causes item with the given 0-based index to be drawn again.
        /// </summary>
        public new void RefreshItem( int index ) {
            base.RefreshItem( index );
        }

        /// <summary>
        /// Causes the items in the list box to be drawn again.
        /// </summary>
        public new virtual void RefreshItems() {
            base.RefreshItems();
        }
    }
}
