/*
 * Builds a drop-down in code: a toggle button whose checked state opens a popup holding a filter
 * box over a read-only single-selection grid. ItemsSource goes straight into the grid. A row
 * picked while the popup is open becomes SelectedItem and closes the popup. Every change of
 * SelectedItem, whether from a pick or from a binding, rewrites the button text and raises
 * SelectedItemChanged.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    /// <summary>
    /// Carries only the sender; handlers read SelectedItem from it.
    /// </summary>
    public delegate void SelectedItemChangedEventHandler(object sender);

    /// <summary>
    /// Drop-down whose popup holds a filter box above a grid of the items; picking a row selects
    /// it and closes the popup. The owner filters ItemsSource itself: FilterTextChanged passes on
    /// the filter box's changes with the box as sender.
    /// </summary>
    public class DataGridComboBox : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(DataGridComboBox), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Two-way by default, so a bound view model receives picks without the binding having to
        /// ask for it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(DataGridComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        private readonly ToggleButton dropDownButton = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Left };
        private readonly TextBox filterBox = new TextBox { Margin = new Thickness(2) };
        private readonly DataGrid grid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single, MaxHeight = 300 };
        /// <summary>
        /// With StaysOpen false, a click outside closes the popup, and the Closed handler then
        /// unchecks the button.
        /// </summary>
        private readonly Popup popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event TextChangedEventHandler FilterTextChanged;

        public DataGridComboBox()
        {
            var popupContent = new DockPanel { MinWidth = 200 };
            DockPanel.SetDock(filterBox, Dock.Top);
            popupContent.Children.Add(filterBox);
            popupContent.Children.Add(grid);
            popup.Child = new Border { Child = popupContent, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Background = SystemColors.WindowBrush };
            // The popup opens just under the toggle button.
            popup.PlacementTarget = dropDownButton;

            dropDownButton.Checked += (sender, e) => popup.IsOpen = true;
            // Unchecking keeps the toggle in step with the popup, so the next click checks it
            // again and reopens it.
            popup.Closed += (sender, e) => dropDownButton.IsChecked = false;
            filterBox.TextChanged += (sender, e) =>
            {
                if (FilterTextChanged != null)
                    FilterTextChanged(sender, e);
            };
            grid.SelectionChanged += OnGridSelectionChanged;

            var root = new Grid();
            root.Children.Add(dropDownButton);
            root.Children.Add(popup);
            Content = root;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public void ClearSelectedItem()
        {
            // The property callback, and with it SelectedItemChanged, runs only when the value was
            // not already null.
            SelectedItem = null;
        }

        private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps the grid's routed SelectionChanged from bubbling out
            // to selector handlers around this control.
            e.Handled = true;
            // Only a row the user picks in the open popup selects; refilling the grid does not.
            if (popup.IsOpen && grid.SelectedItem != null)
            {
                SelectedItem = grid.SelectedItem;
                popup.IsOpen = false;
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (DataGridComboBox)d;
            comboBox.grid.ItemsSource = (IEnumerable)e.NewValue;
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (DataGridComboBox)d;
            // Picking the item that is already selected does not reach this callback, because the
            // property value does not change.
            comboBox.dropDownButton.Content = e.NewValue != null ? e.NewValue.ToString() : "";
            if (comboBox.SelectedItemChanged != null)
                comboBox.SelectedItemChanged(comboBox);
        }
    }
}
