using System;
using System.Windows.Forms;

namespace TextureMonger
{
    /// <summary>
    /// Names the channel check box whose value changed.
    /// </summary>
    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckBox CheckBox { get; set; }
    }
}
