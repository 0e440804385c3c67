/*
 * Plugs a single video export view into the editor and keeps it in step with the current scene's
 * sequence entities. The constructor registers the view as a dock window and subscribes to panel
 * and document events. The Tools menu action is added only after the panel service reports that
 * initialization has finished. When the document is switching, the view is first cleared. Once the
 * new document arrives, the filter and the view are both pointed at its scene and the list is
 * rebuilt. Any later change reported by the filter rebuilds the list as well.
 */
using System;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.VideoExportServices
{
    [PluginDependency(typeof(IPanelService))]
    [PluginService(Description = "VideoExportService", Version = "1.0.0.0")]
    public class VideoServices : IPlugin
    {
        /// <summary>
        /// One instance lives as long as the plugin and is returned on every dock-window request,
        /// so its state persists between activations.
        /// </summary>
        readonly VideoExportView videoExportView = new VideoExportView() ;
        readonly ContractEntityFilter cutsceneFilter = new ContractEntityFilter("SequenceEntity");

        [PluginStartup]
        public VideoServices(IServiceManager manager)
        {
            G2Debug.AssertNotNull(manager);

            IPanelService panelService = manager.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += panelService_InitializationFinished;
            panelService.RegisterDockWindow((Func<DockWindow>)GetVideoExporterView, "DockKey_VideoExportView");

            // Subscribed before Scene is assigned, so a Changed event raised by that assignment
            // already reaches the view.
            cutsceneFilter.Changed += CutsceneFilterChanged;
            IDOMService domService = manager.GetServiceInstance<IDOMService>();
            cutsceneFilter.Scene = domService.CurrentScene;

            domService.CurrentDocumentChanging += OnDocumentChanging;
            domService.CurrentDocumentChanged += OnDocumentChanged;
        }

        void OnDocumentChanging()
        { 
            // Runs before the switch so the view does not keep cutscenes from the outgoing
            // document.
            videoExportView.Scene = null;
            videoExportView.ClearCutSceneList();
        }
        
        void OnDocumentChanged(IEntityDocument newCurrentDocument)
        {
            // With no new document, the view stays in the cleared state left by
            // OnDocumentChanging.
            if(newCurrentDocument == null)
            {
                return;
            }
            cutsceneFilter.Scene = newCurrentDocument.SceneEntity;
            videoExportView.Scene = newCurrentDocument.SceneEntity;
            // Rebuilt explicitly, in addition to whatever Changed the filter raises when its Scene
            // is set.
            videoExportView.RepopulateCutsceneList(cutsceneFilter);
        }

        void panelService_InitializationFinished()
        {    
            // Registers action "Tools.VideoExporter" in the "Tools.Default" group, which calls
            // ShowVideoExportView when it is invoked.
            new DelegateAction("Tools.VideoExporter", "Video Exporter", "Tools.Default", null, ShowVideoExportView);
        }

        void ShowVideoExportView(RENNOTIX.Tools.ActionSystem.Action a)
        {
            // Uses the same key passed to RegisterDockWindow; the cutscene list is refreshed every
            // time the view is shown.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_VideoExportView");
            videoExportView.RepopulateCutsceneList(cutsceneFilter);
        }

        VideoExportView GetVideoExporterView()
        {
            return videoExportView;
        }
        /// <summary>
        /// Copies the filter's scene to the view before rebuilding, so both always refer to the
        /// same scene.
        /// </summary>
        void CutsceneFilterChanged()
        {
            videoExportView.Scene = cutsceneFilter.Scene;
            videoExportView.RepopulateCutsceneList(cutsceneFilter);
        }
    }
}
