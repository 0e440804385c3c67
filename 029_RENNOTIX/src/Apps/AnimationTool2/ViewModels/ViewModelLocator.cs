/*
 * Exposes the main view models as properties. Each one is resolved from CompositionHost's
 * container by its export contract name every time it is read, and this class keeps no instances
 * of its own.
 */
using RENNOTIX.ComponentModel.Composition;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public class ViewModelLocator
    {
        public MainWindowViewModel MainWindowViewModel
        {
            get { return GetViewModel<MainWindowViewModel>("MainWindowViewModel"); }
        }

        public EngineViewModel EngineViewModel
        {
            get { return GetViewModel<EngineViewModel>("EngineViewModel"); }
        }

        public ResourceBrowserViewModel ResourceBrowserViewModel
        {
            get { return GetViewModel<ResourceBrowserViewModel>("ResourceBrowserViewModel"); }
        }

        public OpenAnimationsViewModel OpenAnimationsViewModel
        {
            get { return GetViewModel<OpenAnimationsViewModel>("OpenAnimationsViewModel"); }
        }

        /// <summary>
        /// The name passed here must match the contract name the view model is exported under.
        /// </summary>
        private T GetViewModel<T>(string name)
        {
            return CompositionHost.Container.GetExportedValue<T>(name);
        }
    }
}
