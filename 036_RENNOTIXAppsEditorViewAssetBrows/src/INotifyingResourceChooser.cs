using System;
using RENNOTIX.Tools.Misc;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    /// <summary>
    /// A resource chooser that tells when its selection changes.
    /// </summary>
    public interface INotifyingResourceChooser : IResourceChooser
    {
        event EventHandler SelectionChanged;
    }
}
