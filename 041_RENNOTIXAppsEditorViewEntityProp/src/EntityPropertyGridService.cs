/*
 * Registers the entity property grid as a dock window with the panel service, keeps the wrapper
 * manager's scene in step with the current document, and keeps a map from data types to property
 * editor factories. The view is created lazily through GetViewInstance, and each call to that
 * method first raises ReadyForPropertyEditors; this service's own handler for that event registers
 * the built-in factories. Error messages whose origin is an entity property navigate here: the
 * entity is selected, the dock window is activated and the named property is selected. Shutdown
 * removes that navigation and disposes the wrapper manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Apps.Editor.View.EntityPropertyGrid.Properties;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Addons.PropertyEditors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;
using RENNOTIX.ToolsBase.View.EntityPropertyGrid;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Services;
using JetBrains.Annotations;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using EntityPropertyOrigin = RENNOTIX.Base.Model.EntityValidation.EntityPropertyOrigin;

namespace RENNOTIX.Apps.Editor.View.EntityPropertyGrid {
    [PluginDependency(typeof (IPanelService))]
    [PluginService(Description = "Second entity property grid", Version = "1.0.0.0")]
    [PluginDependency(typeof (IEditorSettingsService))]
    [PluginDependency(typeof (IDOMService))]
    [PluginDependency(typeof (IUserSettingsService))]
    public sealed class EntityPropertyGridService : IEntityPropertyGridService, IPlugin, IEntityPropertyGridControlHost, IErrorMessageNavigation {
        private const string DockKey = "DockKey_PropertyView";

        /// <summary>
        /// Maps a data type to the factories registered for it; a factory supporting several types
        /// is added once under each of its SupportedTypes.
        /// </summary>
        private readonly MultiMap<Type, IPropertyEditorFactory> factories = new MultiMap<Type, IPropertyEditorFactory>();

        /// <summary>
        /// Assigned in OnReadyForPropertyEditors, so it is null until the view has first been
        /// requested.
        /// </summary>
        private SpinnerPropertyEditorFactory spinnerFactory;

        private EntityPropertyGridView view;

        private EntityPropertyWrapperManager wrapperManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceManager">service provider</param>
        [PluginStartup]
        public EntityPropertyGridService(IServiceManager serviceManager) {
            IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
            // GetViewInstance is handed over as a callback, so no view exists until the panel
            // service asks for this dock window.
            panelService.RegisterDockWindow(GetViewInstance, DockKey);
            panelService.Closing += PanelServiceClosing;

            wrapperManager = new EntityPropertyWrapperManager();

            IDOMService domService = serviceManager.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanging += DomServiceCurrentDocumentChanging;
            domService.CurrentDocumentChanged += DomServiceCurrentDocumentChanged;

            // Seeds the scene from the document already open; later switches arrive through
            // DomServiceCurrentDocumentChanged.
            wrapperManager.Scene = domService.CurrentScene;

            // Subscribes this service's own handler, so the built-in factories are registered
            // alongside those of any other subscribers.
            ReadyForPropertyEditors += OnReadyForPropertyEditors;

            // The Properties View action and the entity type settings are set up only once the
            // panel service reports that initialization has finished.
            panelService.InitializationFinished += PanelServiceInitializationFinished;

            // Makes this service the navigation target for errors whose origin is an
            // EntityPropertyOrigin; see GoTo.
            DisposableSingleton<ErrorManager>.Instance.AddNavigation(typeof(EntityPropertyOrigin), this);
        }

        public event ReadyForPropertyEditorsHandler ReadyForPropertyEditors;

        public bool DefaultManagerFrozen {
            get { return wrapperManager.Frozen; }
        }

        /// <summary>
        /// Inherited from IPlugin interface.
        /// </summary>
        [PluginCanClose]
        [UsedImplicitly]
        public bool CanClose() {
            return true;
        }

        /// <summary>
        /// Inherited from IPlugin interface.
        /// </summary>
        [PluginShutdown]
        [UsedImplicitly]
        public void Shutdown() {
            DisposableSingleton<ErrorManager>.Instance.RemoveNavigation(this);
            DisposableUtil.DisposeAndNull(ref wrapperManager);
        }

        /// <summary>
        /// Resolves the origin back to a live entity. A missing scene or an origin of another type
        /// returns silently, while a vanished entity or a failed property selection shows a
        /// warning.
        /// </summary>
        public void GoTo(IErrorMessageOrigin origin) {
            IDOMService domSvc = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            if (domSvc == null || domSvc.CurrentScene == null) return;
            var propOrigin = origin as EntityPropertyOrigin;
            if (propOrigin == null) return;
            var entityData = propOrigin.EntityData;
            if (entityData == null) {
                Dialog.ShowWarning("Entity is no longer in the scene.");
                return;
            }

            // The origin only carries the entity's data, so the lookup by ID confirms the entity
            // still exists in the current scene.
            Entity entity = domSvc.CurrentScene.FindEntity(entityData.ID);
            if (entity == null) {
                Dialog.ShowWarning("Entity is no longer in the scene.");
                return;
            }
            if (!SelectProperty(entity, propOrigin.PropertyName)) {
                Dialog.ShowWarning(string.Format("Property {0} could not be selected.", propOrigin.Name));
            }
        }

        /// <summary>
        /// Selects the entity first, then activates the dock window. If no view exists after
        /// activation, the method returns true without selecting the property; otherwise the result
        /// is the view's own.
        /// </summary>
        public bool SelectProperty(Entity entity, string propertyName) {
            CoreEntityCommands.SelectEntities(new[] {entity});

            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(DockKey);
            if (view == null) return true;
            view.Unfreeze();
            return view.SelectProperty(propertyName);
        }

        public void AddPropertyEditorFactory(IPropertyEditorFactory factory) {
            foreach (Type type in factory.SupportedTypes) {
                factories.Add(type, factory);
            }
        }

        /// <summary>
        /// With no factory for the data type, enum types get the enum editor factory and all other
        /// types get null. Otherwise the comma-separated "Editors" constraint is tried name by
        /// name, and the first name matching a registered factory wins. Names are compared exactly
        /// as split, so a space after a comma becomes part of the name. Example: for the constraint
        /// "A,B", where only B is registered for the type, B is returned. With no constraint or no
        /// match, the first factory in the list is returned.
        /// </summary>
        public IPropertyEditorFactory GetFactory(PropertyInfo propertyInfo) {
            List<IPropertyEditorFactory> factories = this.factories[TypeInfoManager.GetType(propertyInfo.DataTypeID)];

            if (factories.Count == 0) {
                //no editors found, check for enum
                DynamicType type = TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID);
                if (type is EnumType) return Singleton<EnumPropertyEditorFactory>.Instance;

                return null;
            }
            Dictionary<string, string> parsedConstraintText = propertyInfo.ParsedConstraintText;
            string editorConstraint;
            if (parsedConstraintText.TryGetValue("Editors", out editorConstraint)) {
                string[] editors = editorConstraint.Split(',');
                for (int i = 0; i < editors.Length; i++) {
                    string propEditor = editors[i];
                    IPropertyEditorFactory preferred = factories.Find(f => f.Name == propEditor);
                    if (preferred != null) {
                        return preferred;
                    }
                }
            }
            return factories[0];
        }

        public IPropertyEditorFactory GetDefaultFactory() {
            return Singleton<DefaultPropertyEditorFactory>.Instance;
        }

        /// <summary>
        /// Example: the component "View" gives "EntityPropertyGridService.View.", the prefix the
        /// view uses both to load and to save its settings.
        /// </summary>
        internal static string GetUserSettingsPrefix(string component) {
            return "EntityPropertyGridService." + component + ".";
        }

        public IPropertyEditorFactory SpinnerFactory {
            get { return spinnerFactory; }
        }

        public IPropertyEditorFactory VectorSpinnersFactory { get; private set; }

        /// <summary>
        /// Closes every fly-out and floating editor window before the current document is replaced.
        /// </summary>
        private static void DomServiceCurrentDocumentChanging() {
            FlyOutPropertyEditorToolWindow.CloseAllWindows();
            EntityPropertyGridFloatingWindow.CloseAllWindows();
        }

        private void DomServiceCurrentDocumentChanged(IEntityDocument newCurrentDocument) {
            // A null document clears the scene from the wrapper manager.
            wrapperManager.Scene = (newCurrentDocument != null) ? newCurrentDocument.SceneEntity : null;
        }

        /// <summary>
        /// Raises ReadyForPropertyEditors on every call, then returns the cached view, or creates
        /// it once with this service and the shared wrapper manager.
        /// </summary>
        private EntityPropertyGridView GetViewInstance() {
            if (ReadyForPropertyEditors != null)
                ReadyForPropertyEditors(this);
            return view ?? (view = new EntityPropertyGridView(this, wrapperManager));
        }

        private void PanelServiceClosing(IPanelService service) {
            //must be called before the controls are destroyed
            if (view != null) view.SaveSettings();

            FlyOutPropertyEditorToolWindow.CloseAllWindows();
            EntityPropertyGridFloatingWindow.CloseAllWindows();
        }

        private void PanelServiceInitializationFinished() {
            ActionGroup auxViewsGroup = Singleton<ActionManager>.Instance.GetGroup("View.AuxViewsGroup");
            var bm = Resources.PropertiesHS;
            // Black pixels of the icon become transparent.
            bm.MakeTransparent(Color.Black);
            // The action is not stored here; Ctrl+Shift+P or the menu entry runs
            // ActivatePropertyEditorView.
            new DelegateAction("View.EntityPropertyEditor", "Properties View", auxViewsGroup, null, ActivatePropertyEditorView) {Image = bm, Description = "Show properties of the selected entities.", Shortcut = Keys.P | Keys.Shift | Keys.Control};
            Singleton<EntityTypeChangeManager>.Instance.LoadSettings();
        }

        private void ActivatePropertyEditorView(Action a) {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(DockKey);
            // Relies on view having been created by GetViewInstance.
            view.Focus();
        }

        /// <summary>
        /// Registration order becomes the fallback order GetFactory uses among factories that share
        /// a type. The spinner and vector spinner factories are also kept for the properties that
        /// expose them.
        /// </summary>
        private void OnReadyForPropertyEditors(IEntityPropertyGridService service) {
            service.AddPropertyEditorFactory(new ColorPropertyEditorFactory());
            service.AddPropertyEditorFactory(new ColorRGBAPropertyEditorFactory());
            service.AddPropertyEditorFactory(new BoolPropertyEditorFactory());
            service.AddPropertyEditorFactory(new NumericPropertyEditorFactory());
            service.AddPropertyEditorFactory(new VectorPropertyEditorFactory());
            service.AddPropertyEditorFactory(spinnerFactory = new SpinnerPropertyEditorFactory());
            service.AddPropertyEditorFactory(VectorSpinnersFactory = new VectorSpinnersPropertyEditorFactory());
            service.AddPropertyEditorFactory(new SliderPropertyEditorFactory());
            service.AddPropertyEditorFactory(new CurvePropertyEditorFactory());
            service.AddPropertyEditorFactory(new EntityReferencePropertyEditorFactory());
            service.AddPropertyEditorFactory(new StringArrayPropertyEditorFactory());
            service.AddPropertyEditorFactory(new GameTimePropertyEditorFactory());
            service.AddPropertyEditorFactory(new ResourceIDPropertyEditorFactory());
            service.AddPropertyEditorFactory(new Matrix43PropertyEditorFactory());
        }
    }
}
