/*
 * Draws thin gray connector lines from a tree view item up to its parent item, as an adorner over
 * the child. The constructor looks up template parts once: the child's header presenter, both
 * expander toggles and the parent container. OnRender reads their current sizes to draw an
 * L-shaped line from the child's header midline to the parent's expander corner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    internal class ChildParentAdorner : Adorner
    {
        private readonly TreeViewItem element;
        private readonly TreeViewItem parentElement;
        private readonly ToggleButton expander;
        private readonly ToggleButton parentExpander;
        private readonly ContentPresenter elementHeader;

        public ChildParentAdorner(TreeViewItem adornedElement) : base(adornedElement)
        {
            element = adornedElement;

            if (element == null)
                throw new ArgumentException("Adorned Element not of type TreeViewItem");

            elementHeader = element.Template.FindName("PART_Header", element) as ContentPresenter;
            expander = element.Template.FindName("Expander", element) as ToggleButton;
            // For a top-level item the owning ItemsControl is the TreeView, so the cast yields
            // null and nothing is drawn.
            parentElement = ItemsControl.ItemsControlFromItemContainer(element) as TreeViewItem;

            if (parentElement != null)
                parentExpander = parentElement.Template.FindName("Expander", parentElement) as ToggleButton;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (parentElement != null)
            {
                double offset = elementHeader.ActualHeight / 2;
                // A leaf with a hidden expander starts the line after the expander's width instead
                // of at zero.
                Point p1 = new Point(expander.Visibility != Visibility.Visible ? expander.ActualWidth : 0, offset);
                Point p2 = parentExpander != null ? new Point(parentExpander.ActualWidth, parentExpander.ActualHeight) : new Point(0, offset);
                // Maps the parent-space point into the child's coordinates so both lines share one
                // space.
                Point p3 = parentElement.TransformToDescendant(element).Transform(p2);
                // Corner of the L: the parent expander's X at the child's header midline.
                Point p4 = new Point(p3.X, offset);
                Pen lineStroke = new Pen(Brushes.Gray, 0.5);

                drawingContext.DrawLine(lineStroke, p1, p4);
                drawingContext.DrawLine(lineStroke, p4, p3);
            }
        }
    }
}
