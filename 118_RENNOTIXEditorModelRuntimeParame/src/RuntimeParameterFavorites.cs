using System.Collections.Generic;
using System.Text;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Model.RuntimeParameters
{
    /// <summary>
    /// Favourites are stored as one user setting of names joined by semicolons, so a name
    /// containing ';' would be split on load.
    /// </summary>
    public class RuntimeParameterFavorites
    {
        private const string FAVORITE_RUNTIME_PARAMETERS_SETTING = "FavoriteRuntimeParameters";

        /// <summary>
        /// Get the list of favorite parameter names
        /// </summary>
        public List<string> ParameterNames
        {
            get
            {
                return favoriteParameterNames;
            }
        }

        readonly List<string> favoriteParameterNames = new List<string>();

        /// <summary>
        /// Load in the list of favorite parameters from the user settings.
        /// </summary>
        public void Load()
        {
            var userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            var strParameters = userSettingsService.UserSettings.GetUserSetting<string>(FAVORITE_RUNTIME_PARAMETERS_SETTING);

            // Cleared even when no setting exists, so a fresh Load never keeps names from a
            // previous call.
            favoriteParameterNames.Clear();
            if (strParameters != null)
            {
                // RemoveEmptyEntries drops the empty piece after the trailing ';' that Save always
                // appends, e.g. "A;B;" loads as A and B.
                var names = strParameters.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var name in names)
                    favoriteParameterNames.Add(name);
            }
        }

        /// <summary>
        /// Save the list of favorite parameters 
        /// </summary>
        public void Save()
        {
            var strBuilder = new StringBuilder();
            foreach (var name in favoriteParameterNames)
            {
                strBuilder.Append(name);
                strBuilder.Append(";");
            }

            var userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            userSettingsService.UserSettings.SetUserSetting(FAVORITE_RUNTIME_PARAMETERS_SETTING, strBuilder.ToString());
        }

        /// <summary>
        /// Remove runtime parameters that we don't recognize on the connected engine
        /// </summary>
        public void PruneInvalidParameters()
        {
            // Iterates over a copy because removing from the list while enumerating it would
            // throw.
            var tempNames = new List<string>(favoriteParameterNames);

            // Prune out invalid runtime parameters
            foreach (var name in tempNames)
            {
                // Relies on the manager's current list, so calling this before parameters are read
                // from an engine removes every favourite.
                if (Singleton<RuntimeParameterManager>.Instance.FindParameter(name) == null)
                    favoriteParameterNames.Remove(name);
            }
        }
    }
}
