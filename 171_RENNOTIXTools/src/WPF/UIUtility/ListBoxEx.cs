/*
 * Supplies a ListBox whose item containers postpone the default left-press handling for an already
 * selected item until the button is released.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public class ListBoxEx : ListBox
    {
        // Based on: http://stackoverflow.com/questions/2956449/wpf-listbox-with-checkbox-bound-datatemplates-always-selects-first-item-on-checkb
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Returning the nested type makes the list generate ListBoxItemEx containers, so the
            // postponed press handling below applies to its items.
            return new ListBoxItemEx();
        }

        public class ListBoxItemEx : ListBoxItem
        {
            private bool deferSelection;

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                // A double click, or any press on an unselected item, takes the normal path at
                // once.
                if (e.ClickCount == 1 && IsSelected)
                {
                    // Defer selection of already selected item. This
                    // prevents clicks to be passed on to underlying
                    // controls.
                    deferSelection = true;
                    return;
                }

                base.OnMouseLeftButtonDown(e);
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                if (deferSelection)
                {
                    try
                    {
                        // The postponed base press handler runs now, with the release's arguments,
                        // before the normal release handling; finally clears the flag even if it
                        // throws.
                        base.OnMouseLeftButtonDown(e);
                    }
                    finally
                    {
                        deferSelection = false;
                    }
                }

                base.OnMouseLeftButtonUp(e);
            }

            protected override void OnMouseLeave(MouseEventArgs e)
            {
                // Moving off the item drops the postponed press, so a release after returning does
                // not replay it.
                deferSelection = false;
                base.OnMouseLeave(e);
            }
        }
    }
}
