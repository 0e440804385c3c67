/*
 * Thumbnail variant of the preview element control that adds two boolean dependency properties,
 * NamesVisible and DetailsVisible, both defaulting to false, so bindings or styles can switch name
 * and detail display per control.
 */
using System.Windows.Controls;
using System.Xml.Serialization;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;


namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    public class PreviewElementThumbControl : PreviewElementControl
    {
        #region dependency properties

        /// <summary>
        /// The registered name must match the CLR wrapper's name for XAML binding to resolve it;
        /// metadata default false keeps names hidden until set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NamesVisibleProperty = System.Windows.DependencyProperty.Register(

            "NamesVisible", typeof(bool), typeof(PreviewElementThumbControl),  new System.Windows.FrameworkPropertyMetadata(false) );

        public bool NamesVisible
        {
            // XAML and bindings call GetValue and SetValue directly and skip this wrapper, so any
            // logic added here would not run for them.
            get { return (bool)GetValue(NamesVisibleProperty); }
            set { this.SetValue( NamesVisibleProperty, value ); }
        }
        #endregion

        #region dependency properties
        
        /// <summary>
        /// Registered the same way as NamesVisible, default false.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DetailsVisibleProperty = System.Windows.DependencyProperty.Register(

            "DetailsVisible", typeof(bool), typeof(PreviewElementThumbControl), new System.Windows.FrameworkPropertyMetadata(false));

        public bool DetailsVisible
        {
            get { return (bool)GetValue(DetailsVisibleProperty); }
            set { this.SetValue(DetailsVisibleProperty, value); }
        }
        #endregion
    }
}
