/*
 * Event data carrying one settable OldName string for name-change handlers.
 */
using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class NameChangedEventArgs : EventArgs
    {
        public string OldName { get; set; }
    }
}
