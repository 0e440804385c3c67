/*
 * Builds a fresh option registry on each request by raising ReadyForUserOptions so subscribers
 * register their objects, then snapshotting their values. LoadSettings applies stored values to
 * the objects at once, while the view from GetOptionsAsProperties changes them only on Commit.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.Model.UserOptions {
    public delegate void ReadyForUserOptionsHandler(IUserOptionsRegistry registry);
    public sealed class UserOptionsManager : DisposableSingleton<UserOptionsManager>, IUserCustomizable {
        public event ReadyForUserOptionsHandler ReadyForUserOptions;

        public IPropertyValueCache GetOptionsAsProperties() {
            return GetSettings();
        }

        public void LoadSettings(string prefix, IUserSettings settings) {
            ExposedUserOptions exposedOptions = GetSettings();
            exposedOptions.LoadSettings(prefix, settings);
            // Settings not found are re-applied with the values just gathered.
            exposedOptions.Apply();
        }

        public void SaveSettings(string prefix, IUserSettings settings) {
            ExposedUserOptions exposedOptions = GetSettings();
            exposedOptions.SaveSettings(prefix, settings);
        }

        private ExposedUserOptions GetSettings() {
            var options = new ExposedUserOptions();
            RaiseReadyForUserOptions(options);
            // Gather must follow the event, since only properties registered by handlers exist to
            // be read.
            options.Gather();
            return options;
        }

        private void RaiseReadyForUserOptions(IUserOptionsRegistry registry) {
            var handler = ReadyForUserOptions;
            if(handler != null) {
                handler(registry);
            }
        }
    }
}
