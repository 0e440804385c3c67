/*
 * Event data holding one public bool, set by the constructor and read by handlers as
 * NeedsToBeSaved.
 */
using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class NeedsToBeSavedChangedEventArgs : EventArgs
    {
        public bool NeedsToBeSaved;

        public NeedsToBeSavedChangedEventArgs(bool needsToBeSaved)
        {
            NeedsToBeSaved = needsToBeSaved;
        }
    }
}
