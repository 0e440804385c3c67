/*
 * Builds the main window's docking layout at startup. It registers three tool windows, each
 * holding content whose view model comes from the locator resource. It then keeps one document
 * window per entry in the open-animations document collection. The main window view model raises
 * activation events, which bring the matching tool window forward. Collection-change notifications
 * add and remove document windows, so the dock site follows the documents list after construction.
 */
namespace RENNOTIX.Apps.AnimationTool2.Views
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using ActiproSoftware.Windows.Controls.Docking;
    using RENNOTIX.Apps.AnimationTool2.ViewModels;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Layout and bindings come from the XAML; the dock site gets the tool windows, with their
        /// view models from the locator, and a document window for each open document.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Both the locator resource and the DataContext are expected from the XAML, so they
            // are only available after InitializeComponent; either cast throws if the resource or
            // the DataContext has another type.
            var locator = (ViewModelLocator)Resources["Locator"];
            var viewModel = (MainWindowViewModel)DataContext;

            ToolWindow engineWindow = AddToolWindow("EngineWindow", "Engine", new EngineToolWindow { DataContext = locator.EngineViewModel });
            var openAnimations = new ListBox { DataContext = locator.OpenAnimationsViewModel, DisplayMemberPath = "DisplayTitle" };
            openAnimations.SetBinding(ItemsControl.ItemsSourceProperty, "Documents");
            // The two-way binding ties the list's selection to the main view model's
            // PrimaryDocument, so picking an entry sets the primary document and changing
            // PrimaryDocument moves the selection.
            openAnimations.SetBinding(Selector.SelectedItemProperty, new Binding("PrimaryDocument") { Source = viewModel, Mode = BindingMode.TwoWay });
            ToolWindow openAnimationsWindow = AddToolWindow("OpenAnimationsWindow", "Open Animations", openAnimations);
            ToolWindow resourceBrowserWindow = AddToolWindow("ResourceBrowserWindow", "Resource Browser", new ResourceBrowserWindow { DataContext = locator.ResourceBrowserViewModel });
            // The handler closes over the local window variable, so the view model can activate
            // the tool window without holding a reference to it.
            viewModel.ActivateEngineWindow += delegate { engineWindow.Activate(); };
            viewModel.ActivateOpenAnimationsWindow += delegate { openAnimationsWindow.Activate(); };
            viewModel.ActivateResourceBrowserWindow += delegate { resourceBrowserWindow.Activate(); };

            // Windows for the documents already open are created before subscribing, so later
            // additions arrive only through OnDocumentsChanged and none is added twice.
            var documents = locator.OpenAnimationsViewModel.Documents;
            foreach (DocumentViewModelBase document in documents)
            {
                AddDocumentWindow(document);
            }
            documents.CollectionChanged += OnDocumentsChanged;
        }

        private ToolWindow AddToolWindow(string name, string title, object content)
        {
            var window = new ToolWindow { Name = name, Header = title, Content = content };
            _dockSite.RegisterWindow(window);
            return window;
        }

        private void AddDocumentWindow(DocumentViewModelBase document)
        {
            // The window's Content is the view model itself, which is what OnDocumentsChanged
            // compares against to find the window again on removal.
            var window = new DocumentWindow { Content = document };
            window.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("DisplayTitle") { Source = document });
            _dockSite.RegisterWindow(window);
        }

        private void OnDocumentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // Copying the matches with ToList first means unregistering a window does not
                // change the sequence still being enumerated.
                foreach (DocumentWindow window in _dockSite.DocumentWindows.Where(w => e.OldItems.Contains(w.Content)).ToList())
                {
                    _dockSite.UnregisterWindow(window);
                }
            }
            if (e.NewItems != null)
            {
                foreach (DocumentViewModelBase document in e.NewItems)
                {
                    AddDocumentWindow(document);
                }
            }
        }
    }
}
