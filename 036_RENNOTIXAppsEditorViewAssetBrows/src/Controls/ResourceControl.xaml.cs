/*
 * Dockable tool window that shows one texture resource view model at a time. Static entry points
 * find the window registered under DOCKKEY through the panel service, pass only
 * TexResourceViewModel instances, activate the window and assign Asset, whose setter raises
 * PropertyChanged so bound UI can refresh. SetViewModel ignores calls while the window is hidden,
 * while SetViewModelActivateWhenInvisible only requires the window to exist. Settings load and
 * save, Show, Hide and Dispose do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENNOTIX;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.WpfControls;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.WPF.UIUtility;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using JetBrains.Annotations;


namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    /// <summary>
    /// Interaction logic for ResourceControl.xaml
    /// </summary>
    public partial class ResourceControl : UserControl, IWpfToolWindow, IDisposable, IUserCustomizable, INotifyPropertyChanged
    {
        // constant definition
        public const string DOCKKEY = "DockKey_ResourceControl";

        /// <summary>
        /// Backing field for Asset; null until a texture resource model is assigned.
        /// </summary>
        private AssetAbstractViewModel asset;

        //
        // static utility functions
        //
        private static WpfToolWindow<ResourceControl> GetToolWindow()
        {
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            // The as cast yields null when the window under DOCKKEY is not a
            // WpfToolWindow<ResourceControl>, and both public callers return early on null.
            return panelService.GetToolWindow( DOCKKEY ) as WpfToolWindow<ResourceControl>;
        }

        private static void SetViewModel( AssetAbstractViewModel viewModel, WpfToolWindow<ResourceControl> toolWindow )
        {
            AssetAbstractViewModel newModel = null;
            // A null argument fails this type test too, so null and every other model type return
            // without touching the current asset.
            if ( viewModel is TexResourceViewModel )
                newModel = viewModel;
            
            // we do not react on anything else
            if ( newModel == null )
                return;

            // for other items we set the model accordingly
            toolWindow.Activate();
            // Activate runs even when the same model is set again, bringing the window forward
            // although the setter then raises no change.
            toolWindow.Control.Asset = newModel;
        }

        public static void SetViewModel( AssetAbstractViewModel viewModel ) 
        {
            WpfToolWindow<ResourceControl> toolWin = GetToolWindow();
            // The null check comes first so ToolWindowVisible is never read on a missing window; a
            // hidden window ignores the selection.
            if ( toolWin == null || !toolWin.ToolWindowVisible)
                return;

            SetViewModel(viewModel, toolWin );
        }

        /// <summary>
        /// Unlike SetViewModel, a hidden window is not skipped here; Activate in the private
        /// overload brings it up.
        /// </summary>
        public static void SetViewModelActivateWhenInvisible( AssetAbstractViewModel viewModel ) 
        {
            var toolWin = GetToolWindow();
            if (toolWin == null)
                return;
            SetViewModel(viewModel, toolWin );
        }

        #region public functions 

        public ResourceControl()
        {
            InitializeComponent();
            this.asset = null;
        }

        #endregion

        public void Dispose()
        {
        }

        #region IUserCustomizable implementation
        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }
        #endregion

        public void Show() { }
        public void Hide() { }

        #region IToolWindow Interface
        public string Title
        {
            get { return "Resource Viewer"; }
        }
        #endregion

        #region public function and properties

        public AssetAbstractViewModel Asset
        {
            get { return this.asset; }

            set
            {
                // Skipping equal values stops a repeated selection of the same model from raising
                // a redundant PropertyChanged.
                if ( this.asset != value )
                {
                    this.asset = value;
                    this.RaisePropertyChanged("Asset");
                }
            }
        }

        #endregion

        #region property changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Property name which changes raise event</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null )
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
