/*
 * A grid column whose Width is coerced to 0 while Visible is false. Because coercion keeps the set
 * width, that width returns when Visible becomes true again. IsVisibleChanged reports each change
 * of Visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    /// <summary>
    /// A grid column that can be hidden: while Visible is false its width is 0.
    /// </summary>
    public class VisibilityColumnDefinition : ColumnDefinition
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            "Visible", typeof(bool), typeof(VisibilityColumnDefinition),
            new FrameworkPropertyMetadata(true, OnVisibleChanged));

        static VisibilityColumnDefinition()
        {
            // The override adds a star default and the coerce callback. Hiding a column set to 150
            // pixels and showing it again restores 150.
            WidthProperty.OverrideMetadata(typeof(VisibilityColumnDefinition),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
        }

        public event DependencyPropertyChangedEventHandler IsVisibleChanged;

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        private static void OnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (VisibilityColumnDefinition)d;
            // Coercion runs by itself only when Width changes, so a change of Visible must ask for
            // it again.
            column.CoerceValue(WidthProperty);
            column.IsVisibleChanged?.Invoke(column, e);
        }

        private static object CoerceWidth(DependencyObject d, object baseValue)
        {
            return ((VisibilityColumnDefinition)d).Visible ? baseValue : new GridLength(0);
        }
    }
}
