using System.Collections.Generic;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    /// <summary>
    /// Receives the results of a BackgroundSearchOperation batch by batch, then its end.
    /// </summary>
    public interface IBackgroundSearchResponder
    {
        void UpdateSearch(IEnumerable<Asset> results);
        void FinishSearch(bool cancelled);
    }
}
