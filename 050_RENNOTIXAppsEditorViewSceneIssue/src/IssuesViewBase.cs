/*
 * Lists the integrity issues of the editor's current scene in a filtered grid and keeps that list
 * current. Show subscribes to the DOM service's current-document change and feeds each document
 * into the Document setter, which unhooks the old document and scene events, rebuilds the issue
 * model through the Scene setter, binds the grid and its default collection view, and then runs a
 * full check. Later document, scene and hierarchy events trigger either a full reverify or a check
 * limited to the touched entities, both through the subclass's VerifySceneIntegrity. Mouse
 * handlers select an issue's entity, brick or property, and make the brick active when Alt is
 * held; Hide and Dispose clear the document and drop the subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.SceneIssues
{
	/// <summary>
	/// Subclasses supply the grid, the three severity toggles, settings persistence and the
	/// verification entry point; the base class owns event wiring, filtering and selection.
	/// </summary>
	public abstract class IssuesViewBase : UserControl, IWpfToolWindow, IDisposable, IUserCustomizable, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private Scene scene;
		private EntityDocument document;
		private RENNOTIX.Tools.Editor.Model.Issues.SceneIssues sceneIssues;
		/// <summary>
		/// Disposed and recreated on every Scene assignment, so it always wraps the current
		/// sceneIssues.
		/// </summary>
		private SceneIssuesViewModel sceneIssuesViewModel;

		public abstract void LoadSettings(string prefix, IUserSettings settings);
		public abstract void SaveSettings(string prefix, IUserSettings settings);

		protected abstract bool ShowErrors { get; }
		protected abstract bool ShowWarnings { get; }
		protected abstract bool ShowInfo { get; }
		protected abstract DataGrid SceneIssuesGrid { get; }
		protected abstract void VerifySceneIntegrity(ISet<Entity> entities);

		public string Title => "Scene Issues";

		/// <summary>
		/// UpdateView raises the change notification for this property after refreshing the view.
		/// </summary>
		public int IssueCount => sceneIssuesViewModel.Count;
		/// <summary>
		/// Every string must occur in an issue for it to pass the filter; null turns text filtering
		/// off.
		/// </summary>
		public string[] SearchStrings { get; protected set; }

		public virtual void Show()
		{
			var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
			// Invoking the handler directly loads the document that is already current instead of
			// waiting for the next change.
			OnCurrentDocumentChanged(domService.CurrentDocument);
		}

		public virtual void Hide()
		{
			// Clearing Document first unhooks every document and scene event before the service
			// subscription is removed.
			Document = null;
			var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
		}

		public void Dispose()
		{
			Hide();
		}

		protected IssuesViewBase()
		{
			// In the designer Loaded is never hooked, so OnLoaded overrides do not run there.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				Loaded += OnLoaded;
			}
		}

		protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
		}

		protected Scene Scene
		{
			get { return scene; }
			set
			{
				if (scene != null)
				{
					scene.EntitiesModified -= SceneEntitiesModified;
					scene.HierarchyChanged -= SceneHierarchyChanged;
				}
				// Every assignment, null included, drops the old issues and view model before the
				// new scene is attached.
				sceneIssues = null;

				if (sceneIssuesViewModel != null)
				{
					sceneIssuesViewModel.Dispose();
				}
				sceneIssuesViewModel = null;

				scene = value;

				if (scene != null)
				{
					scene.EntitiesModified += SceneEntitiesModified;
					scene.HierarchyChanged += SceneHierarchyChanged;
					sceneIssues = scene.SceneIssues;
				}
				else
				{
					// A null scene still gets an empty issue collection, so the view model is
					// never built on null.
					sceneIssues = new RENNOTIX.Tools.Editor.Model.Issues.SceneIssues();
				}
				sceneIssuesViewModel = new SceneIssuesViewModel(sceneIssues, 1000);
			}
		}

		protected EntityDocument Document
		{
			get { return document; }
			set
			{
				// document is already set
				if (ReferenceEquals(document, value))
				{
					return;
				}

				// unhook document changed
				if (document != null)
				{
					document.EntityFileChanged -= DocumentOnEntityFileChanged;
					document.EntityFileAdded -= DocumentOnEntityFileAdded;
					document.EntityFileRemoved -= DocumentOnEntityFileRemoved;
					// Scene override events are removed here because the Scene = null below makes
					// the old scene unreachable.
					if (Scene != null)
					{
						Scene.PropertyOverrideChanged -= SceneOnPropertyOverrideChanged;
						Scene.EntityOverrideDeleteChanged -= SceneOnEntityOverrideDeleteChanged;
					}
				}

				// remove the references to the scene
				Scene = null;

				// detach the grid from the issues
				SceneIssuesGrid.ItemsSource = null;

				// release any data sources that need entity notifications
				CollectionView = null;

				// set the new document value
				document = value;

				// add the new document value
				if (document != null)
				{
					// replace the current scene with a new scene
					Scene = document.SceneEntity;

					// update local members with the new document
					document.EntityFileChanged += DocumentOnEntityFileChanged;
					document.EntityFileAdded += DocumentOnEntityFileAdded;
					document.EntityFileRemoved += DocumentOnEntityFileRemoved;
					if (Scene != null)
					{
						Scene.PropertyOverrideChanged += SceneOnPropertyOverrideChanged;
						Scene.EntityOverrideDeleteChanged += SceneOnEntityOverrideDeleteChanged;
					}

					// hook the grid to the issues
					SceneIssuesGrid.ItemsSource = sceneIssuesViewModel.SceneIssueViewModels;

					// hook the issue view to the issues
					CollectionView = CollectionViewSource.GetDefaultView(sceneIssuesViewModel.SceneIssueViewModels);
					// ShowIssueFilter is re-run for every row whenever UpdateView calls Refresh.
					CollectionView.Filter = ShowIssueFilter;

					// check for integrity issues as we just loaded the file
					ReverifySceneIntegrity(); // call rather than eventing

				}
			}
		}

		/// <summary>
		/// Issues found by the constraint checks are collected into issueContext through the
		/// factory. The order is cyclic brick dependencies, per-brick override and delete validity,
		/// override conflicts, then entity validity. The results are then synchronized into
		/// sceneIssues.
		/// </summary>
		protected void VerifyIntegrity(Scene scene, HashSet<SceneIssue> issueContext, ISet<Entity> entities)
		{
			var sif = new SceneIssueFactory(issueContext);

			CyclicBrickConstraints.CheckCyclicDependenciesConstraint(scene, sif);

			foreach (var brickFile in scene.Bricks)
			{
				PropertyOverrideConstraints.CheckPropertyOverridesValid(scene, brickFile, sif);
				OverrideDeleteConstraints.CheckOverrideDeletesValid(scene, brickFile, sif);
			}
			PropertyOverrideConstraints.CheckPropertyOverrideConflicts(scene, sif);


			// A null set means the whole scene: every entity recursively under the scene root is
			// validated.
			var entityList = entities ?? ((Entity)scene).AllEntitiesRecursive.ToHashSet();
			BrickValidationConstraints.CheckEntitiesValid(scene, entityList, null, null, sif);

			// The original entities argument is passed, so a full check hands Synchronize null
			// rather than the computed set.
			sceneIssues.Synchronize(issueContext, entities);

		}

		/// <summary>
		/// The routed-event signature lets this be wired directly to UI events; it does nothing
		/// without a document that has a scene.
		/// </summary>
		protected void ReverifySceneIntegrity(object sender = null, RoutedEventArgs e = null)
		{
			if ((document != null) && (document.SceneEntity != null))
			{
				VerifySceneIntegrity(null);
			}
		}

		protected void SelectFromEntity(object sender, MouseButtonEventArgs args)
		{
			SelectInSceneTreeView(sender, e => e.FromEntity);
		}

		protected void SelectToEntity(object sender, MouseButtonEventArgs args)
		{
			SelectInSceneTreeView(sender, e => e.ToEntity);
		}

		protected void SelectFromBrick(object sender, MouseButtonEventArgs args)
		{
			SelectInBrickView(sender, e => e.FromBrick);
		}

		protected void SelectToBrick(object sender, MouseButtonEventArgs args)
		{
			SelectInBrickView(sender, e => e.ToBrick);
		}

		/// <summary>
		/// Items that are not SceneIssueViewModel are always shown, and a severity outside the
		/// three cases keeps show true.
		/// </summary>
		protected bool ShowIssueFilter(object o)
		{
			var show = true;
			var issue = o as SceneIssueViewModel;
			if (issue != null)
			{
				// filter by severity
				switch (issue.Severity)
				{
					case IssueSeverity.ERROR:
						show = ShowErrors;
						break;
					case IssueSeverity.WARNING:
						show = ShowWarnings;
						break;
					case IssueSeverity.INFO:
						show = ShowInfo;
						break;
				}

				// filter by search text
				if (show && SearchStrings != null)
				{
					foreach (var search in SearchStrings)
					{
						show = issue.Contains(search);
						if (!show)
						{
							break;
						}
					}
				}
			}
			return show;
		}

		protected void UpdateView(object sender = null, RoutedEventArgs e = null)
		{
			if (CollectionView != null)
			{
				CollectionView.Refresh();
			}
			OnPropertyChanged("IssueCount");
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var ph = PropertyChanged;
			if (ph != null)
			{
				ph(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected ICollectionView CollectionView { get; private set; }

		protected void SelectInPropertyGrid(object sender, MouseButtonEventArgs e)
		{
			// The sender's DataContext is the clicked row's issue view model.
			var sivm = ((FrameworkElement)sender).DataContext as SceneIssueViewModel;
			if (sivm != null)
			{
				// FromEntity is preferred; ToEntity is used only when FromEntity is null.
				var entity = sivm.FromEntity ?? sivm.ToEntity;
				if (entity != null && sivm.Property != null)
				{
					var serviceManager = ServiceManager.Instance;
					var entityPropertyGridService = serviceManager.GetServiceInstance<IEntityPropertyGridService>();
					// Nothing is selected unless the issue has both an entity and a property.
					entityPropertyGridService.SelectProperty(entity, sivm.Property);

					if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
					{
						// if alt was pressed when user dblclicked, bring it into active view
						SetActiveBrick(entity);
					}
				}
			}
		}

		private void SceneEntitiesModified(IEnumerable<Entity> entities)
		{
			// Entities that no longer belong to a scene are dropped before the partial check.
			var entitySet = entities
				.Where(e => e.Scene != null)
				.ToHashSet();
			VerifySceneIntegrity(entitySet.ToHashSet());
		}

		private void DocumentOnEntityFileChanged(EntityDocument sender, EntityFile file, string propertyName)
		{
			// Only these three property names trigger a full reverify; other file property changes
			// are ignored.
			if ((propertyName == "BrickReferences") || (propertyName == "RootEntities") ||
					(propertyName == "RootEntity"))
			{
				ReverifySceneIntegrity();
			}
		}

		private void SceneOnPropertyOverrideChanged(Scene.PropertyOverrideChange change, BrickFile brickFile, PropertyOverride propertyOverride)
		{
			ReverifySceneIntegrity();
		}

		private void SceneOnEntityOverrideDeleteChanged(Entity entity, BrickFile brickFile, Entity.OverrideDeleteChange change)
		{
			ReverifySceneIntegrity();
		}

		private void OnCurrentDocumentChanged(IEntityDocument document_)
		{
			Document = document_ as EntityDocument;
			// DataContext points at the control itself so XAML bindings such as IssueCount resolve
			// against it.
			DataContext = this;
		}

		private void DocumentOnEntityFileAdded(EntityDocument sender, EntityFile file)
		{
			ReverifySceneIntegrity();
		}

		private void DocumentOnEntityFileRemoved(EntityDocument sender, EntityFile file)
		{
			ReverifySceneIntegrity();
		}

		private void SceneHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			// Removals force a full reverify, additions check only the added entities, and any
			// other change type is ignored.
			if (changeType == EntitySceneData.HierarchyChangeType.Remove)
			{
				ReverifySceneIntegrity();
			}
			else if (changeType == EntitySceneData.HierarchyChangeType.Add)
			{
				VerifySceneIntegrity((entities.ToHashSet()));
			}
		}

		private void SelectInSceneTreeView(object sender, Func<SceneIssueViewModel, Entity> entitySelector)
		{
			var vm = ((FrameworkElement)sender).DataContext as SceneIssueViewModel;
			if (vm != null && Document != null)
			{
				var entity = entitySelector(vm);
				// Entities that are no longer in a scene are not selected.
				if (entity != null && entity.Scene != null)
				{
					CoreEntityCommands.SelectEntities(new[] { entity });

					// if alt key is also pressed, then we also want to make its brick active
					if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
					{
						SetActiveBrick(entity);
					}
				}
			}
		}

		private void SelectInBrickView(object sender, Func<SceneIssueViewModel, BrickFile> brickSelector)
		{
			var vm = ((FrameworkElement)sender).DataContext as SceneIssueViewModel;
			if (vm != null)
			{
				var brickFile = brickSelector(vm);
				if (brickFile != null && Document != null)
				{
					// Brick clicks set the main selection through SelectionManager rather than
					// selecting entities in the scene tree.
					Singleton<SelectionManager>.Instance.SetMainSelection(new[] { brickFile });

					// if alt key is also pressed, then we also want to make the brick active
					if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
					{
						SetActiveBrick(Document.SceneEntity, brickFile);
					}
				}
			}
		}


		private void SetActiveBrick(Entity entity)
		{
			if (entity != null && entity.Scene != null)
			{
				// The brick made active is the one that contains the entity, within the entity's
				// own scene.
				SetActiveBrick(entity.Scene, entity.ContainingBrickFile);
			}
		}

		private void SetActiveBrick(Scene scene, BrickFile newActiveBrick)
		{
			// if the brick file is not the active brick, make it active
			if (newActiveBrick != null && scene.ActiveBrick != newActiveBrick)
			{
				DocumentCommands.ChangeActiveBrick(scene, newActiveBrick);
			}
		}
	}
}
