/*
 * Holds one extension's name and two flags for binding. Each setter returns early when the value
 * is unchanged and otherwise raises PropertyChanged, so bindings hear only of real changes. Name
 * is set once, in the constructor.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    /// <summary>
    /// One resource extension of the extension filter: whether its assets are shown, and whether
    /// the current profile includes it.
    /// </summary>
    public class ExtensionViewModel : ViewModelBase<ExtensionViewModel>
    {
        private bool isShown;
        /// <summary>
        /// Starts true, so an extension stays enabled until something sets it to false. IsShown, by
        /// contrast, starts from the constructor argument.
        /// </summary>
        private bool isIncludedInProfile = true;

        public ExtensionViewModel(string name, bool isShown)
        {
            Name = name;
            this.isShown = isShown;
        }

        public string Name { get; private set; }

        public bool IsShown
        {
            get { return isShown; }
            set
            {
                if (isShown == value)
                    return;
                isShown = value;
                RaisePropertyChanged();
            }
        }

        public bool IsIncludedInProfile
        {
            get { return isIncludedInProfile; }
            set
            {
                if (isIncludedInProfile == value)
                    return;
                isIncludedInProfile = value;
                RaisePropertyChanged();
            }
        }
    }
}
