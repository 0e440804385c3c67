/*
 * Keeps the tool's per-user settings as one UserSettings object. The service constructor reads the
 * object from an XML file in the user's application data folder. Other code changes that same
 * object in place through the read-only UserSettings property. A handler on the WPF application's
 * Exit event then writes the object back to the same file. Load and Save are static and take any
 * path, so they also work without a service instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// The tool's per-user settings, kept as XML in the user's application data folder.
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. It runs before the file's
        /// elements are applied, so any setting missing from the file keeps the default set here.
        /// </summary>
        public UserSettings()
        {
            WindowState = WindowState.Normal;
            // Rect takes left, top, width and height: a 1280 by 800 window placed 100 pixels from
            // the top-left corner.
            WindowRect = new Rect(100, 100, 1280, 800);
            OpenDocuments = new List<string>();
            RecentAnimationFiles = new ObservableCollection<string>();
            RecentAnimationSetFiles = new ObservableCollection<string>();
            ActiveLayout = "";
            InitialAnimationDirectory = "";
            InitialAnimationSetDirectory = "";
        }

        public WindowState WindowState { get; set; }
        public Rect WindowRect { get; set; }
        public List<string> OpenDocuments { get; set; }
        public ObservableCollection<string> RecentAnimationFiles { get; set; }
        public ObservableCollection<string> RecentAnimationSetFiles { get; set; }
        public string ActiveLayout { get; set; }
        public string InitialAnimationDirectory { get; set; }
        public string InitialAnimationSetDirectory { get; set; }
        public bool AutoCheckoutResources { get; set; }
        public bool PlaybackFollowsEventView { get; set; }
        public bool ManualEngineConnect { get; set; }
        public bool PropertyEventNames { get; set; }
        public bool AnimationSetChecking { get; set; }
        public int SelectedSceneIndex { get; set; }
        public int SelectedCharacterIndex { get; set; }
        public bool OrthographicProjection { get; set; }
        public bool LockCameraTranslation { get; set; }
        public bool LockCameraRotation { get; set; }
        public bool DisplayCharacterPosition { get; set; }
        public bool DisplayCharacterFootsteps { get; set; }
    }

    /// <summary>
    /// Loads the user settings at start and writes them back when the application exits.
    /// </summary>
    [Export]
    public class ApplicationService
    {
        private UserSettings _userSettings;

        public ApplicationService()
        {
            // Settings are loaded once per service instance. The Exit handler below saves whatever
            // this field holds at exit, including changes other code made through UserSettings.
            _userSettings = Load(SettingsPath);
            // With no running WPF application, no Exit handler is attached and nothing is saved
            // automatically.
            if (Application.Current != null)
                Application.Current.Exit += (s, e) => Save(SettingsPath, _userSettings);
        }

        public UserSettings UserSettings
        {
            get { return _userSettings; }
        }

        public static string SettingsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AnimationTool2", "UserSettings.xml"); }
        }

        /// <summary>
        /// A missing or unreadable file gives the default settings.
        /// </summary>
        public static UserSettings Load(string path)
        {
            if (File.Exists(path))
            {
                // Only InvalidOperationException is caught, which is how XmlSerializer reports
                // malformed or mismatched XML. Errors opening the file, such as IOException, still
                // reach the caller.
                try
                {
                    using (var stream = File.OpenRead(path))
                        return (UserSettings)new XmlSerializer(typeof(UserSettings)).Deserialize(stream);
                }
                catch (InvalidOperationException)
                {
                }
            }
            return new UserSettings();
        }

        public static void Save(string path, UserSettings settings)
        {
            // Creates the settings folder on first save. File.Create then replaces any existing
            // file completely.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, settings);
        }
    }
}
