/*
 * Packs a localized dialog resource by reading the project's language list from an ini file named
 * in the G2 settings, then registering one sub-resource per language under the source ID. The
 * collected set goes to the shared localized packer with the requested type and multi-language
 * flag, and its result is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Packers.Utility;

using LocalizedResourcePacker;

namespace SweetDialogPacker
{
    // Collects the per-language .sweetText resources and packs them as one
    // localized resource.
    public class SweetDialogPacker : IResourcePacker
    {
        public bool PackResource(
            IResourcePackerContext context,
            ResourceID source,
            ResourceID target,
            Dictionary<string, string> options)
        {
            // The "t" option is required; a missing key makes the dictionary indexer throw
            // KeyNotFoundException.
            string type = options["t"];
            // Only the key's presence matters; its value is ignored.
            bool bMultiLanguage = options.ContainsKey("multilanguage");

            string sLanguages_ini = Path.Combine(ProjectPath.Path,ProjectPath.GetSettingsString("G2","LanguagesIni"));
            IniFile iniLanguages;
            try
            {
                iniLanguages = new IniFile(sLanguages_ini);
            }
            catch (IniFileException ex)
            {
                // An unreadable ini is reported through the context and stops packing.
                ErrorContextUtil.ReportError(context, "ERROR reading {0}: {1}", sLanguages_ini, ex.Message);
                return false;
            }
            
            string[] asLanguages = iniLanguages.GetSplitValue("Languages", "Languages");
            
            G2Debug.Assert( asLanguages.All( l => l.Length <= 4 ) );

            LocalizedResource localizedResource = new LocalizedResource();
            foreach (string sLanguage in asLanguages)
            {
                // For language "en" this passes "en.sweetText" to the source's
                // ReplaceRootParameters.
                localizedResource.AddSubResource(sLanguage, source.ReplaceRootParameters(sLanguage + ".sweetText"));
            }
            
            // Packing success or failure becomes this method's result.
            return LocalizedResourcePacker.LocalizedResourcePacker.Pack(context,
                                                                      localizedResource,
                                                                      target,
                                                                      type,
                                                                      bMultiLanguage);
        }
    }
}
