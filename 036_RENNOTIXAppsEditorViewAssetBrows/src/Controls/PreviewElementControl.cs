/*
 * Base user control for preview and detail views, giving them an ImageWidth that can be bound in
 * XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    public class PreviewElementControl : UserControl
    {
        public PreviewElementControl()
        {
        }

        /// <summary>
        /// The default must be the double literal 64.0, because WPF rejects a metadata default
        /// whose type differs from the registered Double type.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", 
            typeof(Double), typeof(PreviewElementControl), new FrameworkPropertyMetadata(64.0));

        public Double ImageWidth
        {
            get { return (Double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
    }
}
