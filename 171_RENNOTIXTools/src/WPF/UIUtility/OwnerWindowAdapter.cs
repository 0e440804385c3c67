/*
 * Presents the native handle of the WPF Window containing an element as a Windows Forms
 * IWin32Window, for APIs that take a WinForms owner.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public sealed class OwnerWindowAdapter : System.Windows.Forms.IWin32Window
    {
        public OwnerWindowAdapter(FrameworkElement element)
        {
            FrameworkElement owner = element;
            while(true)
            {
                G2Debug.Assert(owner != null, "Element must have window as ancestor to use OwnerWindowAdapter.");

                if (owner is Window)
                {
                    m_windowHelper = new WindowInteropHelper((Window)owner);
                    return;
                }
                // This climbs the logical tree through Parent, not the visual tree, and the cast
                // expects each parent to be a FrameworkElement.
                owner = (FrameworkElement)owner.Parent;
            }
        }

        public System.IntPtr Handle
        {
            get { return m_windowHelper.Handle; }
        }

        private readonly WindowInteropHelper m_windowHelper;
    }
}
