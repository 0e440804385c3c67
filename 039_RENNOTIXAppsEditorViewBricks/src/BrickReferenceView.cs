/*
 * Shows the bricks of the editor's current document in a left list. For the brick selected there,
 * two lists on the right show the bricks it references and the bricks that reference it. Show
 * subscribes to the DOM service, and SetDocument moves the file-added and file-removed handlers
 * onto the new document. Each such event calls UpdateBricks, which rebuilds the left list from the
 * document's BrickFile entries. View models are cached per BrickFile so a brick keeps one view
 * model, and the right lists follow the selection through bindings to the selected view model's
 * Referenced and BackReferenced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.Bricks.Controls;
using RENNOTIX.Apps.Editor.View.Bricks.ViewModel;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
	/// <summary>
	/// The Bricks window: the bricks of the current document on the left, and for the selected
	/// brick the bricks it references and the bricks that reference it on the right.
	/// </summary>
	public class BrickReferenceView : UserControl, IWpfToolWindow, IBrickViewModelManager
	{
		/// <summary>
		/// Key suffix under which the left column's width is stored; the caller's prefix is put in
		/// front of it.
		/// </summary>
		private const string BROWSER_WIDTH_SETTING = "BrickBrowserWidth";

		/// <summary>
		/// One view model per brick file; entries are added only by GetBrickViewModel and removed
		/// only by UpdateBricks.
		/// </summary>
		private readonly Dictionary<BrickFile, BrickViewModel> viewModels = new Dictionary<BrickFile, BrickViewModel>();
		/// <summary>
		/// Items of the left list, cleared and refilled on each UpdateBricks; the right lists take
		/// their items from the selected view model instead.
		/// </summary>
		private readonly ObservableCollection<BrickViewModel> bricks = new ObservableCollection<BrickViewModel>();
		private readonly BrickListView brickBrowser;
		private readonly BrickListView brickReferenceBrowser;
		private readonly BrickListView brickReferenced;
		private readonly ColumnDefinition browserColumn;
		private IDOMService domService;
		private EntityDocument document;

		public BrickReferenceView()
		{
			brickBrowser = CreateList(true);
			brickBrowser.ItemsSource = bricks;
			// The left list accepts a drop only when the dragged data carries resource IDs, and
			// loads those IDs as bricks.
			brickBrowser.CheckCanDrop = (e, canDrop) => canDrop.Value = e.HasResourceIds;
			brickBrowser.BricksDrop = e => BrickViewActions.LoadBricks(e.ResourceIds);
			brickBrowser.ContextMenu = CreateMenu(brickBrowser,
				new KeyValuePair<string, ICommand>("Create empty brick...", Commands.CreateEmptyBrick),
				new KeyValuePair<string, ICommand>("Load brick...", Commands.BrowseForBrick),
				new KeyValuePair<string, ICommand>("Unload", Commands.UnloadSelectedBricks),
				new KeyValuePair<string, ICommand>("Select entities", Commands.SelectBrickEntities),
				new KeyValuePair<string, ICommand>("Check out", Commands.CheckOutSelectedBricks));

			brickReferenceBrowser = CreateList(false);
			// Bound to the left list's SelectedItem, so this list changes with every selection in
			// the left list.
			brickReferenceBrowser.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedItem.Referenced") { Source = brickBrowser });
			// A drop needs dragged brick view models and a selected brick on the left, which
			// becomes the referencing brick passed to AddBrickReferences.
			brickReferenceBrowser.CheckCanDrop = (e, canDrop) => canDrop.Value = e.HasBrickViewModels && SelectedBrickBrowserBrickFile != null;
			brickReferenceBrowser.BricksDrop = e => BrickViewActions.AddBrickReferences(SelectedBrickBrowserBrickFile, e.BrickFiles);
			brickReferenceBrowser.ContextMenu = CreateMenu(brickReferenceBrowser,
				new KeyValuePair<string, ICommand>("Remove reference", Commands.RemoveSelectedBrickReferences),
				new KeyValuePair<string, ICommand>("Select entities", Commands.SelectBrickEntities));

			// Lists the bricks that reference the selected one; unlike the other two lists it gets
			// no drop handlers, and its menu only selects entities.
			brickReferenced = CreateList(false);
			brickReferenced.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedItem.BackReferenced") { Source = brickBrowser });
			brickReferenced.ContextMenu = CreateMenu(brickReferenced,
				new KeyValuePair<string, ICommand>("Select entities", Commands.SelectBrickEntities));

			BrickCommandBindings.Create(this, brickBrowser, brickReferenceBrowser, brickReferenced);

			// Right half: two rows of equal height, references above and back-references below,
			// placed in the third column of the root grid.
			var right = new Grid();
			right.RowDefinitions.Add(new RowDefinition());
			right.RowDefinitions.Add(new RowDefinition());
			right.Children.Add(CreateGroup("References", brickReferenceBrowser, 0));
			right.Children.Add(CreateGroup("Referenced by", brickReferenced, 1));
			Grid.SetColumn(right, 2);

			var splitter = new GridSplitter { Width = 4, HorizontalAlignment = HorizontalAlignment.Stretch };
			Grid.SetColumn(splitter, 1);

			// Three columns: the left list sized by browserColumn, the splitter at its own width,
			// and the right half. Both outer columns start at one star each and split the space
			// evenly until a saved width is loaded.
			var root = new Grid();
			browserColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
			root.ColumnDefinitions.Add(browserColumn);
			root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			root.Children.Add(CreateGroup("Bricks", brickBrowser, 0));
			root.Children.Add(splitter);
			root.Children.Add(right);
			Content = root;
		}

		public string Title
		{
			get { return "Bricks"; }
		}

		public EntityFile MainFile
		{
			// Null while no document is set, i.e. before Show or after Hide.
			get { return document != null ? document.MainFile : null; }
		}

		public BrickFile SelectedBrickBrowserBrickFile
		{
			get
			{
				var selected = brickBrowser.SelectedItem as BrickViewModel;
				return selected != null ? selected.BrickFile : null;
			}
		}

		public DataGrid BrickBrowser
		{
			get { return brickBrowser; }
		}

		public DataGrid BrickReferenceBrowser
		{
			get { return brickReferenceBrowser; }
		}

		public DataGrid BrickReferenced
		{
			get { return brickReferenced; }
		}

		/// <summary>
		/// Returns the cached view model of the file, or makes and caches one; the file is a
		/// dictionary key, so it must not be null.
		/// </summary>
		public BrickViewModel GetBrickViewModel(BrickFile brickFile)
		{
			BrickViewModel viewModel;
			if (!viewModels.TryGetValue(brickFile, out viewModel))
			{
				viewModel = new BrickViewModel(this, brickFile);
				viewModels.Add(brickFile, viewModel);
			}
			return viewModel;
		}

		/// <summary>
		/// Follows the current document while the window is shown.
		/// </summary>
		public void Show()
		{
			// The service is kept so that Hide removes the handler from the same instance. The
			// list is filled at once from the workspace's current document rather than waiting for
			// a change event.
			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
			SetDocument(DisposableSingleton<Workspace>.Instance.CurrentDocument);
		}

		public void Hide()
		{
			// Hide can run without an earlier Show, e.g. from Dispose, so the service may be null
			// here.
			if (domService != null)
			{
				domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
				domService = null;
			}
			SetDocument(null);
		}

		public void Dispose()
		{
			Hide();
		}

		public void LoadSettings(string prefix, IUserSettings settings)
		{
			double width;
			// A missing, zero or negative width keeps the star sizing.
			if (settings.TryGetSetting(prefix + BROWSER_WIDTH_SETTING, out width) && width > 0)
			{
				// A pixel width replaces the star sizing, so the left column keeps this width and
				// the right column takes the rest.
				browserColumn.Width = new GridLength(width);
			}
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			// Stores the rendered width, which is 0 if the control was never laid out;
			// LoadSettings ignores 0.
			settings.SetUserSetting(prefix + BROWSER_WIDTH_SETTING, browserColumn.ActualWidth);
		}

		private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			// A document that is not an EntityDocument counts as none and empties the list.
			SetDocument(newCurrentDocument as EntityDocument);
		}

		private void SetDocument(EntityDocument newDocument)
		{
			// Handlers leave the old document before the switch, so a replaced document no longer
			// triggers updates here.
			if (document != null)
			{
				document.EntityFileAdded -= OnEntityFilesChanged;
				document.EntityFileRemoved -= OnEntityFilesChanged;
			}
			document = newDocument;
			if (document != null)
			{
				document.EntityFileAdded += OnEntityFilesChanged;
				document.EntityFileRemoved += OnEntityFilesChanged;
			}
			UpdateBricks();
		}

		private void OnEntityFilesChanged(EntityDocument sender, EntityFile file)
		{
			UpdateBricks();
		}

		/// <summary>
		/// Lists the document's bricks; view models of files that left the document are dropped.
		/// </summary>
		private void UpdateBricks()
		{
			// With no document the file list is empty, so every cached view model is dropped
			// below.
			var brickFiles = document != null ? document.AllFiles.OfType<BrickFile>().ToList() : new List<BrickFile>();
			// The keys are copied first because removing entries while enumerating the dictionary
			// would throw. Example: the cache holds A and B and the document now has B and C, so A
			// is removed, B is reused and C is made.
			foreach (var gone in viewModels.Keys.Except(brickFiles).ToList())
			{
				viewModels.Remove(gone);
			}
			bricks.Clear();
			foreach (var brickFile in brickFiles)
			{
				var viewModel = GetBrickViewModel(brickFile);
				// Reused view models are invalidated because the document's set of files has
				// changed.
				viewModel.Invalidate();
				bricks.Add(viewModel);
			}
		}

		private static BrickListView CreateList(bool allowDrag)
		{
			// Every list accepts drops; only the list made with allowDrag true, the left one, lets
			// bricks be dragged out.
			var list = new BrickListView { AllowBricksDrag = allowDrag, AllowDrop = true };
			list.Columns.Add(new DataGridTextColumn { Binding = new Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
			var rowStyle = new Style(typeof(DataGridRow));
			rowStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("ReferenceTooltipText")));
			list.RowStyle = rowStyle;
			return list;
		}

		private static ContextMenu CreateMenu(BrickListView list, params KeyValuePair<string, ICommand>[] entries)
		{
			var menu = new ContextMenu();
			foreach (var entry in entries)
			{
				// The list is both parameter and target, so a command shared by several lists
				// knows which list to act on.
				menu.Items.Add(new MenuItem { Header = entry.Key, Command = entry.Value, CommandParameter = list, CommandTarget = list });
			}
			return menu;
		}

		private static GroupBox CreateGroup(string header, UIElement content, int row)
		{
			var group = new GroupBox { Header = header, Content = content };
			Grid.SetRow(group, row);
			return group;
		}
	}
}
