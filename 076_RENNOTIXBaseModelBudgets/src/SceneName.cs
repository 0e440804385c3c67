/*
 * Converts between scene names and resource IDs of the form
 * "assembly:/Scenes/<name>/<name>_Main.entity"; "Town" maps to
 * "assembly:/Scenes/Town/Town_Main.entity". The reverse direction returns null for IDs that do not
 * fit this pattern.
 */
using System.Text.RegularExpressions;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
	public static class SceneName
	{
		/// <summary>
		/// Derives the "entityTemplate" resource from the scene file and sets the name of the given
		/// platform on it.
		/// </summary>
		public static ResourceID GetResourceIDFromSceneName(string sceneName, TargetPlatformID platformID)
		{
			return GetResourceIDFromSceneName(sceneName).CreateDerivedResourceID("entityTemplate").ReplacePlatform(Singleton<TargetPlatformFactory>.Instance[platformID].Name);
		}

		public static ResourceID GetResourceIDFromSceneName(string sceneName)
		{
			return new ResourceID(string.Format("assembly:/Scenes/{0}/{0}_Main.entity", sceneName));
		}

		public static string GetSceneNameFromResourceID(ResourceID resourceID)
		{
			// Only one level of derivation is removed, so an ID derived twice is matched against
			// its intermediate source.
			if(resourceID.IsDerived)
			{
				resourceID = resourceID.SourceResourceID;
			}

			var resourceIDString = resourceID.ToString();
			var match = sceneFilePattern.Match(resourceIDString);

			return match.Success ? match.Groups["name"].Value : null;
		}

		/// <summary>
		/// The backreference requires the folder and the file stem to be the same name, ignoring
		/// case; "Scenes/Town/City_Main.entity" does not match.
		/// </summary>
		private static readonly Regex sceneFilePattern = new Regex(@"^assembly\:/Scenes/(?<name>.+?)/(\k<name>)_Main\.entity$", RegexOptions.IgnoreCase);
	}
}
