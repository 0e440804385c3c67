/*
 * Helpers that search WPF element trees for an element of a given type. FindVisualChild searches
 * downward through the visual tree. FindVisualParent and FindVisualViaLogicalObject search upward,
 * starting at the element itself.
 */
using System.Windows;
using System.Windows.Media;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public static class Extensions
    {
        public static T FindVisualChild<T>(this Visual visual) where T : Visual
        {
            // Depth-first: each child is tested before its own subtree, and the subtree is
            // searched before the next sibling, so the first match in that order wins; the
            // starting visual itself is never returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }

        public static T FindVisualParent<T>(this DependencyObject o) where T : class
        {
            DependencyObject curParent = o;

            while (curParent != null)
            {
                // Exact type comparison: an element of a class derived from T does not match,
                // unlike the is T test in FindVisualViaLogicalObject.
                if (curParent.GetType() == typeof(T))
                {
                    return curParent as T;
                }

                curParent = VisualTreeHelper.GetParent(curParent);
            }

            return null;
        }

        public static T FindVisualViaLogicalObject<T>(object sourceObject) where T : class
        {
            // Anything that is not a DependencyObject becomes null here, and the method returns
            // null.
            var o = sourceObject as DependencyObject;

            // is this a logical object? only go up (across) the logical tree elements
            // not the visual ones
            while (o is ContentElement)
            {
                // Content elements such as document parts are not visuals, so the climb uses
                // logical parents until it reaches a visual element.
                o = LogicalTreeHelper.GetParent(o);
            }

            // go upwards through the visual tree until we find a visual object that matches our type
            while (o != null && !(o is T))
            {
                o = VisualTreeHelper.GetParent(o);
            }

            return o as T;
        }

    }
}
