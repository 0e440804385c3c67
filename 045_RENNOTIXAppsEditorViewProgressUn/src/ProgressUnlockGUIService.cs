/*
 * Keeps two override flags per entity matched by a contract filter on "ProgressUnlockBaseEntity",
 * shows them as rows in a dockable view, and sets editor visibility and engine state from them.
 * When the filter's Changed event fires, the rows are rebuilt, the flag dictionary is pruned and
 * extended, and hidden states are applied again. Toolbar and column actions change either the two
 * global switches (which win over every per-entity flag) or one entity's flags. After each change
 * they refresh the rows, apply hiding again and push the effective values to the engine's master
 * scene. Flags are also pushed again when the engine finishes syncing, when a scene entity
 * reference changes, and before the current scene is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Apps.Editor.View.ProgressUnlock.Properties;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EngineInterface;

using RENNOTIX.ToolsBase.Model.PluginServices;
using JetBrains.Annotations;

using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.ProgressUnlock
{
	[PluginService(Description = "Progress Unlock GUI Service", Version = "1.0.0.0")]
	[PluginDependency(typeof (IDOMService))]
	[PluginDependency(typeof (IEngineService))]
	[PluginDependency(typeof (IPanelService))]
	[PluginDependency(typeof (IUserSettingsService))]
    public sealed class ProgressUnlockGUIService : StrictDisposable, IPlugin
    {

        /// <summary>
        /// Flags for one entity: whether the editor's value replaces the online server data, and
        /// whether the entity counts as active. Column actions change instances in place inside
        /// dicData.
        /// </summary>
        private class OverRide
        {
            public bool bOnlineOverride, bUnlocked;
            public OverRide(bool bOnline, bool bUnl)
            {
                bOnlineOverride = bOnline;
                bUnlocked = bUnl;
            }
        
        }


        /// <summary>
        /// Defaults for entities first seen by UpdateDictionary. Both are false, so a new entity
        /// follows the online server and reads as inactive.
        /// </summary>
        static readonly bool sbOnlineOverride = false;
        static readonly bool sbUnlocked = false;
        /// <summary>
        /// Tells GetSelection where to read the target entity from; actions carry it in their Tag.
        /// </summary>
        private enum SelectionScope
		{
			SceneView,
			ProgressUnlockView
		}

		private Scene scene;

		#region Services

		private readonly IDOMService domService;
		private readonly IEngineService engineService;
		private readonly IUserSettingsService userSettingsService;

		#endregion

		#region View

		private ProgressUnlockView view;

        #region Big nasty oldschool MS way
        /// <summary>
        /// Rows bound to the view. It is replaced wholesale on filter changes and refreshed per row
        /// through ResetItem.
        /// </summary>
        private readonly BindingList<ProgressUnlockInfo> progressUnlockBindingList = new BindingList<ProgressUnlockInfo>();
		#endregion

		#endregion

		#region Misc

		private ActionGroup progressUnlockSpecialGroup;
		private ActionGroup progressUnlockToolBarGroup;
		private ActionGroup progressUnlockContextMenuGroup;

		/// <summary>
		/// Its Changed event drives the rebuild of rows and flags; the Scene setter keeps its scene
		/// in step.
		/// </summary>
		private readonly ContractEntityFilter progressUnlockBaseFilter = new ContractEntityFilter("ProgressUnlockBaseEntity");


		

		/// <summary>
		/// Global switches that, when true, make IsOnlineOverride or IsUnlocked return true for
		/// every entity, ignoring dicData.
		/// </summary>
		readonly SimpleCondition simpleConditionOverrideAllOnlineData = new SimpleCondition("ProgressUnlockView.SimpleConditionOverrideAllOnlineData"),
									simpleConditionOverrideAllUnlockData = new SimpleCondition("ProgressUnlockView.SimpleConditionOverrideAllUnlockData");

        /// <summary>
        /// Per-row actions; their ProgressUnlockView tag makes the handlers take the row selected
        /// in the view.
        /// </summary>
        private DelegateAction actionOnlineOverrideActiveEngine;
        private DelegateAction actionUnlockActiveEngine;

        /// <summary>
        /// Per-entity flags. After each UpdateDictionary its keys match the filter's entities, and
        /// entries that already exist are kept so user choices survive a refresh.
        /// </summary>
        private readonly Dictionary<EntityReference, OverRide> dicData = new Dictionary<EntityReference, OverRide>(); 

		#endregion

		/// <summary>
		/// Services come from ServiceManager.Instance rather than the parameter. CreateActions runs
		/// before dock registration because GetView hands the toolbar and context menu groups to
		/// the view, and engineService is set before Scene because the setter can push to the
		/// engine.
		/// </summary>
		[PluginStartup]
		public ProgressUnlockGUIService(IServiceManager doNotUse)
		{
			var panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

			progressUnlockBaseFilter.Changed += progressUnlockFilter_Changed;
			CreateActions();
			panelService.InitializationFinished += panelService_InitializationFinished;

			panelService.Closing += panelService_Closing;
			panelService.RegisterDockWindow(GetView, "DockKey_ProgressUnlockView");

			domService.CurrentDocumentChanged += domService_CurrentDocumentChanged;
			Scene = domService.CurrentScene;

			engineService.SceneSynchronizedComplete += OnSceneSynchronizedComplete;

			Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;
		}

		[UsedImplicitly, PluginShutdown]
		public void Shutdown()
		{
			Dispose();
		}

		/// <summary>
		/// Assigning a null Scene pushes the current flags for the outgoing scene and detaches the
		/// filter and the reference-changed handler.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				domService.CurrentDocumentChanged -= domService_CurrentDocumentChanged;
				engineService.SceneSynchronizedComplete -= OnSceneSynchronizedComplete;
				Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= OnSelectionChanged;
				Scene = null;
			}
		}

		private Scene Scene
		{
			get { return scene; }
			// Flags are pushed before the old scene is dropped. The field is assigned before the
			// filter's scene so that any Changed the filter raises finds the new scene in
			// progressUnlockFilter_Changed.
			set
			{
				if (scene != null)
				{
                    ReflectToEngine();
					scene.EntityReferenceChanged -= scene_EntityReferenceChanged;
				}

				scene = value;

				progressUnlockBaseFilter.Scene = scene;

				if (scene != null)
				{
					scene.EntityReferenceChanged += scene_EntityReferenceChanged;
				}
			}
		}

        /// <summary>
        /// The toolbar handlers copy the action's Checked state into the matching global switch.
        /// </summary>
        private void CreateActions()
        {
			var actionOverrideAllUnlockData = new DelegateAction("ProgressUnlockView.ActionOverrideAllUnlockData", "Let editor overrule All Active/Inactive data from Online Server", 
                true, Condition.True, OnActionOverrideAllUnlockData) 
                { Tag = SelectionScope.ProgressUnlockView, Image = Resources.Switch };
			
			var actionOverrideAllOnlineData = new DelegateAction(
				"ProgressUnlockView.ActionOverrideAllOnlineData", "Let editor overrule All Online Server data", true,
				Condition.True,
				OnActionOverrideAllOnlineData) {Tag = SelectionScope.ProgressUnlockView, Image = Resources.Lock};

            actionOnlineOverrideActiveEngine = 
                new DelegateAction("ProgressUnlockView.ActionOnlineOverrideActiveEngine", 
                "Let editor overrule Online Server data for this column", true,
                Condition.True,OnOnlineOverrideColumnChangedValue) {IsCheckable = false, Tag = SelectionScope.ProgressUnlockView};

            actionUnlockActiveEngine =
                new DelegateAction(
                "ProgressUnlockView.ActionUnlockActiveEngine",
                "Override Active/Inactive data from Online Server for this column", true,
                Condition.True,OnUnlockColumnChangedValue) { IsCheckable = false, Tag = SelectionScope.ProgressUnlockView };

            progressUnlockSpecialGroup = new ActionGroup("ProgressUnlockView.SpecialGroup") { IsSeparated = true };

            progressUnlockToolBarGroup = new ActionGroup("ProgressUnlockView.Toolbar");
            progressUnlockToolBarGroup.InsertAction(actionOverrideAllUnlockData);
            progressUnlockToolBarGroup.InsertAction(actionOverrideAllOnlineData);

			

			progressUnlockContextMenuGroup = new ActionGroup("ProgressUnlockView.ContextMenu");
        }

        /// <summary>
        /// Lazy iterator. SceneView yields every selected entity, ProgressUnlockView yields at most
        /// one, and an unknown scope yields nothing after G2Debug.Fail. Callers use Single(), so an
        /// empty result throws there.
        /// </summary>
        private IEnumerable<EntityReference> GetSelection(SelectionScope scope)
		{
			switch (scope)
			{
				case SelectionScope.SceneView:
					foreach (Entity entity in  Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
					{
						yield return entity.Ref;
					}
					break;
				case SelectionScope.ProgressUnlockView:
				{
					var selected = GetView().SelectedProgressUnlock;
					if (selected != null)
						yield return selected.EntityReference;
				}
					break;
				default:
					G2Debug.Fail(string.Format("Unknown selection scope: {0}", scope));				
					break;
			}
		}
        
        /// <summary>
        /// Each filter entity is paired with its scene entity, which requires a non-null scene.
        /// Rows are replaced first, then the dictionary is made to match the list, then hiding is
        /// applied again over the updated keys.
        /// </summary>
        private void progressUnlockFilter_Changed()
		{
            var list = progressUnlockBaseFilter.Entities.Select(entityRef => new {entityRef, entity = scene.FindEntity(entityRef)})
                                                        .Select(a => new ProgressUnlockInfo(this, a.entityRef, a.entity)).ToList();

            progressUnlockBindingList.ReplaceBindingListContents(list);
            UpdateDictionary(list);
            UpdateHideInEditor();
		}

        /// <summary>
        /// The menu action and the special group are registered only once the panel service has
        /// finished initializing.
        /// </summary>
        private void panelService_InitializationFinished()
		{
			new DelegateAction("ProgressUnlockView.Activate", "Progress Unlock", "Tools.GameSpecific", null, OnActivateProgressWiev);
			Singleton<ActionManager>.Instance.GetGroup("SpecialGroup").InsertAction(progressUnlockSpecialGroup);
		}

		private void OnActivateProgressWiev(Action action)
		{
			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ProgressUnlockView");
		}

		/// <summary>
		/// Any reference change may alter the activatable root lists, so hiding is recomputed and
		/// every flag is sent again.
		/// </summary>
		private void scene_EntityReferenceChanged(Entity entity, string sPropertyName, object previousValue)
		{
			UpdateHideInEditor();
			ReflectToEngine();
		}

        private void OnSceneSynchronizedComplete(IEngineController engine)
		{
            ReflectToEngine();
		}

        /// <summary>
        /// Created on first use, with settings loaded once under the "ProgressUnlockView." prefix;
        /// the selection handler is detached when the view is disposed.
        /// </summary>
        private ProgressUnlockView GetView()
		{
			if (view == null)
			{
				view = new ProgressUnlockView(progressUnlockBindingList, progressUnlockToolBarGroup, progressUnlockContextMenuGroup);				
				view.SelectedProgressUnlockChanged += view_SelectedProgressUnlockChanged;
				view.Disposed += (sender, e) => view.SelectedProgressUnlockChanged -= view_SelectedProgressUnlockChanged;
				view.LoadSettings("ProgressUnlockView.", userSettingsService.UserSettings);
			}
			return view;
		}

		private void view_SelectedProgressUnlockChanged(ProgressUnlockInfo selectedInfo)
		{
			
		}


		private void domService_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			Scene = newCurrentDocument == null ? null : newCurrentDocument.SceneEntity;
		}

        #region GUI LOGIC

        /// <summary>
        /// Precedence: the global switch first, then the entity's own flag, then false for an
        /// untracked entity.
        /// </summary>
        private bool IsOnlineOverride(EntityReference entityRef)
        {

            if (simpleConditionOverrideAllOnlineData.Value)
            {
                return true;
            }
            OverRide over;

            if (dicData.TryGetValue(entityRef, out over))
            {
                return over.bOnlineOverride;
            }
            return false;
        }

        public string IsOnlineOverrideAsString(EntityReference entityRef)
        {
            bool b = IsOnlineOverride(entityRef);

            return b ? "Editor" : "Online Server";
        }

        private bool IsUnlocked(EntityReference entityRef)
        {

            if (simpleConditionOverrideAllUnlockData.Value)
            {
                return true;
            }
            OverRide over;

            if (dicData.TryGetValue(entityRef, out over))
            {
                return over.bUnlocked;
            }
            return false;
        }

        /// <summary>
        /// The unlock state only matters under an override. For example, unlocked true with
        /// override false gives "Active ,Ignored".
        /// </summary>
        public string IsUnlockedAsString(EntityReference entityRef)
        {
            bool b = IsUnlocked(entityRef);
            bool b2 = IsOnlineOverride(entityRef);

            return (b ? "Active" : "Inactive") + (b2 ? "" : " ,Ignored");
        }

        /// <summary>
        /// Keys to remove are collected first because the dictionary cannot change while its keys
        /// are being enumerated. For example, keys {A,B} and list {B,C}: A is removed, B keeps its
        /// flags, and C is added with false/false.
        /// </summary>
        private void UpdateDictionary(List<ProgressUnlockInfo> list)
        {
            List<EntityReference> rems = new List<EntityReference>();

            foreach(var el in dicData.Keys)
            {
                bool found = false;
                foreach(var proUnlockInfo in list)
                {
                    if (proUnlockInfo.EntityReference == el)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    rems.Add(el);
                }
            }

            foreach (var erRem in rems)
            {
                dicData.Remove(erRem);
            }

            foreach (var proUnlockInfo in list)
            {
                if (!dicData.ContainsKey(proUnlockInfo.EntityReference))
                {
                    var overRide = new OverRide(sbOnlineOverride, sbUnlocked);
                    dicData.Add(proUnlockInfo.EntityReference, overRide);
                }
            }
        }
        #endregion

        #region Contract logic

       

        /// <summary>
        /// bHidden reduces to "not overridden, or unlocked". Inactive roots get bHidden and active
        /// roots get its opposite, children included. For example, override true and unlocked false
        /// gives bHidden false, so inactive roots show and active roots hide; with no override,
        /// inactive roots hide and active roots show.
        /// </summary>
        private void UpdateHideInEditor()
        {

            foreach (var entityReference in dicData.Keys) 
            {
                var entity = scene.FindEntity(entityReference);
                // These initial objects are replaced by the out arguments; the casts below expect
                // the properties to hold List<EntityReference>.
                object objTemp1 = new object();
                object objTemp2 = new object();
                bool bHasProp1 = entity.TryGetPropertyValue("m_aActivatableRootsInactive", out objTemp1);
                bool bHasProp2 = entity.TryGetPropertyValue("m_aActivatableRootsActive", out objTemp2);
                
                bool bHidden = ((!IsOnlineOverride(entityReference))
                             || IsOnlineOverride(entityReference) && IsUnlocked(entityReference));

                if (bHasProp1)
                {
                    var list = (List<EntityReference>)objTemp1;
                    var tempList = list.Select(er => scene.FindEntity(er)).ToList();
                    CoreEntityCommands.SetEditorHiddenState(tempList.ExpandToIncludeChildrenEntities(), bHidden);
                }
                if (bHasProp2)
                {
                    var list2 = (List<EntityReference>)objTemp2;
                    var tempList2 = list2.Select(er => scene.FindEntity(er)).ToList();
                    CoreEntityCommands.SetEditorHiddenState(tempList2.ExpandToIncludeChildrenEntities(), !bHidden);
                }
            }
        }

        /// <summary>
        /// The order is switch, row refresh, hiding, then engine push, so hiding and the engine
        /// both see the new switch value.
        /// </summary>
        private void OnActionOverrideAllOnlineData(Action a)
        {
            simpleConditionOverrideAllOnlineData.Value = a.Checked;
            UpdateBindingList();
            UpdateHideInEditor();
            ReflectToEngine();
        }

        /// <summary>
        /// An unlock is marked Ignored without an online override, so turning on the global unlock
        /// also triggers the global online-override action by name if its switch is off.
        /// </summary>
        private void OnActionOverrideAllUnlockData(Action a)
        {
            simpleConditionOverrideAllUnlockData.Value = a.Checked;
            if (a.Checked)
            {
                if (!simpleConditionOverrideAllOnlineData.Value)
                {
                    Singleton<ActionManager>.Instance.ClickAction("ProgressUnlockView.ActionOverrideAllOnlineData");
                }
            }
            UpdateBindingList();
            UpdateHideInEditor();
            ReflectToEngine();
        }
        
        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			changedSelectionTypes.Contains(typeof(Entity));
		}

        /// <summary>
        /// Settings are saved only if the view was ever created.
        /// </summary>
        private void panelService_Closing(IPanelService service)
		{
			if (view != null)
				view.SaveSettings("ProgressUnlockView.", userSettingsService.UserSettings);
		}

        #endregion


        #region ContextMenu events
        /// <summary>
        /// Flips only the online-override flag of the selected entity; an untracked entity is
        /// ignored. Only that row and that entity's engine state are refreshed, while hiding is
        /// recomputed for all.
        /// </summary>
        private void OnOnlineOverrideColumnChangedValue(Action a)
        {
            var er = GetSelection((SelectionScope)a.Tag).Single();

            OverRide overRide;

            if (dicData.TryGetValue(er, out overRide))
            {
                overRide.bOnlineOverride = !overRide.bOnlineOverride;
                UpdateBindingList(er);
                UpdateHideInEditor();
                ReflectToEngine(er);
            }
        }

        /// <summary>
        /// Toggling the unlock also forces the override on, since the unlocked value is ignored
        /// otherwise.
        /// </summary>
        private void OnUnlockColumnChangedValue(Action a)
        {
            var er = GetSelection((SelectionScope)a.Tag).Single();

            OverRide overRide;

            if (dicData.TryGetValue(er, out overRide))
            {
                overRide.bOnlineOverride = true;
                overRide.bUnlocked = !overRide.bUnlocked;
                UpdateBindingList(er);
                UpdateHideInEditor();
                ReflectToEngine(er);
            }
        }

        #endregion

        #region Engine things

        /// <summary>
        /// Pushes effective values, global switches included, and only for tracked entities.
        /// </summary>
        private void ReflectToEngine(EntityReference entityReference)
        {

            if (dicData.ContainsKey(entityReference))
            {
               engineService.Master.Scene.SetProgressUnlock(entityReference, IsOnlineOverride(entityReference), IsUnlocked(entityReference));
            }
        }

        /// <summary>
        /// Pushes effective values for every tracked entity to the engine's master scene.
        /// </summary>
        private void ReflectToEngine()
        {
            foreach (var entityReference in dicData.Keys)
            {
                engineService.Master.Scene.SetProgressUnlock(entityReference, IsOnlineOverride(entityReference), IsUnlocked(entityReference));
            }
        }

        #endregion

        /// <summary>
        /// ResetItem raises a change for that index so the bound view reads the row again.
        /// </summary>
        private void UpdateBindingList(EntityReference entityReference)
        {
            for (int i = 0; i < progressUnlockBindingList.Count; i++)
            {
                if (progressUnlockBindingList[i].EntityReference == entityReference)
                {
                    progressUnlockBindingList.ResetItem(i);
                }
            }
        }

        private void UpdateBindingList()
        {
            for (int i = 0; i < progressUnlockBindingList.Count; i++)
            {
                progressUnlockBindingList.ResetItem(i);
            }
        }
    }
}
