using System;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Contains static helpers for dealing with re-focus issues.
    /// </summary>
    public static class RefocusUtil
    {
        /// <summary>
        /// This interface allows a re-focus focus to be refocused.
        /// </summary>
        public interface ICanFocusWrapper
        {
            void FocusWrapper(IPropertyWrapper wrapper);
        }

        /// <summary>
        /// Finds the closest parent control that supports refocus, and tells it to refocus.
        /// </summary>
        [Obsolete]
        public static void FocusWrapper(Control control, IPropertyWrapper wrapper)
        {
            // Starts from the parent, so the control itself is never asked even if it implements
            // ICanFocusWrapper.
            Control parent = control.Parent;
            while (parent != null && !(parent is ICanFocusWrapper))
            {
                parent = parent.Parent;
            }

            // Does nothing when no ancestor implements ICanFocusWrapper, so the request is
            // silently dropped.
            ICanFocusWrapper c = parent as ICanFocusWrapper;
            if (c != null)
            {
                c.FocusWrapper(wrapper);
            }
        }
    }
}
