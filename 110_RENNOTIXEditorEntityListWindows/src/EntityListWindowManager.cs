/*
 * Creates and tracks one dockable entity list window per list reported by EntityListManager.
 * Initialize registers a factory for each index with the panel service under a key built from that
 * index. It also subscribes to the service's initialization-finished and closing events and sets
 * up the shared list actions. Windows are built lazily by the factory and cached in an array sized
 * in the constructor. Once panels are initialized, a submenu gets one activation action per list,
 * and on closing each window that was created saves its settings.
 */
#region Using Directives


using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;

#endregion

namespace RENNOTIX.Editor.EntityListWindows
{
    public sealed class EntityListWindowManager : Singleton<EntityListWindowManager>
    {
        private readonly EntityListWindow[] listWindows;
        
        public void Initialize()
        {
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();

            panelService.InitializationFinished += PanelServiceInitializationFinished;
            panelService.Closing += PanelServiceClosing;

            for (int i = 0; i < EntityListManager.Instance.ListCount; ++i)
            {
                // Copies the loop counter so each factory lambda captures its own index; capturing
                // i directly would give every lambda the final value ListCount, which indexes past
                // the array.
                int windowIndex = i;

                panelService.RegisterDockWindow(() => GetEntityListWindow(windowIndex),
                    "DOCKKEY_ENTITYLISTWINDOW_" + windowIndex);
            }

            EntityListWindowActions.Initialize();
        }

        public void ActivateWindow(int windowIndex)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>()
                .ActivateDockWindow("DOCKKEY_ENTITYLISTWINDOW_" + windowIndex);
        }

        private void PanelServiceInitializationFinished()
        {
            ActionGroup windowGroup = new ActionGroup("EntityList.ListWindows", "Entity List Windows",
                "View.AuxViewsGroup")
            {
                IsSubMenu = true
            };

            for (int i = 0; i < EntityListManager.Instance.ListCount; ++i)
            {
                // For i = 0 the action id is EntityList.EntityListWindow0 and the label is Entity
                // List Window 1; the index travels in Tag to the handler, which unboxes it as int.
                DelegateAction activateWindow = new DelegateAction("EntityList.EntityListWindow" + i,
                    "Entity List Window " + (i + 1), windowGroup, null, HandleActivateEntityListWindow);
                activateWindow.Tag = i;
            }
        }

        private void HandleActivateEntityListWindow(Action a)
        {
            ActivateWindow((int) a.Tag);
        }

        private EntityListWindow GetEntityListWindow(int windowIndex)
        {
            // A window is created, given its actions and loaded from settings only on first
            // request; later calls return the cached instance.
            if (listWindows[windowIndex] == null)
            {
                listWindows[windowIndex] = new EntityListWindow(windowIndex);
                listWindows[windowIndex].CreateActions();
                listWindows[windowIndex].LoadSettings();
            }

            return listWindows[windowIndex];
        }

        private void PanelServiceClosing(IPanelService service)
        {
            // Skips indices whose windows were never requested, since their slots stay null.
            foreach (EntityListWindow listWindow in listWindows.ExceptNull())
            {
                listWindow.SaveSettings();
            }
        }

        #region Constructors

        private EntityListWindowManager()
        {
            listWindows = new EntityListWindow[EntityListManager.Instance.ListCount];
        }

        #endregion
    }
}
