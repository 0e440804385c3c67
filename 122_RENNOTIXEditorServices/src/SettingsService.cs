/*
 * Declares the settings store and the interface for objects that load and save their own settings
 * under a prefix. Values are kept in user, project and scene scopes, each with its own getter and
 * setter, next to a general GetSetting and three TryGetSetting forms.
 */
using System;
using System.ComponentModel;

namespace RENNOTIX.Editor.Services
{
    public delegate void SetValueCallback<T>(T value);

    public interface IUserCustomizable
    {
        void LoadSettings(string prefix, IUserSettings settings);
        void SaveSettings(string prefix, IUserSettings settings);
    }

    public interface IUserSettings
    {
        T GetSetting<T>(string name);
        T GetUserSetting<T>(string name);
        T GetProjectSetting<T>(string name);
        T GetSceneSetting<T>(string name);

        bool TryGetSetting<T>(string name, out T value);
        /// <summary>
        /// Passes the value to a callback instead of an out parameter, so callers can assign it
        /// straight into a property.
        /// </summary>
        bool TryGetSetting<T>(string name, SetValueCallback<T> setValue);
        bool TryGetSetting<T>(string name, out T value, Type type);

        void SetUserSetting(string name, object serializable);
        void SetProjectSetting(string name, object serializable);
        void SetSceneSetting(string name, object serializable);
    }
}
