/*
 * Declares typed settings on the .NET settings framework: user-scoped values for the main window's
 * placement and for recent folders and a script file, which can be changed and saved per user, and
 * application-scoped tooltip texts, which are read-only. Every property reads or writes the base
 * indexer under a key equal to its own name, and the attribute default supplies the value until
 * one is saved.
 */
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Properties
{
    /// <summary>
    /// The editor's settings: the main window's last placement, the last folders and script
    /// file (per user), and the action tooltips.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls on it from different threads are
        /// serialized; Default hands out this single shared wrapper.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default text is converted by the settings provider into the property type, so
        /// "Normal" becomes FormWindowState.Normal; a value set here stays in memory until Save is
        /// called on the instance.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public FormWindowState LastWindowState
        {
            get { return (FormWindowState)this["LastWindowState"]; }
            set { this["LastWindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LastWindowStateSet
        {
            get { return (bool)this["LastWindowStateSet"]; }
            set { this["LastWindowStateSet"] = value; }
        }

        /// <summary>
        /// "1024, 768" is read as Size(1024, 768) and "0, 0" below as Point(0, 0); the cast from
        /// the indexer fails if the stored value is not of this type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1024, 768")]
        public Size LastWindowSize
        {
            get { return (Size)this["LastWindowSize"]; }
            set { this["LastWindowSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point LastWindowPosition
        {
            get { return (Point)this["LastWindowPosition"]; }
            set { this["LastWindowPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InitialSceneDirectory
        {
            get { return (string)this["InitialSceneDirectory"]; }
            set { this["InitialSceneDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InitialTemplateDirectory
        {
            get { return (string)this["InitialTemplateDirectory"]; }
            set { this["InitialTemplateDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastRunScriptFile
        {
            get { return (string)this["LastRunScriptFile"]; }
            set { this["LastRunScriptFile"] = value; }
        }

        /// <summary>
        /// Application-scoped settings have no setter because the framework does not write them
        /// back at runtime; changing a tooltip means changing the default text or the application's
        /// config file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Copy the selected entities")]
        public string ToolTip_Copy { get { return (string)this["ToolTip_Copy"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cut the selected entities")]
        public string ToolTip_Cut { get { return (string)this["ToolTip_Cut"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Paste entities from the clipboard")]
        public string ToolTip_Paste { get { return (string)this["ToolTip_Paste"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Delete the selected entities")]
        public string ToolTip_Delete { get { return (string)this["ToolTip_Delete"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Set the selected entity as the context entity")]
        public string ToolTip_SetAsContextEntity { get { return (string)this["ToolTip_SetAsContextEntity"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Move the selected entities into a new include file")]
        public string ToolTip_CreateIncludeFile { get { return (string)this["ToolTip_CreateIncludeFile"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Merge the selected include file into its parent file")]
        public string ToolTip_DisposeIncludeFile { get { return (string)this["ToolTip_DisposeIncludeFile"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Check out the file from source control")]
        public string ToolTip_CheckOut { get { return (string)this["ToolTip_CheckOut"]; } }
    }
}
