/*
 * Serves as its own binding source: Show sets DataContext to the window, which exposes the Bricks
 * and Changes collections. Show subscribes to the DOM service and loads the current scene. Each
 * scene or document change rebuilds Bricks from scratch, sorted by name, and empties Changes. A
 * selection change in BricksList rebuilds Changes from GetChanges for every selected brick. Hide
 * unsubscribes, clears both collections and drops the DataContext, and Dispose only calls Hide.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

using RENNOTIX.Apps.Editor.View.BrickProperties.ViewModels;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.BrickProperties
{
    /// <summary>
    /// Lists the bricks of the current scene and, for the selected ones, what each brick changes:
    /// the roots and entities it adds, the entities it deletes and the properties it overrides.
    /// </summary>
    public partial class BrickPropertiesWindow : UserControl, IWpfToolWindow
    {
        /// <summary>
        /// Both collections are created once and afterwards only cleared and refilled, so bindings
        /// to them stay valid across scenes.
        /// </summary>
        private readonly ObservableCollection<BrickViewModel> bricks = new ObservableCollection<BrickViewModel>();
        private readonly ObservableCollection<BrickPropertyViewModel> changes = new ObservableCollection<BrickPropertyViewModel>();

        private IDOMService domService;
        private Scene scene;

        public BrickPropertiesWindow()
        {
            InitializeComponent();
        }

        public ObservableCollection<BrickViewModel> Bricks
        {
            get { return bricks; }
        }

        public ObservableCollection<BrickPropertyViewModel> Changes
        {
            get { return changes; }
        }

        #region IWpfToolWindow implementation

        public string Title
        {
            get { return "Brick Properties"; }
        }

        public void Show()
        {
            // DataContext is set before the scene loads, so the bindings are already in place when
            // the first bricks arrive.
            DataContext = this;

            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
            domService.SceneChanged += SetScene;
            SetScene(domService.CurrentScene);
        }

        public void Hide()
        {
            if (domService != null)
            {
                domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
                domService.SceneChanged -= SetScene;
                domService = null;
            }

            // Passing null empties both collections, so a hidden window keeps no bricks or change
            // rows.
            SetScene(null);
            DataContext = null;
        }

        public void Dispose()
        {
            Hide();
        }

        /// <summary>
        /// This window keeps no settings; both settings methods are empty.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        #endregion

        private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            SetScene(newCurrentDocument != null ? newCurrentDocument.SceneEntity : null);
        }

        private void SetScene(Scene newScene)
        {
            scene = newScene;

            // Changes is cleared first because its rows refer to bricks of the previous scene.
            changes.Clear();
            bricks.Clear();
            if (scene != null)
            {
                // Sorted by name with the default string comparer; for example, "Audio" comes
                // before "Lights".
                foreach (BrickFile brick in scene.Bricks.OrderBy(b => b.Name))
                {
                    bricks.Add(new BrickViewModel(brick));
                }
            }
        }

        private void BricksList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilt from scratch for the whole selection rather than from the items added or
            // removed in e. Rows are grouped per brick in SelectedItems order, and scene is the
            // field last set by SetScene.
            changes.Clear();
            foreach (BrickViewModel brick in BricksList.SelectedItems.OfType<BrickViewModel>())
            {
                foreach (BrickPropertyViewModel change in GetChanges(scene, brick.BrickFile))
                {
                    changes.Add(change);
                }
            }
        }

        /// <summary>
        /// The change rows of one brick: added roots, other added entities, deletes, then property
        /// overrides. A deleted or overridden entity the scene does not hold shows by its ID.
        /// </summary>
        internal static IEnumerable<BrickPropertyViewModel> GetChanges(Scene scene, BrickFile brick)
        {
            // As an iterator, this method reads the brick only while the caller enumerates. Roots
            // are copied to a list so they are read once and can be excluded in the next loop.
            // That LINQ Except works as a set operation and also drops duplicate entities.
            var roots = brick.RootEntities.ToList();
            foreach (Entity root in roots)
            {
                yield return new BrickPropertyViewModel(brick, BrickPropertyViewModel.Op.AddedRoot, root);
            }

            foreach (Entity entity in brick.AllEntities.Except(roots))
            {
                yield return new BrickPropertyViewModel(brick, BrickPropertyViewModel.Op.AddedEntity, entity);
            }

            foreach (var entityId in brick.OverrideDeletes)
            {
                yield return new BrickPropertyViewModel(brick, BrickPropertyViewModel.Op.Deleted, FindEntity(scene, entityId));
            }

            foreach (var propertyOverride in brick.PropertyOverrides.Values)
            {
                // One row for each value in PropertyOverrides, with the entity, property name and
                // value taken from the override.
                yield return new BrickPropertyViewModel(brick, BrickPropertyViewModel.Op.PropertyOverridden, FindEntity(scene, propertyOverride.EntityId))
                {
                    PropertyName = propertyOverride.PropertyName,
                    PropertyValue = propertyOverride.PropertyValue
                };
            }
        }

        private static Entity FindEntity(Scene scene, Tools.G2Utility.EntityID entityId)
        {
            Entity entity = scene != null ? scene.FindEntity(entityId) : null;
            // When there is no scene or no entity with that ID, a dummy entity is built from the
            // ID, named by its ToString text, so every row still has an entity.
            return entity ?? Entity.CreateIdentityIdDummy(entityId, entityId.ToString());
        }
    }
}
