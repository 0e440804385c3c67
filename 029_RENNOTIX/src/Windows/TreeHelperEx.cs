using System.Windows;
using System.Windows.Media;

namespace RENNOTIX.Windows
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The first descendant (depth first) whose Name is the given one, or null.
        /// </summary>
        public static FrameworkElement FindChildByName(DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; ++i)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var element = child as FrameworkElement;
                if (element != null && element.Name == name)
                    return element;
                var found = FindChildByName(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The element itself or its nearest visual ancestor of the given type, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }
    }

    public static class LogicalTreeHelperEx
    {
        /// <summary>
        /// The nearest logical ancestor of the given type, or null.
        /// </summary>
        public static T FindAncestorByType<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = LogicalTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
                parent = LogicalTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}
