/*
 * Tests the plug-in service manager: finding services in a compiled plug-in assembly, starting
 * them in dependency order, looking them up, and rejecting duplicates, missing files, circular
 * dependencies and types without a startup constructor. A one-time setup compiles PluginSource
 * into a temporary folder as Sample.plugin.dll. Each folder test then loads that file into its own
 * new manager by base name and suffix. The nested circular, hooked and startup-less classes are
 * registered by type instead. The greeting check relies on ServiceManager.Instance reaching the
 * services started by the local manager.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace Tests.PluginServices
{
    /// <summary>
    /// The plug-in interfaces are defined in the test assembly, which the plug-in references, so
    /// the plug-in and the test look services up by the same types.
    /// </summary>
    public interface IGreetingService : IPlugin
    {
        string Greet(string name);
    }

    public interface ITimeService : IPlugin
    {
        /// <summary>
        /// Each time service stores the start number it was given, which shows the order in which
        /// services started.
        /// </summary>
        int StartOrder { get; }
    }

    [TestFixture]
    public class ServiceManagerTests
    {
        // Two services in one plug-in assembly; the greeting service depends on the time service.
        private const string PluginSource = @"
using RENNOTIX.ToolsBase.Model.PluginServices;
using Tests.PluginServices;

namespace SamplePlugin
{
    [PluginService(Description = ""Time"")]
    public class TimeService : ITimeService
    {
        public static int Started;
        private readonly int order;
        [PluginStartup]
        public TimeService(IServiceManager manager) { order = ++Started; }
        public int StartOrder { get { return order; } }
    }

    [PluginService(Description = ""Greeting"")]
    [PluginDependency(typeof(ITimeService))]
    public class GreetingService : IGreetingService
    {
        private readonly ITimeService time;
        [PluginStartup]
        public GreetingService(IServiceManager manager)
        {
            time = ServiceManager.Instance.GetServiceInstance<ITimeService>();
            TimeService.Started++;
        }
        public string Greet(string name) { return ""Hello "" + name + "" after time service #"" + time.StartOrder; }
        [PluginCanClose]
        public bool CanClose() { return false; }
    }
}";

        /// <summary>
        /// A folder named with a GUID for each fixture run, so leftover or concurrent runs do not
        /// collide.
        /// </summary>
        private string pluginFolder;

        [OneTimeSetUp]
        public void BuildPlugin()
        {
            pluginFolder = Path.Combine(Path.GetTempPath(), "plugintest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pluginFolder);
            string testDirectory = TestContext.CurrentContext.TestDirectory;
            // The plug-in is compiled against the plug-in services library beside the tests and
            // against this test assembly, which defines the interfaces it implements.
            var parameters = new CompilerParameters(
                new[]
                {
                    "System.dll",
                    Path.Combine(testDirectory, "RENNOTIX.ToolsBase.Model.PluginServices.dll"),
                    typeof(IGreetingService).Assembly.Location
                },
                Path.Combine(pluginFolder, "Sample.plugin.dll"));
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, PluginSource);
            // The compiler errors are joined into the failure message, so a broken plug-in source
            // shows why it failed.
            Assert.IsFalse(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
        }

        [OneTimeTearDown]
        public void RemovePlugin()
        {
            // Cleanup failures are swallowed so a locked or protected folder does not fail the
            // fixture.
            try
            {
                Directory.Delete(pluginFolder, true);
            }
            catch (IOException)
            {
                // The loaded assembly may still be locked.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        [Test]
        public void PluginInFolder_IsFoundStartedInDependencyOrderAndLookedUp()
        {
            var manager = new ServiceManager();
            // Only the file named Sample plus the suffix is loaded; loading registers the services
            // without starting them, as the next asserts show.
            manager.LoadServicesInFolder(pluginFolder, new[] { "Sample" }, ".plugin.dll");

            Assert.IsTrue(manager.IsServiceLoaded(typeof(IGreetingService).FullName));
            Assert.IsFalse(manager.IsServiceRunning(typeof(IGreetingService).FullName));
            // Asking for an instance before it has started throws ServiceNotStartedException
            // instead of returning null.
            Assert.Throws<ServiceNotStartedException>(() => manager.GetServiceInstance<IGreetingService>());

            manager.StartAllServices();

            // The time service starts first although the greeting service's name sorts before it.
            Assert.AreEqual("Hello you after time service #1", ServiceManager.Instance.GetServiceInstance<IGreetingService>().Greet("you"));
            // Start order 1 means the time service's constructor ran first; the greeting
            // constructor increments the same counter only afterwards.
            Assert.AreEqual(1, manager.GetServiceInstance<ITimeService>().StartOrder);
            // The greeting service's can-close hook returns false, so the manager refuses to close
            // while that service runs.
            Assert.IsFalse(manager.CanClose());

            manager.ShutdownAllServices();
            Assert.IsFalse(manager.IsServiceRunning(typeof(ITimeService).FullName));
        }

        [Test]
        public void LoadingTheSameNamesTwice_WarnsAboutDuplicates()
        {
            var manager = new ServiceManager();
            string warnings = "";
            // Each warning appends its title and a semicolon, so the expected string means exactly
            // two duplicate warnings.
            manager.UserWarning += (title, message) => warnings += title + ";";
            manager.LoadServicesInFolder(pluginFolder, new[] { "Sample" }, ".plugin.dll");
            manager.LoadServicesInFolder(pluginFolder, new[] { "Sample" }, ".plugin.dll");

            // The second load finds both services again, one warning each; the first registrations
            // stay, so two services remain loaded.
            Assert.AreEqual("Duplicate plug-in found;Duplicate plug-in found;", warnings);
            Assert.AreEqual(2, manager.LoadedServices.Count());
        }

        [Test]
        public void MissingPluginFile_ThrowsServiceException()
        {
            var manager = new ServiceManager();
            // A requested name with no matching file is an error, not a silent skip.
            Assert.Throws<ServiceException>(() => manager.LoadServicesInFolder(pluginFolder, new[] { "Absent" }, ".plugin.dll"));
        }

        /// <summary>
        /// A and B depend on each other by name, so neither can be started first.
        /// </summary>
        [PluginService(Name = "A")]
        [PluginDependency("B")]
        public class CircularA : IPlugin
        {
            [PluginStartup]
            public CircularA(IServiceManager manager)
            {
            }
        }

        [PluginService(Name = "B")]
        [PluginDependency("A")]
        public class CircularB : IPlugin
        {
            [PluginStartup]
            public CircularB(IServiceManager manager)
            {
            }
        }

        [Test]
        public void CircularDependency_ThrowsBeforeAnyServiceStarts()
        {
            var manager = new ServiceManager();
            manager.AddService(typeof(CircularA));
            manager.AddService(typeof(CircularB));

            // The cycle is detected before any constructor runs, and neither service is left
            // running.
            var e = Assert.Throws<ServiceException>(() => manager.StartAllServices());
            StringAssert.Contains("Circular", e.Message);
            Assert.IsFalse(manager.IsServiceRunning("A"));
            Assert.IsFalse(manager.IsServiceRunning("B"));
        }

        [Test]
        public void StartingOneServiceOfACircle_ThrowsInsteadOfRecursing()
        {
            var manager = new ServiceManager();
            manager.AddService(typeof(CircularA));
            manager.AddService(typeof(CircularB));

            // Starting A alone must not recurse into B and back; it throws with the same Circular
            // message, and B stays stopped.
            var e = Assert.Throws<ServiceException>(() => manager.StartupService("A"));
            StringAssert.Contains("Circular", e.Message);
            Assert.IsFalse(manager.IsServiceRunning("B"));
        }

        /// <summary>
        /// Its can-close hook returns false, yet the manager allows closing because the service
        /// never started, so hooks of stopped services are not consulted.
        /// </summary>
        [PluginService(Name = "Hooked")]
        public class HookedService : IPlugin
        {
            [PluginStartup]
            public HookedService(IServiceManager manager)
            {
            }

            [PluginShutdown]
            public void Shutdown()
            {
            }

            [PluginCanClose]
            public bool CanClose()
            {
                return false;
            }
        }

        [Test]
        public void ServiceNeverStarted_LetsTheEditorCloseAndShutDown()
        {
            var manager = new ServiceManager();
            manager.AddService(typeof(HookedService));

            Assert.IsTrue(manager.CanClose());
            manager.ShutdownAllServices();
            Assert.IsFalse(manager.IsServiceRunning("Hooked"));
        }

        /// <summary>
        /// It has no constructor marked as the startup constructor, and AddService rejects it at
        /// registration.
        /// </summary>
        [PluginService]
        public class NoStartupService : IPlugin
        {
        }

        [Test]
        public void ServiceWithoutStartupConstructor_IsRejected()
        {
            var manager = new ServiceManager();
            Assert.Throws<ServiceException>(() => manager.AddService(typeof(NoStartupService)));
        }
    }
}
