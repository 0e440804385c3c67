/*
 * Holds immutable video export options and persists them as one comma-separated string in user
 * settings under a fixed key. ToString writes a version number followed by fps, resolution,
 * anti-aliasing, format and path. ApplyToStorage saves that string, and FromStorage reads it back
 * through the parsing constructor. Input that is missing, empty, has the wrong field count or
 * carries another version keeps the defaults: fps 1, resolution 1, anti-aliasing 0, format 0, and
 * the Desktop folder as path.
 */
using System;
using System.Globalization;
using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.Editor.Services;

namespace RENNOTIX.Editor.VideoExportServices
{
    public class VideoExportSettings
    {
        const string SETTINGS_KEY = "VideoExportView.ExportSettings";
        /// <summary>
        /// Written as the first field; a stored string that starts with any other value is ignored.
        /// </summary>
        const int VERSION = 1;
        
        public readonly int fps;
        public readonly int resolution;
        public readonly int antiAliasing;
        public readonly int format;
        public readonly string path;

        /// <summary>
        /// Chains to the default constructor so that a null or empty path keeps the Desktop
        /// default.
        /// </summary>
        public VideoExportSettings(int fps, int resolution, int antiAliasing, int format, string path) : this()
        {
            this.fps = fps;
            this.resolution = resolution;
            this.antiAliasing = antiAliasing;
            this.format = format;
            if(!string.IsNullOrEmpty(path))
            {
                this.path = path;
            }
        }
        
        public override string ToString()
        {
            // Path comes last so commas inside it survive parsing; e.g. fps 30, resolution 2,
            // antiAliasing 1, format 0, path "D:\out" gives "1,30,2,1,0,D:\out".
            return string.Format("{0},{1},{2},{3},{4},{5}", VERSION, fps, resolution, antiAliasing, format, path);
        }
        
        public void ApplyToStorage()
        {
            ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings.SetUserSetting(SETTINGS_KEY, ToString());
        }
        
        public static VideoExportSettings FromStorage()
        {
            string versionString;
            ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings.TryGetSetting(SETTINGS_KEY, out versionString);
            // The parsing constructor treats a null or empty string as a request for all defaults.
            return new VideoExportSettings(versionString);
        }
        
        private VideoExportSettings()
        {
            fps = 1;
            resolution = 1;
            antiAliasing = 0;
            format = 0;
            path = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        }
        private VideoExportSettings(string initString) : this()
        {
            if(string.IsNullOrEmpty(initString))
            {
                return;
            }
            // The limit of 6 keeps any commas in the path inside the last element:
            // "1,30,2,1,0,D:\a,b" yields split[5] = "D:\a,b".
            var split = initString.Split(new[] { ',' }, 6);
            if(split.Length != 6 || split[0] != VERSION.ToString(CultureInfo.InvariantCulture))
            {
                return;
            }
            // int.Parse throws FormatException on a non-numeric field, and that exception
            // propagates out of FromStorage.
            fps = int.Parse(split[1]);
            resolution = int.Parse(split[2]);
            antiAliasing = int.Parse(split[3]);
            format = int.Parse(split[4]);
            path = split[5];
        }
    }
}
