/*
 * Tool window control that lists pending global data import tasks and messages for the current
 * entity document, and runs the import on request. Show subscribes to document changes, to
 * repository collection changes and to repository reloads. It then attaches to the current scene
 * and evaluates the tasks. Hide removes these subscriptions. SetCurrentScene moves the scene event
 * subscriptions from the old scene to the new one. Every scene, document and repository event
 * leads to EvaluateMigrationTasks. That method asks GlobalDataImporter for the tasks and messages
 * and rebinds the grids, the count text and the import button.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.RepositoryMigration.ViewModels;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using static RENNOTIX.Tools.EntityModel.EntitySceneData;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.RepositoryMigration
{
	public partial class RepositoryMigrationView : UserControl, IWpfToolWindow, IUserCustomizable
	{
		private readonly IDOMService domService;
		private readonly IRepositoryService repository;
		
		private Scene currentScene;

		/// <summary>
		/// The services are taken from the global ServiceManager instance, because the control is
		/// created through its parameterless constructor.
		/// </summary>
		public RepositoryMigrationView()
		{
			var serviceManager = ServiceManager.Instance;
			domService = serviceManager.GetServiceInstance<IDOMService>();
			repository = serviceManager.GetServiceInstance<IRepositoryService>();
			
			InitializeComponent();
		}

		/// <summary>
		/// A document change can also change the scene, so the handlers are moved to the new scene
		/// before the view is refreshed.
		/// </summary>
		private void DomServiceOnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			SetCurrentScene(domService.CurrentScene);
			EvaluateMigrationTasks();
		}

		public void Dispose()
		{
		}

		public void LoadSettings(string prefix, IUserSettings settings)
		{
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
		}


		public void Show()
		{
			domService.CurrentDocumentChanged += DomServiceOnCurrentDocumentChanged;
			repository.RepositoryEntitiesOnCurrentScene.CollectionChanged += RepositoryEntitiesOnCurrentSceneOnCollectionChanged;
			repository.RepositoryReloaded += RepositoryOnRepositoryReloaded;

			SetCurrentScene(domService.CurrentScene);
			EvaluateMigrationTasks();
		}

		private void RepositoryEntitiesOnCurrentSceneOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			EvaluateMigrationTasks();
		}

		private void RepositoryOnRepositoryReloaded()
		{
			repository.RepositoryEntitiesOnCurrentScene.CollectionChanged += RepositoryEntitiesOnCurrentSceneOnCollectionChanged;
			EvaluateMigrationTasks();
		}

		public void Hide()
		{
			SetCurrentScene(null);
			domService.CurrentDocumentChanged -= DomServiceOnCurrentDocumentChanged;
			repository.RepositoryEntitiesOnCurrentScene.CollectionChanged -= RepositoryEntitiesOnCurrentSceneOnCollectionChanged;
			repository.RepositoryReloaded -= RepositoryOnRepositoryReloaded;
		}


		/// <summary>
		/// Unsubscribes from the previous scene first, so handlers do not stay attached to a scene
		/// that is no longer shown. Passing null simply detaches.
		/// </summary>
		private void SetCurrentScene(Scene scene)
		{
			UnsubscribeFromSceneEvents(currentScene);
			
			currentScene = scene;

			if (null == currentScene)
			{
				return;
			}

			SubscribeToSceneEvents(currentScene);
		}

		/// <summary>
		/// Each event subscribed here has a matching removal in UnsubscribeFromSceneEvents. Both
		/// lists have to be edited together, or handlers will remain attached.
		/// </summary>
		private void SubscribeToSceneEvents(Scene scene)
		{
			if (null == scene)
			{
				return;
			}

			scene.EntityPropertyValueChanged += scene_EntityPropertyValueChanged;
			scene.HierarchyChanged += scene_HierarchyChanged;
			scene.EntityRenamed += scene_EntityRenamed;
			// Reference changes use the same handler as property value changes, because both only
			// trigger a re-evaluation.
			scene.EntityReferenceChanged += scene_EntityPropertyValueChanged;
			scene.ExposedPropertyAdded += scene_ExposedPropertyAdded;
			scene.ExposedPropertyRemoved += scene_ExposedPropertyRemoved;
			scene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
			((Entity)scene).PropertyChanged += scene_PropertyChanged;
			scene.PropertyOverrideChanged += scene_PropertyOverrideChanged;
			scene.PropertyEditorTypeChanged += scene_PropertyEditorTypeChanged;
			scene.ActiveBrickChanged += scene_ActiveBrickChanged;
		}

		private void UnsubscribeFromSceneEvents(Scene scene)
		{
			if (null == scene)
			{
				return;
			}

			scene.EntityPropertyValueChanged -= scene_EntityPropertyValueChanged;
			scene.HierarchyChanged -= scene_HierarchyChanged;
			scene.EntityRenamed -= scene_EntityRenamed;
			scene.EntityReferenceChanged -= scene_EntityPropertyValueChanged;
			scene.ExposedPropertyAdded -= scene_ExposedPropertyAdded;
			scene.ExposedPropertyRemoved -= scene_ExposedPropertyRemoved;
			scene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
			((Entity)scene).PropertyChanged -= scene_PropertyChanged;
			scene.PropertyOverrideChanged -= scene_PropertyOverrideChanged;
			scene.PropertyEditorTypeChanged -= scene_PropertyEditorTypeChanged;
			scene.ActiveBrickChanged -= scene_ActiveBrickChanged;
		}


		void scene_ActiveBrickChanged(BrickFile oldactivebrick, BrickFile newactivebrick)
		{
			EvaluateMigrationTasks();
		}

		void scene_PropertyEditorTypeChanged(Entity a1)
		{
			EvaluateMigrationTasks();
		}

		void scene_PropertyOverrideChanged(Scene.PropertyOverrideChange change, BrickFile brickfile, PropertyOverride propertyoverride)
		{
			EvaluateMigrationTasks();
		}

		void scene_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			EvaluateMigrationTasks();
		}

		void scene_EntityInterfaceChanged(Entity a1)
		{
			EvaluateMigrationTasks();
		}

		void scene_ExposedPropertyRemoved(Entity entity, string name)
		{
			EvaluateMigrationTasks();
		}

		void scene_ExposedPropertyAdded(Entity entity, string name)
		{
			EvaluateMigrationTasks();
		}

		void scene_EntityRenamed(Entity entity, string name, string oldname)
		{
			EvaluateMigrationTasks();
		}

		void scene_HierarchyChanged(HierarchyChangeType changetype, Entity oldparent, Entity newparent, System.Collections.Generic.IEnumerable<Entity> entities)
		{
			EvaluateMigrationTasks();
		}

		void scene_EntityPropertyValueChanged(Entity entity, string propertyname, object previousvalue)
		{
			EvaluateMigrationTasks();
		}


		/// <summary>
		/// Does nothing unless the current document is an EntityDocument. GetImportInformation
		/// returns a pair: Item1 holds the import tasks and Item2 the messages. The import button
		/// is enabled only when Item1 has at least one task.
		/// </summary>
		private void EvaluateMigrationTasks()
		{
			if (!(domService.CurrentDocument is EntityDocument))
			{
				return;
			}

			var info = GlobalDataImporter.GetImportInformation(domService.CurrentDocument as EntityDocument, repository);

			var taskCount = info.Item1.Count();

			globalDataImportTasksText.Text = taskCount.ToString();
			ImportGlobalDataButton.IsEnabled = (taskCount > 0);

			ChangesDataGrid.ItemsSource = info.Item1;
			MessagesDataGrid.ItemsSource = info.Item2;
		}


		public string Title
		{
			get { return "Repository Migration"; }
		}

		private void OnImportGlobalDataButtonClick(object sender, RoutedEventArgs e)
		{
			var document = domService.CurrentDocument as EntityDocument;
			if (null == document)
			{
				return;
			}

			// The import runs on the current document, and the view is re-evaluated right away so
			// the counts and grids show what remains.
			GlobalDataImporter.SynchRepositoryWithGlobalDataBrick(document, repository);
			EvaluateMigrationTasks();
		}

	}
}
