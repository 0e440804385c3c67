/*
 * Gives access to the IUserSettings store and raises events around saving user settings and saving
 * or loading scene settings.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services
{
    public interface IUserSettingsService : IPlugin
    {
        IUserSettings UserSettings { get; }
        event Action SceneSettingsSaving;
        event Action SceneSettingsLoaded;

        event Action UserSettingsSaving;
    }
}
