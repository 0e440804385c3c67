/*
 * Builds the Tools main menu: Lua script running and editing, a texture viewer link, several
 * category groups with no actions of their own here, and a scene duplicate finder that fills
 * entity list 0. Initialize fetches the panel service used for status text, creates the two
 * scripting conditions, and creates the actions. It then prepares one open-file dialog that is
 * shared by running and editing scripts. The script handlers catch Lua errors and report them to
 * the trace, a dialog and the status bar. On success they remember the file in the user settings
 * for Run Last Script File.
 */
namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using RENNOTIX.Editor.EntityListModel;
    using RENNOTIX.Editor.EntityListWindows;
    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Properties;
    using RENNOTIX.Tools.Editor.Scripting;
    using RENNOTIX.Tools.Editor.Workspace;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Services;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.Tools.UserDialog;
    using RENNOTIX.ToolsBase.Controls;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Mail;
    using System.Windows.Forms;
    using Action = RENNOTIX.Tools.ActionSystem.Action;

    public static class ToolsActions
    {
        private const string TEXTURE_VIEWER_URL = @"file://fileserver.example/Projects/PRO/Builds/textureviewer/pages/index.html";
        private static IPanelService panelService;
        private static OpenFileDialog openScriptDialog;
        private static SimpleCondition scriptingEnabled;
        private static SimpleCondition canRunLastScript;

        #region Public Methods

        public static void Initialize()
        {
            panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();

            // Initialize all the action conditions
            CreateConditions();

            // Initialize all the actions
            CreateActions();

            // The dialog is created after the actions, but it is only used when a script action
            // runs, so Initialize must finish before any of them is invoked. RestoreDirectory puts
            // the process's current directory back after the dialog closes.
            openScriptDialog = new OpenFileDialog();
            openScriptDialog.DefaultExt = "lua";
            openScriptDialog.Filter = "Lua files (*.lua)|*.lua";
            openScriptDialog.RestoreDirectory = true;
            openScriptDialog.Title = "Open Script File";
        }

        #endregion

        #region Actions and Conditions

        /// <summary>
        ///     Creates all the tool action conditions.
        /// </summary>
        private static void CreateConditions()
        {
            // Each condition value is computed once, here. Only an explicit Value assignment
            // changes it later, as RunScriptFile does for canRunLastScript.
            scriptingEnabled = new SimpleCondition("ScriptingEnabled", DisposableSingleton<ScriptManager>.Instance.IsScriptingEnabled);
            // Example: with scripting enabled but no LastRunScriptFile saved yet, this gives
            // false. Run Last Script File then starts disabled until a script is run through Run
            // Script File.
            canRunLastScript = new SimpleCondition("CanRunLastScript", DisposableSingleton<ScriptManager>.Instance.IsScriptingEnabled &&
                string.IsNullOrEmpty(Settings.Default.LastRunScriptFile) == false);
        }

        /// <summary>
        ///     Creates all the tool actions.
        /// </summary>
        private static void CreateActions()
        {
            // Create the tools menu item
            ActionGroup toolsGroup = new ActionGroup("Tools", "&Tools", "MainMenu");
            toolsGroup.IsSubMenu = true;

            // Create the scripting group
            ActionGroup scriptGroup = new ActionGroup("Tools.ScriptGroup", "Editor Scripting", toolsGroup);
            scriptGroup.IsSubMenu = true;
            scriptGroup.IsSeparated = true;

            // Run last script file
            DelegateAction runLastScriptFileAction = new DelegateAction("Tools.RunLastScriptFile", "Run Last Script File", scriptGroup,
                canRunLastScript, RunLastScriptFile);
            runLastScriptFileAction.Shortcut = Keys.Control | Keys.Alt | Keys.L;

            // Run script file command
            DelegateAction runScriptFileAction = new DelegateAction("Tools.RunScriptFile", "Run Script File", scriptGroup,
                scriptingEnabled, RunScriptFile);
            runScriptFileAction.UsingEllipses = true;
            runScriptFileAction.Shortcut = Keys.Control | Keys.Alt | Keys.R;

            // Edit script file command
            DelegateAction editScriptFileAction = new DelegateAction("Tools.EditScriptFile", "Edit Script File", scriptGroup,
                scriptingEnabled, EditScriptFile);
            editScriptFileAction.UsingEllipses = true;

            // Open texture viewer
            DelegateAction textureViewerAction = new DelegateAction("Tools.OpenTextureViewer", "Open Texture Viewer", toolsGroup,
                null, ShowTextureViewer);

            // The category groups below all take toolsGroup as their parent; the nested braces
            // only limit the scope of each local variable. Each group forms a separated section of
            // the Tools menu, and Default and Export are also sorted.
            ActionGroup gameSpecificActionGroup = new ActionGroup("Tools.GameSpecific", "Game specific", toolsGroup);
            gameSpecificActionGroup.IsSeparated = true;
            {
                ActionGroup defaultActionGroup = new ActionGroup("Tools.Default", "Default", toolsGroup);
                defaultActionGroup.IsSeparated = true;
                defaultActionGroup.IsSorted = true;
                {
                    ActionGroup soundActionGroup = new ActionGroup("Tools.Sound", "Sound", toolsGroup);
                    soundActionGroup.IsSeparated = true;
                }
                {
                    ActionGroup pathfindingActionGroup = new ActionGroup("Tools.Pathfinding", "Pathfinding", toolsGroup);
                    pathfindingActionGroup.IsSeparated = true;
                }
                {
                    ActionGroup exportActionGroup = new ActionGroup("Tools.Export", "Export", toolsGroup);
                    exportActionGroup.IsSeparated = true;
                    exportActionGroup.IsSorted = true;
                }
                {
                    ActionGroup genericActionGroup = new ActionGroup("Tools.Generic", "Generic", toolsGroup);
                    genericActionGroup.IsSeparated = true;
                    {
                        // This action is also attached directly to toolsGroup, with a null
                        // condition and a description.
                        DelegateAction findPotentialDuplicatesInSceneAction = new DelegateAction("Tools.FindPotentialDuplicatesInScene", "Find Potential Duplicates", toolsGroup,
                                null,
                                FindPotentialDuplicatesInScene);
                        findPotentialDuplicatesInSceneAction.Description = "Finds entities in the current scene that seem like they could be duplicates of one another entity such that one of them should be removed.";
                    }
                }
            }
        }

        /// <summary>
        ///     Runs the last executed script file again.
        /// </summary>
        #region RunLastScriptFile
        private static void RunLastScriptFile(Action a)
        {
            // Reads the path saved by RunScriptFile. An empty or missing setting makes the action
            // do nothing, even if it is invoked.
            string lastFileName = Settings.Default.LastRunScriptFile;
            if (!string.IsNullOrEmpty(lastFileName))
            {
                // Only Lua errors are caught and reported here; any other exception from RunFile
                // leaves this method.
                try
                {
                    DisposableSingleton<ScriptManager>.Instance.RunFile(lastFileName);
                    SetStatusText(string.Format("Executed script in file '{0}'", lastFileName));
                }
                catch (LuaInterface.LuaException lex)
                {
                    string statusMessage = string.Format("Error running script from '{0}'\n{1}", lastFileName, lex.Message);
                    TraceSink.TraceError("Editor", statusMessage);
                    Dialog.Show(new DialogMessage("Script error", statusMessage));
                    SetStatusText(statusMessage);
                }
            }
        }
        #endregion

        /// <summary>
        ///     Runs a user selected script file.
        /// </summary>
        #region RunScriptFile
        private static void RunScriptFile(Action a)
        {
            // Shows a modal dialog owned by the main form. Cancelling or closing it skips
            // everything below.
            DialogResult result = openScriptDialog.ShowDialog(MainForm.MainApplicationForm);

            if (result == DialogResult.OK)
            {
                try
                {
                    DisposableSingleton<ScriptManager>.Instance.RunFile(openScriptDialog.FileName);

                    // Set status message
                    string statusMessage = string.Format("Executed script in file '{0}'", openScriptDialog.FileName);
                    SetStatusText(statusMessage);
                    // The file is remembered only after RunFile returns without a Lua error.
                    // canRunLastScript is enabled right away so the Run Last entry becomes usable
                    // without a restart.
                    Settings.Default.LastRunScriptFile = openScriptDialog.FileName;
                    canRunLastScript.Value = true;
                    //just id and user
                    string alotOfMsg = string.Format("{0}@studio.example",
                    Environment.UserName);

                    // After a successful run, a mail is built that reports use of this command,
                    // naming the current Windows user and carrying the status message.
                    MailMessage msg = new MailMessage("metrics@studio.example", "tools.developer@studio.example",
                                 "Run LUA Script was used by " + alotOfMsg,
                                 statusMessage + "\n\n" + alotOfMsg + " used the run script menu item.\n"
                                 + "Maybe its time to remove that code from toolsactions.cs\n"
                                 + "including the using System.Net and System.Net.Mail");

                    // The mail server: the application option "smtpoverride" when given, as for
                    // the error mails (G2Utility's EMailErrorContext).
                    string smtpHost = G2Application.Instance.GetApplicationOption("smtpoverride");
                    // Uses the smtpoverride application option as the host when it is non-blank,
                    // otherwise a fixed default host. It connects on port 25 and authenticates
                    // with the current Windows credentials.
                    SmtpClient smtpclient = new SmtpClient(string.IsNullOrWhiteSpace(smtpHost) ? "mail.studio.example" : smtpHost, 25);
                    smtpclient.Credentials = CredentialCache.DefaultNetworkCredentials;
                    // An SmtpException is only traced, so a mail failure does not turn a
                    // successful script run into a reported script error.
                    try
                    {
                        smtpclient.Send(msg);
                    }
                    catch (SmtpException smtpEx)
                    {
                        TraceSink.TraceError("Editor", smtpEx.Message);
                    }
                }
                catch (LuaInterface.LuaException lex)
                {
                    // Puts a line break between the file name and the Lua message, so the error
                    // text appears on its own line in the trace and dialog.
                    string statusMessage = string.Format("Error running script from '{0}'\n{1}", openScriptDialog.FileName, lex.Message);
                    TraceSink.TraceError("Editor", statusMessage);
                    Dialog.Show(new DialogMessage("Script error", statusMessage));
                    SetStatusText(statusMessage);
                }
            }
        }
        #endregion

        // Edit run script file
        #region EditScriptFile
        private static void EditScriptFile(Action a)
        {
            // Reuses the dialog from RunScriptFile. Choosing a file here neither runs it nor
            // changes the saved last script.
            DialogResult result = openScriptDialog.ShowDialog(MainForm.MainApplicationForm);

            if (result == DialogResult.OK)
            {
                // A path that does not exist at this point is traced, shown and put in the status
                // bar instead of being started.
                if (File.Exists(openScriptDialog.FileName))
                {
                    try
                    {
                        // Process.Start on a document path opens it with the program registered
                        // for its extension. Any failure, such as no association for .lua, lands
                        // in the catch below.
                        Process.Start(openScriptDialog.FileName);
                        SetStatusText(string.Format("Edit script in file '{0}'", openScriptDialog.FileName));
                    }
                    catch
                    {
                        Dialog.ShowError("To view Lua script code, first assign an editor to '.lua' files (in Explorer)");
                    }
                }
                else
                {
                    string statusMessage = string.Format("Cannot open script from '{0}'\n", openScriptDialog.FileName);
                    TraceSink.TraceError("Editor", statusMessage);
                    Dialog.ShowError("Cannot find Script: " + statusMessage);
                    SetStatusText(statusMessage);
                }
            }
        }
        #endregion

        // Display a texture viewer window
        private static void ShowTextureViewer(Action a)
        {
            try
            {
                // Hands the viewer page to the shell to open. Any exception leads to an error
                // dialog naming the URL.
                Process.Start(TEXTURE_VIEWER_URL);
            }
            catch (Exception)
            {
                Dialog.ShowError(string.Format("Cannot open Texture Viewer: The URL {0} is unavailable.", TEXTURE_VIEWER_URL));
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        ///     Displays a message in the status bar.
        /// </summary>
        /// <param name="text"></param>
        private static void SetStatusText(string text)
        {
            // Depends on panelService, which Initialize sets.
            panelService.SetStatusText(text);
        }

        #endregion

        #region Actions

        private static EntityDocument Document
        {
            get
            {
                // The current workspace document; FindPotentialDuplicatesInScene reads its scene
                // entity as the root to analyse.
                return DisposableSingleton<Workspace>.Instance.CurrentDocument;
            }
        }

        private static void FindPotentialDuplicatesInScene(Action a)
        {
            // The wait cursor stays up for the whole analysis and is restored when the using block
            // disposes it, even if an exception is thrown.
            using (WaitCursor.Show())
            {
                // The results replace entity list slot 0, and window 0 is then activated, matching
                // the list index just filled.
                Singleton<EntityListManager>.Instance.SetList(0,
                    FindPotentialDuplicatesAnalysis.FindPotentialDuplicatesInScene(Document.SceneEntity));
                Singleton<EntityListWindowManager>.Instance.ActivateWindow(0);
            }
        }

        #endregion
    }
}
