/*
 * Extension helpers that store values in user and scene settings. Nullable structs are written
 * only when they have a value and are read back as null when absent. Other objects are stored as
 * compact JSON text and are read back through a callback that runs only when parsing succeeds and
 * yields a T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Tools.Misc {
    public static class UserSettingsUtil {

        /// <summary>
        /// MaxDepth applies when reading, so stored JSON nested deeper than one level throws a
        /// reader exception, which CallbackSetFromJsonString turns into false.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings {
            Formatting = Formatting.None,
            MaxDepth = 1,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static void SetUserSettingNullable<T>(this IUserSettings settings, string prefix, T? o) where T : struct {
            // A null value writes nothing, so any earlier stored value stays.
            if (o.HasValue) {
                settings.SetUserSetting(prefix, o.Value);
            }
        }

        public static T? TryGetNullableSetting<T>(this IUserSettings settings, string prefix) where T : struct {
            T val;
            // Yields null when the key is missing instead of a default T.
            return settings.TryGetSetting(prefix, out val) ? val : (T?)null;
        }

        public static void SetUserSettingJson<T>(this IUserSettings settings, string prefix, T o) {
            string jsonString = ConvertToJson(o);
            if (jsonString != null) {
                settings.SetUserSetting(prefix, jsonString);
            }
        }

        public static void SetSceneSettingJson<T>(this IUserSettings settings, string prefix, T o) {
            string jsonString = ConvertToJson(o);
            if (jsonString != null) {
                settings.SetSceneSetting(prefix, jsonString);
            }
        }

        public static string ConvertToJson<T>(T o) {
            return JsonConvert.SerializeObject(o, typeof(T), jsonSerializerSettings);
        }

        public static object ConvertFromJson<T>(string jsonString) {
            // Returns object so that the caller can type-check the result; JSON "null" comes back
            // as null.
            return JsonConvert.DeserializeObject(jsonString, typeof(T), jsonSerializerSettings);
        }


        
        public static bool TryGetSettingJson<T>(this IUserSettings settings, string prefix, SetValueCallback<T> callback) {
            string jsonSting;
            // Short-circuits, so the callback is never run when the key is missing.
            return settings.TryGetSetting(prefix, out jsonSting) && CallbackSetFromJsonString(jsonSting, callback);            
        }

        public static bool TryGetSceneSettingJson<T>(this IUserSettings settings, string prefix, SetValueCallback<T> callback) {            
            string jsonSting = settings.GetSceneSetting<string>(prefix);
            // A null scene value counts as absent.
            return jsonSting != null && CallbackSetFromJsonString(jsonSting, callback);
        }


        private static bool CallbackSetFromJsonString<T>(string jsonString, SetValueCallback<T> callback) {
            object obj;
            try {
                obj = ConvertFromJson<T>(jsonString);
            } catch (JsonException) {
                return false;
            }
            // Rejects null and values of the wrong type, so the callback sees only a real T.
            if (!(obj is T)) return false;

            callback((T)obj);
            return true;
        }

    }
}
