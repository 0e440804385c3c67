/*
 * Builds the editor's Help menu and an F1 context-help command, and wires each entry to a handler
 * that opens wiki help topics, files a bug, shows a PDF guide or shows the About box. Initialize
 * must be called once to register the actions. The two bug entries share ReportBug, which attaches
 * a text block naming the open scene and the active camera's entity path and transform. Help
 * topics open through the shared HelpTopicDispatcher, parented to the panel service's main form.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Views.About;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Help;
using RENNOTIX.ToolsBase.BugDatabase;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
    public static class HelpActions
    {
        /// <summary>
        /// Opened by the Help Wiki entry and also appended to every F1 topic list, so the general
        /// page is always one of the choices.
        /// </summary>
        private static readonly HelpTopic defaultHelpTopic = new HelpTopic("G2 Help");
        /// <summary>
        /// Second constructor argument gives the index category a readable name in the chooser;
        /// appended to the F1 list after the general topic.
        /// </summary>
        private static readonly HelpTopic defaultTopicIndex = new HelpTopic("Category:Help Topic", "Help Topic Index");
        private static readonly HelpTopic defaultTutorialTopic = new HelpTopic("Category:Tutorial");


        public static void Initialize()
        {
            CreateActions();
        }


        /// <summary>
        /// The ActionGroup hierarchy sets the menu layout: Help contains three topic entries, a
        /// separated bugs section with a Report Bug submenu and a guide entry, and About. Each
        /// DelegateAction receives its parent group and handler in its constructor; the braces only
        /// scope the locals.
        /// </summary>
        private static void CreateActions()
        {
            ActionGroup helpActionGroup = new ActionGroup("Help", "&Help", "MainMenu");
            helpActionGroup.IsSubMenu = true;

            {
                DelegateAction viewDocumentationAction = new DelegateAction("Help.ViewDocumentation", "Help Wiki", helpActionGroup, null, ViewDocumentation);
            }
            {
                DelegateAction viewTutorialsAction = new DelegateAction("Help.ViewTutorials", "Tutorials", helpActionGroup, null, ViewTutorials);
            }
            {
                DelegateAction viewShortcutKeysAction = new DelegateAction("Help.ViewShortcutKeys", "View Shortcut Keys", helpActionGroup, null, ViewShortcutKeys);
            }
            {
                ActionGroup bugsActionGroup = new ActionGroup("Help.Bugs", "", helpActionGroup);
                bugsActionGroup.IsSeparated = true;

                {
                    ActionGroup reportBugActionGroup = new ActionGroup("Help.Bugs.ReportBug", "Report Bug", bugsActionGroup);
                    reportBugActionGroup.IsSubMenu = true;

                    {
                        DelegateAction reportGameBugAction = new DelegateAction("Help.ReportGameBug", "Report Game Bug", reportBugActionGroup, null, ReportGameBug);
                    }
                    {
                        DelegateAction reportTechBugAction = new DelegateAction("Help.ReportTechBugPC", "Report Tech Bug", reportBugActionGroup, null, ReportTechBug);
                    }
                }

                {
                    DelegateAction howToReportBugsAction = new DelegateAction("Help.HowToReportBugs", "How To Report Bugs", bugsActionGroup, null, HowToReportBugs);
                }
            }
            {
                DelegateAction aboutAction = new DelegateAction("Help.About", "About", helpActionGroup, null, ShowAbout);
            }

            {
                // Unlike the menu entries, this action is placed under "Main" with Condition.True
                // rather than in the Help group, so F1 works from anywhere in the main window.
                DelegateAction showTopicChooserAction = new DelegateAction("Help.ShowHelpTopicChooser", "Show context help topics", "Main", Condition.True, ShowHelpTopicChooser);
                showTopicChooserAction.Shortcut = Keys.F1;
            }
        }


        private static void ViewDocumentation(Action a)
        {
            var panelSvc = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            DisposableSingleton<RENNOTIX.Tools.G2Utility.WikiHelp.HelpTopicDispatcher>.Instance.Open(panelSvc.MainForm, defaultHelpTopic);
        }


        private static void ViewTutorials(Action a)
        {
            var panelSvc = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            DisposableSingleton<RENNOTIX.Tools.G2Utility.WikiHelp.HelpTopicDispatcher>.Instance.Open(panelSvc.MainForm, defaultTutorialTopic);
        }


        private static void ViewShortcutKeys(Action a)
        {
            var panelSvc = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            DisposableSingleton<RENNOTIX.Tools.G2Utility.WikiHelp.HelpTopicDispatcher>.Instance.Open(panelSvc.MainForm, new HelpTopic("Shortcut Keys"));
        }


        /// <summary>
        /// Both report entries use this method and differ only in the context passed to CreateBug.
        /// Exceptions are turned into message boxes so a failed report never escapes the menu
        /// handler.
        /// </summary>
        private static void ReportBug(BugDatabase.Context context)
        {
            try
            {
                BugDatabase.Instance.CreateBug(context, GetAdditionalInfo());
            }
            catch (BugDatabase.NoBugDatabaseException)
            {
                MessageBox.Show("There is no bug database configured.", "Error");
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only a Win32Exception with this exact error code shows its message; any other
                // Win32Exception ends the call with no message.
                if (ex.ErrorCode == -2147467259)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private static void ReportGameBug(Action a)
        {
            ReportBug(BugDatabase.Context.GAME);
        }


        private static void ReportTechBug(Action a)
        {
            ReportBug(BugDatabase.Context.TECH);
        }


        /// <summary>
        /// A transform that is very close to identity is reported as "N/A"; otherwise the Matrix43
        /// type converter formats it, so the text matches how matrices appear elsewhere in the
        /// tools.
        /// </summary>
        private static string GetActiveCameraWorldTransformString()
        {
            var engineSvc = ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IEngineService>();
            RENNOTIX.Tools.G2Utility.Matrix43 mat = engineSvc.ActiveEngine.Camera.MainActiveCameraWorldTransform;

            if (mat.VeryCloseTo(RENNOTIX.Tools.G2Utility.Matrix43.Identity))
            {
                return "N/A";
            }
            else
            {
                return RENNOTIX.Tools.G2Utility.TypeConverters.GetTypeConverter(typeof(RENNOTIX.Tools.G2Utility.Matrix43)).ConvertToString(mat);
            }
        }


        private static string GetActiveCameraPath()
        {
            var engineSvc = ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IEngineService>();
            RENNOTIX.Tools.EntityModel.EntityReference er = engineSvc.ActiveEngine.Camera.MainActiveCamera;

            // Compared against the engine's default camera so that case reads "Default camera"
            // instead of an entity path.
            if (er == engineSvc.ActiveEngine.Camera.DefaultCamera)
            {
                return "Default camera";
            }
            else
            {
                return GetEntityReferenceDescription(er);
            }
        }


        /// <summary>
        /// Produces three labelled lines, each ending in \n; the final Trim drops the last newline.
        /// For example: "Scene: &lt;resource&gt;\nActive camera: Default camera\nActive camera
        /// position: N/A".
        /// </summary>
        private static string GetAdditionalInfo()
        {
            var sb = new StringBuilder();

            // Append current session path
            sb.AppendFormat("Scene: {0}\n", DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument.MainResource);

            // Append active camera exposed entity
            sb.AppendFormat("Active camera: {0}\n", GetActiveCameraPath());

            // Append active camera world transform
            sb.AppendFormat("Active camera position: {0}\n", GetActiveCameraWorldTransformString());

            return sb.ToString().Trim();
        }


        /// <summary>
        /// Falls back to "&lt;Unknown&gt;" when no scene is loaded or the ID is not found. A
        /// non-empty exposed entity is appended after a dot, so a path P with exposed entity "Cam"
        /// becomes "P.Cam", and an unresolved ID gives "&lt;Unknown&gt;.Cam".
        /// </summary>
        private static string GetEntityReferenceDescription(RENNOTIX.Tools.EntityModel.EntityReference entityReference)
        {
            // Get the instance path of the entity
            string instancePath = "<Unknown>";
            var domSvc = ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IDOMService>();
            if (domSvc.CurrentScene != null)
            {
                Model.Entity entity = domSvc.CurrentScene.FindEntity(entityReference.entityID);
                if (entity != null)
                {
                    instancePath = entity.Path;
                }
            }

            // Add exposed entity
            if (!string.IsNullOrEmpty(entityReference.exposedEntity))
            {
                instancePath = instancePath + "." + entityReference.exposedEntity;
            }

            return instancePath;
        }


        private static void HowToReportBugs(Action a)
        {
            string path;
            // The folder one level above the project path is tried first and opened straight away
            // if present. Only the project's own Documentation folder is tried next.
            path = G2Utility.ProjectPath.Path + "\\..\\Documentation\\G2 How To Report Bugs.pdf";
            if (File.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
                return;
            }

            path = G2Utility.ProjectPath.Path + "\\Documentation\\G2 How To Report Bugs.pdf";
            if (File.Exists(path))
            {
                try
                {
                    System.Diagnostics.Process.Start(path);
                }
                catch
                {
                    // Reached when starting the file's associated application fails, which is
                    // taken to mean no PDF reader is installed.
                    Dialog.ShowError("A valid Pdf reader could not be found.\nIt's recommended that Adobe Acrobat Reader is installed.");
                }
            }
            else
            {
                Dialog.ShowError("File Not Found. The Documentation cannot be found.");
            }
        }


        private static void ShowAbout(Action a)
        {
            AboutBox box = new AboutBox();
            box.StartPosition = FormStartPosition.CenterParent;
            // CenterParent with the main form as owner keeps the modal box centred over the
            // editor.
            box.ShowDialog(MainForm.MainApplicationForm);
        }


        private static void ShowHelpTopicChooser(Action a)
        {
            // Pressing F1 again while the chooser is up does nothing rather than stacking a second
            // dialog.
            if (HelpTopicChooserDialog.IsOpen)
            {
                return;
            }

            // Topics from the currently focused context come first; the two defaults go at the
            // end, so the list is never empty even when nothing registers context help.
            var activeTopics = RENNOTIX.ToolsBase.Controls.HelpContextTracker.GetActiveHelpTopics().ToList();
            activeTopics.Add(defaultHelpTopic);
            activeTopics.Add(defaultTopicIndex);

            IPanelService panelSvc = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            HelpTopicChooserDialog.ShowDialog(panelSvc.MainForm, activeTopics);
        }
    }
}
