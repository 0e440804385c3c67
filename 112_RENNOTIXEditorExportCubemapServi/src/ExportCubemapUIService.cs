/*
 * Adds editor export commands that hand the work to the running engine: cubemaps of the current
 * scene, a highres screenshot and svg world maps. The constructor only subscribes to the panel
 * service's InitializationFinished event, and the actions are built in that handler, after the GUI
 * is up. Each handler looks up its services from ServiceManager.Instance when it runs, turns the
 * current scene's resource ID into a file path through ResourceDatabase, and sends a named command
 * over the active engine's connection. The svg export also prepares the output folder's
 * source-control state before the engine call and reconciles it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Base.SourceControl;

namespace RENNOTIX.Editor.ExportCubemapServices
{
	/// <summary>
	/// Registers export actions for cubemaps, world maps as svg and highres screenshots
	/// once the application GUI has been initialized.
	/// </summary>
    [PluginService(Description = "Export cubemap UI Editor Service", Version = "1.0.0.1")]
    [PluginDependency(typeof(IPanelService))]
    [PluginDependency(typeof(IDOMService))]
    public class ExportCubemapUIService : IPlugin
	{
		/// <summary>
		/// The constructor for the plugin service.  It subscribes to the panel service's
		/// initialization event so we don't initialize ourselves until the rest of the application GUI has
		/// been initialized.
		/// </summary>
		/// <param name="dontUse">
		/// Valid services can no longer be obtained from this reference.
		/// </param>
        [PluginStartup]
        public ExportCubemapUIService( IServiceManager dontUse )
		{
			// The constructor parameter is not used; the panel service comes from the
			// ServiceManager singleton, and the class declares IPanelService as a plugin
			// dependency.
			IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			// Nothing else is set up here, so the actions below only come into being once this
			// event fires.
			panelService.InitializationFinished += panelService_InitializationFinished;
		}

		/// <summary>
		/// For plugin assemblies that include more than one plugin type, determines whether
		/// this plugin can be closed (shutdown) or not.
		/// </summary>
		/// <returns>Returns whether or not this plugin is disposable</returns>
        [PluginCanClose]
		public bool CanClose()
		{
			// Always true, so the host may shut this plugin down whenever it chooses.
			return true;
		}
        
        void panelService_InitializationFinished()
		{
            // Each action gets a dotted id, a display label, the Tools.Export category and its
            // handler method; the screenshot action also binds Ctrl+F10.
            DelegateAction exportCubemapsAction = new DelegateAction("ExportCubemap.Export", "Export Cubemaps", "Tools.Export", null, ExportAllCubemaps) { Description = "Exports textures from any CubemapProbeEntites in the scene.\nThe textures are saved into the editors location folder." };
            DelegateAction exportWorldMapsSvgAction = new DelegateAction("ExportCubemap.ExportWorldMapsSvg", "Export World Maps Svg", "Tools.Export", null, ExportWorldmapsSvg) { Description = "Exports svg based image on the map setup in the level.\nThe textures are saved into the scene folder." };
            DelegateAction exportHighresScreenshot = new DelegateAction("ExportCubemap.HighresScreenshot", "Export Highres Screenshot", "Tools.Export", null, ExportHighresScreenshot) { Description = "Exports highres screenshot to C:\\G2_Screenshots.\n", Shortcut = Keys.Control | Keys.F10 };
		}
        /// <summary>
		/// Called when the user selects the export cubemaps action.  Asks the active engine to
		/// export all cubemaps of the current scene.
		/// </summary>
		/// <param name="a">Action being executed.</param>
        private void ExportAllCubemaps(Tools.ActionSystem.Action a)
       {
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // The engine receives the scene's file path rather than its resource ID.
            string sceneFile = ResourceDatabase.Instance.ConvertResourceIDToFilePath(domService.CurrentSceneResourceID);

            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // Only the command name and the path go across the connection, and no result comes
            // back to the editor.
            engineService.ActiveEngine.Connection.CallNoReturn("SetExportAllCubemaps", sceneFile);
        }
 
        private void ExportHighresScreenshot(Tools.ActionSystem.Action a)
        {
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            string sceneFile = ResourceDatabase.Instance.ConvertResourceIDToFilePath(domService.CurrentSceneResourceID);
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // The command takes no arguments, so the output location is decided on the engine
            // side.
            engineService.ActiveEngine.Connection.CallNoReturn("ExportHighresScreenshot");
        }
        private void ExportWorldmaps(Tools.ActionSystem.Action a)
        {
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            string sceneFile = ResourceDatabase.Instance.ConvertResourceIDToFilePath(domService.CurrentSceneResourceID);
            // Keeps the directory with its trailing separator, for example
            // "D:\p\levels\town.scene" becomes "D:\p\levels\". A path without any backslash goes
            // to the assert instead.
            if( sceneFile.LastIndexOf("\\") >= 0 )
            {
                sceneFile = sceneFile.Substring(0,sceneFile.LastIndexOf("\\")+1);

                IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                engineService.ActiveEngine.Connection.CallNoReturn("ExportWorldMaps", sceneFile);
            }
            else
            {
                // After the assert the method returns without calling the engine.
                G2Debug.Assert(false, "Invalid scene path!");
            }
        }

        private void ExportWorldmapsSvg(Tools.ActionSystem.Action a)
        {
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // Stops early when no valid scene is loaded, because the path conversions below depend
            // on a real scene ID.
            if (!domService.CurrentSceneResourceID.IsValid)
            {
                TraceSink.TraceError("editor", "Invalid scene");
                return;
            }

            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            IEngineController engineServiceActiveEngine = engineService.ActiveEngine;
            ISourceControlService sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();

            // The export folder is built as sceneDirectory\Maps\sceneName; for example, a
            // characteristic name of "town.scene" gives sceneName "town".
            string sceneDirectory = Path.GetDirectoryName(ResourceDatabase.Instance.ConvertResourceIDToFilePath(domService.CurrentSceneResourceID));
            string sceneName = Path.GetFileNameWithoutExtension(domService.CurrentSceneResourceID.CharacteristicName);
            // The batch script sits under the project path and is passed to the engine, which uses
            // it to build the svg files.
            string creationScript = Path.Combine(ProjectPath.Path, @"Construction\UI\Controls\buildmap.bat");

            if (!File.Exists(creationScript))
            {
                // The user sees a message box and the error is also logged; nothing is exported.
                MessageBox.Show(String.Format("Unable to export maps, map export requires {0}, please map Construction\\UI to your workspace", creationScript));
                TraceSink.TraceError("editor", "Unable to find ui controls builder used to export an svg map {0}", creationScript);
                return;
            }
            
            //cleanup/prepare the export directory
            string mapExportFolder = Path.Combine(sceneDirectory, "Maps", sceneName);
            ResourceID mapExportResourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(mapExportFolder);

            List<string> oldExportedFiles=new List<string>(); 
            try
            {
                if( Directory.Exists(mapExportFolder) )
                {
                    // Collects only the existing files that source control tracks, so untracked
                    // leftovers never appear in this list.
                    oldExportedFiles = Directory.EnumerateFiles(mapExportFolder,"*.*",SearchOption.AllDirectories).Where(f=>ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance,ResourceDatabase.Instance.ConvertFilePathToResourceID(f))).ToList();
                    // Asks for those tracked files to be checked out before the engine overwrites
                    // them.
                    CheckoutState result = sourceControlService.TryEnsureResourcesCheckedOut(oldExportedFiles.Select(f=>ResourceDatabase.Instance.ConvertFilePathToResourceID(f)), "Files needs to be checked-out before exporting, check-out?", false );

                    if( result == CheckoutState.Failed )
                    {
                        //delete it as maye regenerate without svg
                        Directory.Delete(mapExportFolder, true);
                    }
                }
                else
                {
                    // On the first export for this scene the folder does not exist yet and is
                    // created here.
                    Directory.CreateDirectory(mapExportFolder);
                }
            }
            catch (IOException ex)
            {
                // Failures while preparing the folder are only logged, and the export still goes
                // ahead; the message mentions deleting even when enumerating or creating the
                // folder was the step that failed.
                TraceSink.TraceError("editor", string.Format("ExportSvgMaps: Could not delete folder {0}:\n{1}", mapExportFolder, ex));
            } 
            catch (UnauthorizedAccessException ex)
            {
                TraceSink.TraceError("editor", string.Format("ExportSvgMaps: Could not delete folder {0}:\n{1}", mapExportFolder, ex));
            }

            //export the world map configurations
            List<EntityReference> entityReferences = domService.GetAllEntitiesSupporting("ZUIMapConfig").Select(e => new EntityReference(e.ID)).ToList();
            // Every entity supporting ZUIMapConfig is wrapped as an EntityReference and mapped to
            // engine-side references before the call. Execution then carries on to the
            // source-control step whatever the engine produced.
            engineService.ActiveEngine.Connection.CallIgnoreErrors("ExportWorldMapsSvg", mapExportFolder, creationScript, engineServiceActiveEngine.MapEntityReferences64(entityReferences));

            //add the files to source control
            try
            {
                // Lists the folder after the export. If the folder is missing at this point, the
                // resulting DirectoryNotFoundException is an IOException and is caught below.
                List<string> svgFiles = Directory.EnumerateFiles(mapExportFolder, "*.*", SearchOption.AllDirectories).ToList();
                // Newly produced files that source control does not yet track are added.
                SourceControlUtil.AddToSourceControl(SourceControl.Instance,svgFiles.Where( f=>!ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance,ResourceDatabase.Instance.ConvertFilePathToResourceID(f))));
                // Tracked files from before the export that were not produced again are deleted
                // from source control; for example, old {a.svg, b.svg} and new {a.svg} deletes
                // b.svg. Paths match only as exact strings from the same enumeration.
                ResourceSourceControl.Delete(SourceControl.Instance, oldExportedFiles.Except(svgFiles).Select(f => ResourceDatabase.Instance.ConvertFilePathToResourceID(f)));

                // Opens the export folder through the shell, but only if both source-control steps
                // completed without throwing.
                Process.Start(mapExportFolder);
            }
            catch (IOException ex)
            {
                // Logged only; in this case the folder is not opened.
                TraceSink.TraceError("editor", string.Format("ExportSvgMaps: Could not add / delete to source control \n {0}", ex));
            }
            catch (UnauthorizedAccessException ex)
            {
                TraceSink.TraceError("editor", string.Format("ExportSvgMaps: Could not add / delete to source control \n {0}", ex));
            }
        }
    }
}
