// Stands in for Actipro WPF Studio's breadcrumb (ActiproSoftware.Windows.Controls.Navigation): shows
// the trail of the selected item; the trail is asked for through the ConvertItem event.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Navigation
{
    public enum BreadcrumbConvertItemTargetType
    {
        Trail,
        Item
    }

    public class BreadcrumbConvertItemEventArgs : EventArgs
    {
        public BreadcrumbConvertItemEventArgs(object item, BreadcrumbConvertItemTargetType targetType)
        {
            Item = item;
            TargetType = targetType;
        }

        public object Item { get; private set; }
        public BreadcrumbConvertItemTargetType TargetType { get; private set; }
        public IList Trail { get; set; }
    }

    public class Breadcrumb : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Breadcrumb),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public event EventHandler<BreadcrumbConvertItemEventArgs> ConvertItem;

        public Breadcrumb()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { });
            ItemsPanel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = (Breadcrumb)d;
            var args = new BreadcrumbConvertItemEventArgs(e.NewValue, BreadcrumbConvertItemTargetType.Trail);
            args.Trail = e.NewValue != null ? new ArrayList { e.NewValue } : new ArrayList();
            if (b.ConvertItem != null)
                b.ConvertItem(b, args);
            b.ItemsSource = args.Trail;
        }
    }
}
