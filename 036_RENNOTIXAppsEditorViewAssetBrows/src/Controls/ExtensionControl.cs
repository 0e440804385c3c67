/*
 * Builds the popup's whole visual tree in the constructor: a row of All and None buttons docked on
 * top, and a scrolling list with one check box per value in filter.Extensions. Each check box
 * takes its extension view model as DataContext, so IsChecked binds two-way to IsShown and
 * IsEnabled binds to IsIncludedInProfile. Ticking a box therefore writes straight into the view
 * model, with no handler in this class. The list reflects only the extensions present when the
 * popup is constructed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    /// <summary>
    /// Popup listing the extensions of an ExtensionFilter, each with a check box for whether its
    /// assets are shown, plus "All" and "None". Extensions the current profile excludes are
    /// disabled.
    /// </summary>
    public class ExtensionControl : Popup
    {
        public ExtensionControl(ExtensionFilter filter)
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            var all = new Button { Content = "All", Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(0, 0, 4, 0) };
            all.Click += (sender, e) => filter.CheckAll();
            var none = new Button { Content = "None", Padding = new Thickness(6, 0, 6, 0) };
            none.Click += (sender, e) => filter.CheckNone();
            buttons.Children.Add(all);
            buttons.Children.Add(none);

            var list = new StackPanel { Margin = new Thickness(2) };
            // The sort ignores case, so for example "bmp", "PNG" and "tex" appear in that order.
            foreach (var extension in filter.Extensions.Values.OrderBy(x => x.Name, System.StringComparer.InvariantCultureIgnoreCase))
            {
                var checkBox = new CheckBox { Content = extension.Name, DataContext = extension };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsShown") { Mode = BindingMode.TwoWay });
                checkBox.SetBinding(IsEnabledProperty, new Binding("IsIncludedInProfile"));
                list.Children.Add(checkBox);
            }

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            panel.Children.Add(buttons);
            // Only the list scrolls, up to 400 units high. The buttons stay visible because they
            // are docked above it, and the last child fills the remaining space.
            panel.Children.Add(new ScrollViewer { Content = list, MaxHeight = 400, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            Child = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Child = panel
            };
        }
    }
}
