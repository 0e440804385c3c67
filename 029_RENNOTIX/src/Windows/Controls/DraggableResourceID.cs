/*
 * A content control that can be dragged to carry its ResourceID. A left-button press records the
 * start point, and a later move with the button still held starts a Link drag once the pointer has
 * moved past the system drag threshold. The payload is a DataObject stored under the "ResourceID"
 * format. Move events coming from a nested DraggableResourceId are left for that inner control to
 * handle.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Diag = System.Diagnostics;

namespace RENNOTIX.Windows.Controls
{
    public class DraggableResourceId : ContentControl
    {
        private static DependencyProperty ResourceIDProperty;

        static DraggableResourceId()
        {
            ResourceIDProperty = DependencyProperty.Register("ResourceID",
                typeof(ResourceID), typeof(DraggableResourceId));
            // The overridden default style key makes WPF look up this control's template in a
            // theme style keyed by its own type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DraggableResourceId), 
                new FrameworkPropertyMetadata(typeof(DraggableResourceId)));
        }

        public DraggableResourceId()
        {
            // Preview events are used so that the press position is recorded even when child
            // content handles the mouse itself.
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewLeftMouseButtonDown);
            PreviewMouseMove += new MouseEventHandler(OnMouseMove);
        }

        public ResourceID ResourceID
        {
            get { return (ResourceID)GetValue(ResourceIDProperty); }
            set { SetValue(ResourceIDProperty, value); }
        }

        private Point _start;

        private void OnPreviewLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(this);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            //Make sure we actually have a resource to drag
            if (ResourceID == null || e.OriginalSource == null) 
                return;
            
            //Filter out events that are not sent from us
            Control ctrl = VisualTreeHelperEx.FindAncestor<DraggableResourceId>((DependencyObject)e.OriginalSource);
                
            //make sure we grabbed the root control
            if (ctrl != this)
                return;

            Point pos = e.GetPosition(this);
            // For example, a start of (10,10) and a current position of (13,10) give a difference
            // of (-3,0); with a horizontal minimum of 4, neither axis exceeds its threshold and no
            // drag starts.
            Vector diff = _start - pos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DataObject dragData = new DataObject("ResourceID", ResourceID);
                    // DoDragDrop blocks until the drop completes or is cancelled, and only a Link
                    // effect is offered to targets.
                    DragDrop.DoDragDrop(this, dragData, DragDropEffects.Link);
                }
            }
        }
    }
}
