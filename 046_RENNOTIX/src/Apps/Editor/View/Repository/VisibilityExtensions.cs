/*
 * Turns a bool into a WPF Visibility: true gives Visible, false gives Collapsed, so hidden
 * elements take no layout space.
 */
namespace RENNOTIX.Apps.Editor.View.Repository
{
    using System.Windows;

    public static class VisibilityExtensions
    {
        public static Visibility ToVisibility(this bool value)
        {
            return value ? Visibility.Visible : Visibility.Collapsed;
        }

    }
}
