/*
 * Packs a localized resource into a target that maps each configured language to a per-platform
 * resource. PackResource reads the platform option and multilanguage flag, loads and parses the
 * source, then calls Pack. Pack reads the language list from the project's languages ini and
 * resolves each language to its own sub-resource or the default one. It queues each distinct
 * derived ID on a PackHelper and waits for it, then records dependencies. It writes a header with
 * one reference per language, then a category byte and per-language entries, and registers
 * dependencies only after the write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.Resource;

namespace LocalizedResourcePacker
{
	public class LocalizedResourcePacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			string platformName;
			// TryGetValue leaves platformName null when "t" is absent, which the check below
			// relies on.
			options.TryGetValue("t", out platformName);
			// Only the presence of the key matters; its value is ignored.
			bool bMultiLanguage = options.ContainsKey("multilanguage");

			if (platformName == null)
			{
				context.ReportError("Platform not specified");
				return false;
			}

			LocalizedResource localizedResource;
			using (var stream = Singleton<ResourceDatabase>.Instance.LoadResource(source, 100))
			{
				if (stream == null)
				{
					ErrorContextUtil.ReportError(context, "Failed loading {0}.", source);
					return false;
				}

				localizedResource = LocalizedResource.LoadFromStream(stream, context);
				if (localizedResource == null)
				{
					return false;
				}
			}

			return Pack(context, localizedResource, target, platformName, bMultiLanguage);
		}

		public static bool Pack(IResourcePackerContext context, LocalizedResource localizedResource, ResourceID target, string platformName, bool bMultiLanguage)
		{
			// make sure that include files are up to date
			var util = new DynamicDependencyUtility();

			// check endianness
			bool littleEndian = Singleton<TargetPlatformFactory>.Instance[platformName].LittleEndian;

			// read language list
			string languageList = Path.Combine(ProjectPath.Path, ProjectPath.GetSettingsString("G2", "LanguagesIni"));
			IniFile ini;
			try
			{
				ini = new IniFile(languageList);
			}
			catch (IniFileException e)
			{
				ErrorContextUtil.ReportError(context, "ERROR reading {0}: {1}", languageList, e.Message);
				return false;
			}

			string[] languages = ini.GetSplitValue("Languages", "Languages");
			string defaultLanguage = ini.GetValue("Languages", "DefaultLanguage");

			// check language LCID
			G2Debug.Assert(languages.All(l => l.Length <= 4));

			// create resource header
			string resourceID = bMultiLanguage ? "LOCM" : "LOCR";
			var header = new ResourceHeader(resourceID, platformName);

			ResourceID defaultLanguageResource = localizedResource.GetSubResource(defaultLanguage);
			if (defaultLanguageResource == null)
			{
				ErrorContextUtil.ReportError(context, "Resource for the default language ({0}) is missing.", defaultLanguage);
				return false;
			}

			// add language references. Returned indices are saved for later use

			var referenceIndices = new List<int>();

			// async load resource references
			var resourceReferences = new PackHelper();

			var languageToResourceMap = new List<KeyValuePair<string, ResourceID>>();

			foreach (string language in languages)
			{
				// Languages without their own sub-resource fall back to the default language's
				// resource, so several languages can share one ID.
				ResourceID resID = localizedResource.GetSubResource(language) ?? defaultLanguageResource;

				// The check runs on the ID before it is derived below, so the localized resource
				// must name non-derived IDs.
				if (resID.IsDerived)
				{
					context.ReportError("Localized resource references derived resourceID " + resID);
					return false;
				}

				// Get derived resource
				resID = resID.CreateDerivedResourceID(resID.Extension, bMultiLanguage ? "multilanguage" : "", platformName);

				// prevent self referencing
				if (resID.Equals(target))
				{
					context.ReportError(string.Format("Localized resource references itself in language '{0}'. This is not allowed!", language));
					return false;
				}

				// A shared fallback ID is queued only once, but every language still gets its own
				// map entry.
				if (!languageToResourceMap.Any(x => x.Value == resID))
				{
					resourceReferences.Add(resID);
				}

				languageToResourceMap.Add(new KeyValuePair<string, ResourceID>(language, resID));
			}

			// FailedResources and PackedResources are read only after this wait.
			resourceReferences.WaitForCompletion();
			if (!resourceReferences.FailedResources.IsEmpty())
			{
				foreach (var kvp in resourceReferences.FailedResources)
				{
					context.ReportError("Failed to load " + kvp.Key + " : " + kvp.Value);
				}
				return false;
			}

			EnumerableUtil.Run(ini.LoadedIniFiles, dependencyPresent => util.AddDynamicDependency(dependencyPresent, true));
			// Ini files that were referenced but not loaded are recorded with a false flag.
			EnumerableUtil.Run(ini.ReferencedIniFiles.Except(ini.LoadedIniFiles), dependencyMissing => util.AddDynamicDependency(dependencyMissing, false));
			EnumerableUtil.Run(resourceReferences.PackedResources, dependencyPresent => util.AddDynamicDependency(dependencyPresent, true));

			foreach (var kvp in languageToResourceMap)
			{
				ResourceHeader.EResourceReferenceFlags language = bMultiLanguage ? ResourceHeader.EResourceReferenceFlags.Language : ResourceHeader.EResourceReferenceFlags.Languages;
				// referenceIndices follows the map's order, which the write loop relies on when it
				// indexes it with refIndex.
				referenceIndices.Add(header.AddReferencedResource(kvp.Value, language));
			}

			// One category byte plus 8 bytes per language (4-byte code, 4-byte reference index);
			// for example, 3 languages give 1 + 3 * 8 = 25.
			header.DataSize = 1 + languageToResourceMap.Count() * (4 + 4);

			// write the file
			using (Stream resource = Singleton<ResourceDatabase>.Instance.CreateResource(target))
			{
				header.WriteToStream(resource, littleEndian);
				var writer = new BinaryWriter(resource);

				// write custom resource data
				writer.Write((byte)localizedResource.LocalizationCategory);

				// The reference indices are converted with this, so their byte order follows the
				// target platform's endianness.
				var endian = new EndianBitConverter(!littleEndian);

				int refIndex = 0;
				foreach (KeyValuePair<string, ResourceID> kvp in languageToResourceMap)
				{
					var bytes = new byte[4];
					// The code is copied into a zeroed 4-byte buffer, so shorter codes are padded
					// with zero bytes; for example, "en" becomes 'e', 'n', 0, 0.
					System.Text.Encoding.ASCII.GetBytes(kvp.Key, 0, kvp.Key.Length, bytes, 0);
					writer.Write(bytes);
					writer.Write(endian.GetBytes(referenceIndices[refIndex++]));
				}
			}

			// Dependencies are registered only after the target was written; every earlier failure
			// returns without registering them.
			Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(util.GetDynamicDependencies());
			return true;
		}
	}
}
