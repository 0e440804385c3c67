/*
 * Exposes editor operations to Lua scripts as static commands: finding buttons and tool windows,
 * writing and reading trace messages, listing, creating and editing scene entities, listing scene
 * files, asking for input, loading scenes, waiting and controlling the main window. Most commands
 * reach the editor through MainForm.MainApplicationForm, Workspace.Workspace.Instance or Singleton
 * managers rather than through instance state. Creating an instance with a ScriptManager hands
 * this class's type to that manager for import and registration. Each public command carries a
 * ScriptMethod name, which can differ from its C# name. The only shared mutable state is the pair
 * of static flags that WaitUntilSceneLoaded resets and its two event handlers set.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Xceed.DockingWindows;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using LuaInterface;

namespace RENNOTIX.Tools.Editor.Scripting
{
    /// <summary>
    /// Apart from m_manager, every member is static, so an instance matters only for what its
    /// constructor does with the ScriptManager.
    /// </summary>
    public class ScriptCommands
    {
        /// <summary>
        /// Set by OnSceneSynchronizedCompleted and reset by WaitUntilSceneLoaded; being static, it
        /// is shared by every caller, so only one wait should run at a time.
        /// </summary>
        static bool sceneSynchronized = false;
        /// <summary>
        /// Set by OnResourceManagerFinishedLoading only after sceneSynchronized is already true,
        /// and reset together with it at the start of each wait.
        /// </summary>
        static bool resourceManagerFinishedLoading = false;

        /// <summary>
        /// Searches only the main form's top-level controls, because the Controls property does not
        /// descend into containers. It returns the first whose Name matches exactly.
        /// </summary>
        [ScriptMethod("GetMainFormButton")]
        public static Button GetMainFormButton(string strButtonName)
        {
            // FindControlsOfType compares exact runtime types, so controls derived from Button are
            // skipped.
            foreach (Button button in FindControlsOfType(typeof(Button)))
            {
                if (button.Name == strButtonName)
                {
                    return button;
                }
            }
            // Not found
            return null;
        }

        /// <summary>
        /// Same top-level, exact-type scope as GetMainFormButton, returned as an ArrayList so a
        /// script can index or iterate it.
        /// </summary>
        [ScriptMethod("GetMainFormButtons")]
        public static System.Collections.ArrayList GetMainFormButtons()
        {
            ArrayList buttons = new ArrayList();
            foreach (Button button in FindControlsOfType(typeof(Button)))
            {
                buttons.Add(button);
            }
            return buttons;
        }

        [ScriptMethod("GetDockableWindow")]
        public static ToolWindow GetDockableWindow(string strWindowName)
        {
            Xceed.DockingWindows.ReadOnlyToolWindowCollection xptest = MainForm.MainApplicationForm.DockLayoutManager.ToolWindows;
            // Looks the tool window up by name in the dock layout manager's read-only collection;
            // what a missing name produces is left to that collection's indexer.
            ToolWindow test = xptest[strWindowName];
            return test;
        }

        [ScriptMethod("GetDockableWindowButtons")]
        public static System.Collections.ArrayList GetDockableWindowButtons(ToolWindow DockableWindow)
        {
            ArrayList buttons = new ArrayList();

            // Only direct children of the tool window are examined, so buttons inside nested
            // panels are not included.
            foreach (Control testcon in DockableWindow.Controls)
            {
                // Exact type equality, so subclasses of Button are excluded just as in
                // FindControlsOfType.
                if (testcon.GetType() == typeof(System.Windows.Forms.Button))
                   buttons.Add(testcon);
            }
            return buttons;
        }

        [ScriptMethod("GetDockableWindowButton")]
        public static System.Windows.Forms.Button GetDockableWindowButton(ToolWindow DockableWindow, string strName)
        {
            // Reuses GetDockableWindowButtons, so the same direct-child, exact-type rules apply,
            // and the first button whose Name matches wins.
            foreach (Button button in GetDockableWindowButtons(DockableWindow))
            {           
                if (button.Name == strName)
                {
                    return button;
                }
            }
            // Not found
            return null;
        }

        /// <summary>
        /// Unlike the Controls property, Control.Controls.Find with searchAllChildren set to true
        /// searches nested containers as well.
        /// </summary>
        static Control[] FindControls(string strName)
        {
            MainForm form = MainForm.MainApplicationForm;
            return form.Controls.Find(strName, true);
        }

        /// <summary>
        /// Lazy filter over the main form's top-level controls; it matches the exact runtime type,
        /// not assignability.
        /// </summary>
        static IEnumerable<Control> FindControlsOfType(Type type)
        {
            foreach (Control control in Controls)
            {
                if (control.GetType() == type)
                {
                    yield return control;
                }
            }
        }


        /// <summary>
        /// Enumerated lazily, so the main form and its control collection are read when a caller
        /// iterates, not when this property is read.
        /// </summary>
        static IEnumerable<Control> Controls
        {
            get
            {
                MainForm form = MainForm.MainApplicationForm;
                foreach (Control control in form.Controls) 
                {
                    yield return control;
                }
            }
        }

        [ScriptMethod("ShowMessage")]
        public static void ShowMessage(string text, string caption)
        {
            Dialog.Show(new DialogMessage(caption, text));
        }

        [ScriptMethod("SetStatusText")]
        public static void SetStatusText(string text)
        {
            MainForm form = MainForm.MainApplicationForm;
            form.SetStatusText(text);
        }

        /// <summary>
        /// C# overloads share one name, so the variant taking format arguments is exposed under a
        /// separate script name ending in 2; both forward straight to TraceSink.
        /// </summary>
        [ScriptMethod("TraceError2")]
        public static void TraceError(string channel, string format, params object[] args)
        {
            TraceSink.TraceError(channel, format, args);
        }

        [ScriptMethod("TraceError")]
        public static void TraceError(string channel, string format)
        {
            TraceSink.TraceError(channel, format);
        }

        [ScriptMethod("TraceWarning2")]
        public static void TraceWarning(string channel, string format, params object[] args)
        {
            TraceSink.TraceWarning(channel, format, args);
        }

        [ScriptMethod("TraceWarning")]
        public static void TraceWarning(string channel, string format)
        {
            TraceSink.TraceWarning(channel, format);
        }

        [ScriptMethod("TraceInfo2")]
        public static void TraceInfo(string channel, string format, params object[] args)
        {
            TraceSink.TraceInfo(channel, format, args);
        }

        [ScriptMethod("TraceInfo")]
        public static void TraceInfo(string channel, string format)
        {
            TraceSink.TraceInfo(channel, format);
        }

        /// <summary>
        /// Returns at most iLast error-level messages, starting from the last entry in the log.
        /// </summary>
        [ScriptMethod("GetLastTraceErrors")]
        public static ArrayList GetLastTraceErrors(int iLast)
        {
            return GetLastTraceEntries(iLast, message => message.Level == TraceMessage.TraceLevel.Error);
        }

        [ScriptMethod("GetLastTraceWarnings")]
        public static ArrayList GetLastTraceWarnings(int iLast)
        {
            return GetLastTraceEntries(iLast, message => message.Level == TraceMessage.TraceLevel.Warning);
        }

        /// <summary>
        /// iLast counts down once per added message. With iLast 3 and five matches, the first three
        /// produced are returned. With 0, the result is empty. A negative value never reaches 0, so
        /// every matching message is returned.
        /// </summary>
        [ScriptMethod("GetLastTraceEntries")]
        public static ArrayList GetLastTraceEntries(int iLast, Predicate<TraceMessage> inclusionFilter)
        {
            ArrayList errors = new ArrayList();
            // GetAllTraceErrors is lazy, so breaking early also stops reading and converting
            // further log entries.
            foreach (TraceMessage m in GetAllTraceErrors(inclusionFilter))
            {
                if (iLast == 0) break;

                errors.Add(m);
                iLast--;
            }
            return errors;
        }

        /// <summary>
        /// Despite the name, the predicate decides which messages are yielded. Entries are read
        /// from the highest index down to index 0.
        /// </summary>
        static IEnumerable<TraceMessage> GetAllTraceErrors(Predicate<TraceMessage> inclusionFilter)
        {
            // Opens the Windows event log named TraceSink; each entry's binary Data is expected to
            // hold a TraceMessage in text form.
            EventLog log = new EventLog("TraceSink");
            int length = log.Entries.Count;
            // The counter runs from Count down to 1 and is indexed with entry - 1. With three
            // entries, it reads indices 2, 1 and 0.
            for (int entry = length; entry > 0; entry--)
            {
                EventLogEntry eventLogEntry = log.Entries[entry - 1];
                // Decodes the raw bytes with the system's default ANSI code page before handing
                // them to the converter.
                string str = Encoding.Default.GetString(eventLogEntry.Data);
                TraceMessage message;
                try
                {
                    // The TypeConverter registered for TraceMessage parses the text. Any entry it
                    // cannot parse throws and is skipped rather than ending the enumeration.
                    System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TraceMessage));
                    message = (TraceMessage)converter.ConvertFrom(str);
                }
                catch  // bad entries happen!
                {
                    continue;
                }
                if (inclusionFilter(message))
                {
                    yield return message;
                }
            }
        }
        
        /// <summary>
        /// Does nothing when no document is open. Otherwise it creates one entity per table value
        /// under the scene's context entity, or under the scene itself when no context entity is
        /// set.
        /// </summary>
        [ScriptMethod("CreateEntitiesInScene")]
        public static void CreateEntitiesInScene(LuaTable resourceURIs)
        {
            if (null != Workspace.Workspace.Instance.CurrentDocument)
            {
                Scene scene = Workspace.Workspace.Instance.CurrentDocument.SceneEntity;
                Entity selectEnt = (null != scene.ContextEntity) ? scene.ContextEntity : scene;

                // Convert to list of ResourceID's
                List<ResourceID> resourceIDs = new List<ResourceID>();
                // Enumerating a LuaTable yields DictionaryEntry pairs; only the values are used,
                // each turned into a string and then a ResourceID, and the keys are ignored.
                foreach(DictionaryEntry entry in resourceURIs)
                {
                    resourceIDs.Add(new ResourceID(entry.Value.ToString()));
                }

                // Create entities
                MainForm mf = MainForm.MainApplicationForm;
                // The resource IDs are passed on in the order the table enumerated them.
                mf.EngineView.AddEntitiesFromIDs(resourceIDs, selectEnt, false, false);
            }
        }

        // Return the entity selected in the active camera dropdown
        [ScriptMethod("GetActiveCamera")]
        public static Entity GetActiveCamera()
        {
            MainForm mf = MainForm.MainApplicationForm;
            return mf.EngineView.GetCameraSelectedInDropdown();
        }

        /// <summary>
        /// Only direct children of the context entity, or of the scene root, are searched, and the
        /// first exact Name match is returned. Like every Entities-based command, it needs a
        /// current document.
        /// </summary>
        [ScriptMethod("GetSceneEntityByName")]
        public static Entity GetSceneEntityByName(string strEntityName)
        {
            foreach (Entity ent in Entities)
            {
                if (ent.Name == strEntityName)
                {
                    return ent;
                }
            }
            // Not found
            return null;
        }

        /// <summary>
        /// The value must be a boxed double, as Lua numbers arrive, because unboxing requires the
        /// exact type. For example, 0.5 becomes 0.5f, while a boxed int or float would throw
        /// InvalidCastException.
        /// </summary>
        [ScriptMethod("SetFloatProperty")]
        public static void SetFloatProperty(Entity ent, string property, object value)
        {
            float fValue = (float)((double)value); //cast object to double then to float   
            CoreEntityCommands.SetProperty(ent, property, fValue);
        }
        
        /// <summary>
        /// Snapshot of the direct children of the context entity, or of the scene root, in child
        /// order.
        /// </summary>
        [ScriptMethod("Entities")]
        public static ArrayList GetEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                entities.Add(entity);
            }
            return entities;
        }

        [ScriptMethod("GetCameraEntities")]
        public static ArrayList GetCameraEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                // Case-sensitive substring test on the type name, so any type whose full name
                // contains this text is included. The light queries below follow the same rule
                // with their own text.
                if (entity.EntityType.TypeName.Contains("Runtime.Entity.Camera"))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("GetSpotLightEntities")]
        public static ArrayList GetSpotLightEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.EntityType.TypeName.Contains("Runtime.Entity.LightSpotEntity"))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("GetOmniLightEntities")]
        public static ArrayList GetOmniLightEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.EntityType.TypeName.Contains("Runtime.Entity.LightOmniEntity"))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("GetDirectionalLightEntities")]
        public static ArrayList GetDirectionalLightEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.EntityType.TypeName.Contains("Runtime.Entity.LightDirectionalEntity"))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("GetSpotSquareLightEntities")]
        public static ArrayList GetSpotSquareLightEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.EntityType.TypeName.Contains("Runtime.Entity.LightSpotSquareEntity"))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Hidden and visible results together cover every direct child, because each child is
        /// tested against IsHidden.
        /// </summary>
        [ScriptMethod("EditorHiddenEntities")]
        public static ArrayList GetEditorHiddenEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.IsHidden == true)
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("EditorVisibleEntities")]
        public static ArrayList GetEditorVisibleEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.IsHidden == false)
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        [ScriptMethod("SpatialEntities")]
        public static ArrayList GetSpatialEntities()
        {
            ArrayList entities = new ArrayList();
            foreach (Entity entity in Entities)
            {
                if (entity.IsSpatial == true)
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Copies the main selection, which is not limited to the children that Entities
        /// enumerates.
        /// </summary>
        [ScriptMethod("SelectedEntities")]
        public static ArrayList GetSelectedEntities()
        {            
            ArrayList entities = new ArrayList();
            entities.AddRange(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
            return entities;
        }


        [ScriptMethod("UnSelectedEntities")]
        public static ArrayList GetUnSelectedEntities()
        {
            ArrayList entities = new ArrayList();
            // Except has set semantics, so the result holds each unselected child once, compared
            // with default equality.
            foreach (Entity entity in Entities.Except<Entity>(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>()))
            {
                entities.Add(entity);
            }
            return entities;
        }

        /// <summary>
        /// Re-reads the current document on every enumeration, picks the context entity or the
        /// scene, and yields only its immediate children. Nothing deeper is yielded.
        /// </summary>
        static IEnumerable<Entity> Entities
        {
            get
            {
                Scene scene = Workspace.Workspace.Instance.CurrentDocument.SceneEntity;
                Entity root = (null != scene.ContextEntity) ? scene.ContextEntity : scene;
                foreach (Entity entity in root.Children)
                {
                    yield return entity;
                }
            }
        }

        [ScriptMethod("GetAllSceneFilenames")]
        public static ArrayList GetAllSceneFilenames()
        {       
            // The pattern .* matches every path, so this lists every .entity file under the scenes
            // folder and its subfolders.
            return GetFilenames("assembly:/Scenes", ".*", "*.entity", true);
        }

        [ScriptMethod("GetSceneFilenames")]
        public static ArrayList GetSceneFilenames(String strSearchPattern)
        {
            return GetFilenames("assembly:/Scenes", strSearchPattern, "*.entity", true);
        }


        /// <summary>
        /// Resolves the resource ID to a folder and lists files matching strFilter, recursing and
        /// returning full paths. It keeps those where the case-insensitive regex matches anywhere
        /// in the full path.
        /// </summary>
        [ScriptMethod("GetFilenames")]
        public static ArrayList GetFilenames(String strResourceID, String strSearchPattern, String strFilter, bool bRecursive)
        {
            ArrayList alFiles = new ArrayList();

            string filePath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID(strResourceID));

            RegexOptions options = RegexOptions.None;
            options |= RegexOptions.IgnoreCase;
            MatchCollection mat;

            // The pattern is not anchored. For example, forest matches a path ending in
            // Scenes\Woods\Forest01.entity, because any match in the path counts. An invalid
            // pattern throws ArgumentException.
            Regex reg = new Regex(strSearchPattern, options);

            foreach (String s in getFilenames(filePath, strFilter, true, true))
            {
                    mat = reg.Matches(s);
                    if (mat.Count > 0)
                        alFiles.Add(s);
            }
               

            return alFiles;
        }


        /// <summary>
        /// Depth first: files from every subfolder are yielded before the files of the folder
        /// itself. A null filter lists all files, otherwise strFilter is a DirectoryInfo wildcard
        /// such as *.entity.
        /// </summary>
        static IEnumerable<String> getFilenames(String strRootFolder, String strFilter, bool bRecursive, bool bFullPath)
        {
            DirectoryInfo rootDirectoryInfo = new DirectoryInfo(strRootFolder);

            if (bRecursive)
            {
                foreach(DirectoryInfo dir in rootDirectoryInfo.GetDirectories())
                    foreach (String s in getFilenames(dir.FullName, strFilter, bRecursive, bFullPath))
                        yield return s;
            }

            FileInfo[] fileInfosArray;
            if (strFilter == null)
                fileInfosArray = rootDirectoryInfo.GetFiles();
            else
                fileInfosArray = rootDirectoryInfo.GetFiles(strFilter);

            foreach (FileInfo fileInfoElement in fileInfosArray)
            {
                if (true == bFullPath)
                    yield return fileInfoElement.FullName;
                else
                    yield return fileInfoElement.Name;
            };
        }

        [ScriptMethod("ShowInputBox")]
        public static string ShowInputBox(string strPrompt, string strDefault, string strTitle)
        {
            // Shown modally and centered on its parent. Any result other than OK, such as Cancel
            // or closing the box, returns null.
            ScriptCommandsInputBox inputBox = new ScriptCommandsInputBox(strPrompt, strDefault, strTitle);
            inputBox.StartPosition = FormStartPosition.CenterParent;
            DialogResult dialogResult = inputBox.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                return inputBox.Value;
            }
            return null;
        }

        [ScriptMethod("ShowInputBoxInt")]
        public static int ShowInputBoxInt(string strPrompt, string strDefault, string strTitle)
        {
            // Int32.Parse throws FormatException on non-numeric text. A cancelled box returns 0,
            // which a script cannot tell apart from an entered 0.
            string strInput = ShowInputBox(strPrompt, strDefault, strTitle);
            if (strInput != null)
            {
                return Int32.Parse(strInput);
            }
            return 0;
        }

        [ScriptMethod("ShowInputBoxFloat")]
        public static float ShowInputBoxFloat(string strPrompt, string strDefault, string strTitle)
        {
            // float.Parse follows the current culture's decimal separator. Cancel returns 0.0f
            // just as the integer variant returns 0.
            string strInput = ShowInputBox(strPrompt, strDefault, strTitle);
            if (strInput != null)
            {
                return float.Parse(strInput);
            }
            return 0.0f;
        }

        [ScriptMethod("TraceWriteLine")]
        public static void TraceWriteLine(string line)
        {
            // The line goes both to the Trace listeners and to standard output.
            System.Diagnostics.Trace.WriteLine(line);
            Console.WriteLine(line);
        }

        /// <summary>
        /// Blocks the calling script until the active engine reports a synchronized scene and,
        /// after that, the resource manager reports it has finished loading. Both events must
        /// arrive after this call, since the flags are reset first.
        /// </summary>
        [ScriptMethod("WaitUntilSceneLoaded")]
        public static void WaitUntilSceneLoaded()
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // Handlers are attached before the flags are reset and removed once both are set, so
            // only events raised during this wait count.
            engineService.SceneSynchronizedComplete += OnSceneSynchronizedCompleted;
            engineService.ResourceManagerFinishedLoading += OnResourceManagerFinishedLoading;
            Console.WriteLine("Waiting for scene to complete loading.");
            ScriptCommands.sceneSynchronized = false;
            ScriptCommands.resourceManagerFinishedLoading = false;
            while (!ScriptCommands.sceneSynchronized || !ScriptCommands.resourceManagerFinishedLoading)
            {
                // DoEvents pumps the message queue so the event handlers can run while the loop
                // spins on the UI thread.
                Application.DoEvents();
            }
            Console.WriteLine("Scene loaded!");

            engineService.ResourceManagerFinishedLoading -= OnResourceManagerFinishedLoading;
            engineService.SceneSynchronizedComplete -= OnSceneSynchronizedCompleted;
        }

        /// <summary>
        /// Events from engines other than the active one are ignored.
        /// </summary>
        public static void OnSceneSynchronizedCompleted(IEngineController engine)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engine == engineService.ActiveEngine)
            {
                ScriptCommands.sceneSynchronized = true;
            }
        }

        public static void OnResourceManagerFinishedLoading()
        {
            // A resource-loading event that arrives before the scene is synchronized is dropped,
            // so the required order is synchronization first, then resource loading.
            if (ScriptCommands.sceneSynchronized)
            {
                ScriptCommands.resourceManagerFinishedLoading = true;
            }
        }

       private ScriptManager m_manager;

        /// <summary>
        /// Stores the manager, imports this type's assembly into the script manager, and registers
        /// this type's script methods, which are all static, as functions.
        /// </summary>
        public ScriptCommands(ScriptManager manager)
        {
            m_manager = RENNOTIX.Editor.Controls.Helpers.AssignAndThrowIfNull(manager);
            m_manager.ImportAssemblyForType(typeof(ScriptCommands));
            m_manager.RegisterScriptMethodsAsFunctions(this.GetType());
        }

        [ScriptMethod("ExitEditor")]
        public static void ExitEditor()
        {
            MainForm.MainApplicationForm.Close();
        }

        [ScriptMethod("ExitEditorWithExitCode")]
        public static void ExitEditorWithExitCode(int exitCode)
        {
            // Setting Environment.ExitCode before closing makes the process report this code when
            // it exits normally.
            Environment.ExitCode = exitCode;
            MainForm.MainApplicationForm.Close();
        }

        [ScriptMethod("TogglePlayMode")]
        public static void TogglePlayMode()
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.EngineView.TogglePlayMode();
        }

        /// <summary>
        /// sceneFile is combined with the main form's AssemblyPath. Path.Combine returns sceneFile
        /// unchanged when it is already rooted. Any exception is shown in an error dialog and
        /// reported to the script as false.
        /// </summary>
        [ScriptMethod("LoadScene")]
        public static bool LoadScene(string sceneFile)
        {
            MainForm mf = MainForm.MainApplicationForm;
            string path = mf.AssemblyPath;
            try
            {
                OpenDocument(System.IO.Path.Combine(path, sceneFile));
            }
            catch (Exception e)
            {
                Dialog.ShowError(String.Format("Could not load scene {0}\n{1}", sceneFile, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as LoadScene but with the path used as given; failure shows the exception message
        /// and returns false.
        /// </summary>
        [ScriptMethod("LoadSceneFullPath")]
        public static bool LoadSceneFullPath(string fullpath)
        {
            try
            {
                MainForm mf = MainForm.MainApplicationForm;
                OpenDocument(fullpath);
            }
            catch (Exception e)
            {
                Dialog.ShowError(String.Format("Could not load scene {0}\n{1}", fullpath, e.Message));
                return false;
            }
            return true;
        }

        [ScriptMethod("RefreshEditor")]
        public static void RefreshEditor()
        {
            // Processes pending window messages once, which lets the UI catch up between script
            // steps.
            Application.DoEvents();
        }

        [ScriptMethod("NewDocument")]
        public static void NewDocument()
        {
            // Runs the editor action registered under this name, as a menu command would.
            Singleton<ActionManager>.Instance.ExecuteAction("File.New");
        }      
        

        [ScriptMethod("ZoomAll")]
        public static void ZoomAll()
        {
            Singleton<ActionManager>.Instance.ExecuteAction("View.ZoomAll");
        }

        [ScriptMethod("MinimizeEditorWindow")]
        public static void MinimizeEditorWindow()
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.WindowState = FormWindowState.Minimized;
        }

        [ScriptMethod("IsEngineConnected")]
        public static bool IsEngineConnected()
        {
            MainForm mf = MainForm.MainApplicationForm;
            // The active engine is cast to the concrete EngineController to reach its Connection.
            RENNOTIX.ToolsBase.Model.Engine.EngineController c = (RENNOTIX.ToolsBase.Model.Engine.EngineController)mf.EnginesControl.ActiveEngine;
            return c.Connection.IsConnected;
        }

        [ScriptMethod("MaximizeEditorWindow")]
        public static void MaximizeEditorWindow()
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.WindowState = FormWindowState.Maximized;
        }

        [ScriptMethod("NormalEditorWindow")]
        public static void NormalEditorWindow()
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.WindowState = FormWindowState.Normal;
        }

        [ScriptMethod("ResizeEditor")]
        public static void ResizeEditor(int mNewX, int mNewY)
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.Size = new System.Drawing.Size(mNewX, mNewY);
        }

        /// <summary>
        /// Blocks the calling thread for one second without pumping messages, so the editor UI does
        /// not update meanwhile; Wait pumps messages instead.
        /// </summary>
        [ScriptMethod("SleepOneSecond")]
        public static void Sleep()
        {
            //Sleep for 1 second
            System.Threading.Thread.Sleep(1000);
        }
        [ScriptMethod("Sleep")]
        public static void Sleep(int mTime)
        {
            //Sleep for mTime milli seconds
            System.Threading.Thread.Sleep(mTime);
        }

        [ScriptMethod("Wait")]
        public static void Wait(int milliSeconds)
        {
            // Sleeps in 100 ms steps, pumping messages before each. With 250 it runs three times
            // (250, 150, 50), about 300 ms in total. Zero or a negative value returns at once.
            for (; milliSeconds > 0; milliSeconds -= 100)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        [ScriptMethod("ExecuteFile")]
        public static bool? ExecuteFile(string file)
        {
            // Three outcomes: null when the file does not exist, true when Process.Start did not
            // throw, and false when it threw.
            bool? result = null;
            if (File.Exists(file))
            {
                result = true;
                try
                {
                    // Process.Start with a file path opens it with its associated program, not
                    // only executables.
                    System.Diagnostics.Process.Start(file);
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        [ScriptMethod("GetCurrentDocument")]
        public static EntityDocument GetCurrentDocument()
        {
            return Workspace.Workspace.Instance.CurrentDocument;
        }

        [ScriptMethod("GetCurrentSelection")]
        public static IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> GetCurrentSelection()
        {
            // Uses the active selection, unlike SelectedEntities, which uses the main selection.
            // ToList takes a snapshot so later selection changes do not affect the result.
            return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().ToList();
        }

        [ScriptMethod("GetCurrentSelectionWithRecursiveChildren")]
        public static IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> GetCurrentSelectionWithRecursiveChildren()
        {
            List<RENNOTIX.Tools.Editor.Model.Entity> selectionWithChildren = new List<RENNOTIX.Tools.Editor.Model.Entity>();
            foreach (Entity eSelected in Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>())
            {
                // Only the ChildrenRecursive of each selected entity are gathered. The lists are
                // concatenated without removing duplicates.
                selectionWithChildren.AddRange(eSelected.ChildrenRecursive);
            }
            return selectionWithChildren;
        }

        [ScriptMethod("SetGameOutput")]
        public static void SetGameOutput(bool newState)
        {
            MainForm mf = MainForm.MainApplicationForm;
            mf.EnginesControl.GameOutputEnabledWhileNotStopped = newState;
        }

        static void OpenDocument(string fileName)
        {
            // Every scene load from this class goes through OpenDocumentSafely; its exceptions are
            // caught by LoadScene and LoadSceneFullPath.
            Workspace.Workspace.Instance.OpenDocumentSafely(fileName);
        }

    }
}
