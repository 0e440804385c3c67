/*
 * Wraps a WPF user control in a docking tool window, embedding it through a WinForms host control.
 * When no control or key is passed, the constructors create the control and derive the dock key
 * from the control type. The window's visibility changes are forwarded to the control's Show or
 * Hide, and loading and saving settings is handed to the control.
 */
using System;
using System.Windows.Forms;
using System.Windows.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.Editor.View.WpfToolWindow
{
    public class WpfToolWindow<TWpfControl> : WpfToolWindowBase where TWpfControl : System.Windows.Controls.UserControl, IWpfToolWindow
    {
        /// <summary>
        /// This is the last visibility sent to the control. It starts false, so a first "hidden"
        /// notification calls nothing.
        /// </summary>
        private bool isShown;

        public WpfToolWindow() : this( CalculateDockKey() )
        { }

        /// <summary>
        /// Creates the control through its public parameterless constructor, and Activator throws
        /// if the type has none.
        /// </summary>
        public WpfToolWindow( string key ) : this( InstantiateControl(), key )
        { }

        public WpfToolWindow( TWpfControl control ) : this( control, CalculateDockKey() )
        { }

        public WpfToolWindow( TWpfControl control, string key )
        {
            Key = key;
            Control = control;
            HostControl = WinFormsUtil.EmbedWpf( this, Control );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        public TWpfControl Control { get; private set; }

        public System.Windows.Forms.Control HostControl { get; private set; }

        /// <summary>
        /// The title is always read from the control, and any value assigned is discarded.
        /// </summary>
        public override string Text
        {
            get { return Control.Title; }
            set
            { }
        }

        protected override void OnToolWindowVisibleChanged()
        {
            IsShown = ToolWindowVisible;

            base.OnToolWindowVisibleChanged();
        }

        public override void LoadSettings( string prefix, IUserSettings settings )
        {
            Control.LoadSettings( prefix, settings );
        }

        public override void SaveSettings( string prefix, IUserSettings settings )
        {
            Control.SaveSettings( prefix, settings );
        }

        private bool IsShown
        {
            set
            {
                // Only real changes reach the control, so repeated notifications with the same
                // visibility call Show or Hide once.
                if( isShown != value )
                {
                    isShown = value;

                    if( isShown )
                    {
                        Control.Show();
                    }
                    else
                    {
                        Control.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// A control type named LayersView gives "DockKey_LayersView", so all windows of one
        /// control type share a key unless one is passed.
        /// </summary>
        private static string CalculateDockKey()
        {
            return "DockKey_" + typeof ( TWpfControl ).Name;
        }

        private static TWpfControl InstantiateControl()
        {
            return (TWpfControl)Activator.CreateInstance( typeof ( TWpfControl ) );
        }
    }
}
