using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using NUnit.Framework;
using RENNOTIX.Apps.AnimationTool2.ViewModels;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using Tests.Resource;

namespace Tests.AnimationTool2
{
    /// <summary>
    /// The engine window's view model as AnimationTool2's Main and main window join it (the WPF main
    /// dispatcher for remote calls, the view model locator), on a copy of the example project whose
    /// scene and character templates hold several entries, scanned by the project's resource server
    /// (its own ports), which hands on their ids in lower case. It runs in a domain of its own:
    /// 027's CompositionHost catalogs the view models' assembly only where it is loaded first.
    /// </summary>
    [TestFixture, Timeout(300000)]
    public class EngineViewModelTests
    {
        const string Entity = "  <Entity Name=\"{0}\" Type=\"[modules:/runtime.entity.moduleinfo?ZCompositeEntity.class].entitytype\" ID=\"0000000000000000000000000000000{1}\" Parent=\"SCENE\" />\n";

        static string[] scenes, characters, commands;
        static string engineWindow;

        [OneTimeSetUp]
        public void OpenTheEngineViewModel()
        {
            string project = ResourceProgramRunner.CopyExampleProject();
            string config = Path.Combine(project, "resource-config.ini");
            File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15163").Replace("15124", "15164"));
            WriteTemplate(project, "at2_scenes", "stage", "street");
            WriteTemplate(project, "at2_characters", "hero", "guard", "dog");
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 -ao ProjectPath \"" + project + "\"") { UseShellExecute = false });
            var domain = AppDomain.CreateDomain("animationtool2", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
            try
            {
                for (int attempt = 0; attempt < 240 && !Listening(15163); attempt++)
                    Thread.Sleep(250);
                domain.SetData("project", project);
                domain.DoCallBack(Open);
                scenes = (string[])domain.GetData("scenes");
                characters = (string[])domain.GetData("characters");
                commands = (string[])domain.GetData("commands");
                engineWindow = (string)domain.GetData("engineWindow");
            }
            finally
            {
                AppDomain.Unload(domain);
                ResourceProgramRunner.EndServer(server, project);
                Directory.Delete(project, true);
            }
        }

        static void WriteTemplate(string project, string name, params string[] entries)
        {
            string file = Path.Combine(project, "assembly", "_pro", "Animation", name + ".template");
            string shipped = File.ReadAllText(file);
            var text = new StringBuilder(shipped.Substring(0, shipped.IndexOf("<Content>") + "<Content>".Length) + "\n");
            text.Append("  <Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\" />\n");
            for (int i = 0; i < entries.Length; i++)
                text.AppendFormat(Entity, entries[i], i + 1);
            File.WriteAllText(file, text.Append("</Content></EntityGraphData>\n").ToString());
        }

        static void Open()
        {
            new G2Application(new[] { "-ao", "ProjectPath", (string)AppDomain.CurrentDomain.GetData("project"), "-ao", "NonInteractiveMode", "1" }, "Tests", false, true, false);
            ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
            RemoteCallManager.SetMainDispatcher(new WpfDispatcher(Dispatcher.CurrentDispatcher));
            new System.Windows.Application();
            try
            {
                EngineViewModel engine = new ViewModelLocator().EngineViewModel;
                AppDomain.CurrentDomain.SetData("scenes", engine.Scenes.Select(s => s.Name + " " + s.Resource).ToArray());
                AppDomain.CurrentDomain.SetData("characters", engine.Characters.Select(s => s.Name + " " + s.Resource).ToArray());
                AppDomain.CurrentDomain.SetData("commands", engine.GetType().GetProperties().Where(p => p.PropertyType == typeof(ICommand)).Select(p => p.Name).ToArray());
                Assembly views = engine.GetType().Assembly;
                using (var reader = new ResourceReader(views.GetManifestResourceStream(views.GetName().Name + ".g.resources")))
                {
                    string type;
                    byte[] data;
                    reader.GetResourceData("src/apps/animationtool2/views/enginetoolwindow.baml", out type, out data);
                    AppDomain.CurrentDomain.SetData("engineWindow", Encoding.GetEncoding("iso-8859-1").GetString(data));
                }
            }
            finally
            {
                ResourceDatabase.Shutdown();
            }
        }

        static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Test]
        public void ScenesAndCharactersAreNamedAfterTheirEntries()
        {
            CollectionAssert.AreEqual(new[] { "stage", "street" }, scenes.Select(s => s.Split(' ')[0]).ToArray());
            CollectionAssert.AreEqual(new[] { "hero", "guard", "dog" }, characters.Select(s => s.Split(' ')[0]).ToArray());
        }

        [Test]
        public void TheirEntityTypesAreDerivedWithOneDot()
        {
            Assert.AreEqual("[assembly:/_pro/animation/at2_scenes.template?/stage.entitytemplate].pc_entitytype", scenes[0].Split(' ')[1]);
            Assert.AreEqual("[assembly:/_pro/animation/at2_characters.template?/dog.entitytemplate].pc_entitytype", characters[2].Split(' ')[1]);
        }

        /// <summary>
        /// The engine window that the main window opens on the view model (its compiled XAML, as
        /// InitializeComponent loads it) binds the settings a user chooses there and every command;
        /// its Manual Engine Connect check box binds the main window's view model (the window's
        /// DataContext), which keeps the choice in the user settings and hands it on to this one.
        /// </summary>
        [Test]
        public void TheEngineWindowBindsTheSettingsAndCommands()
        {
            var names = new[] { "Scenes", "SelectedSceneIndex", "Characters", "SelectedCharacterIndex", "PlaySpeedModifier", "IsLooping", "EngineUpdateState",
                "ManualEngineConnect", "OrthographicProjection", "LockCameraToEntity", "LockCameraTranslation", "LockCameraRotation",
                "DisplayCharacterPosition", "DisplayCharacterFootsteps", "Entities" }.Concat(commands);
            // A "{Binding Name ...}" keeps its path as the markup extension's parameter, which ends with a '+' record.
            foreach (string name in names)
                Assert.IsTrue(engineWindow.Contains(name + "+"), name + " is not bound");
            Assert.IsTrue(engineWindow.Contains("DataContext.ManualEngineConnect+"), "the check box does not reach the main window's view model");
        }
    }
}
