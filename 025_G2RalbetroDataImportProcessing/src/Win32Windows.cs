/*
 * Wraps a raw window handle as an IWin32Window, so it can be passed where WinForms expects an
 * owner window.
 */
using System;
using System.Windows.Forms;

namespace G2RalbetroDataImportProcessing
{
    internal class Win32Windows : IWin32Window
    {
        public Win32Windows(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
