/*
 * Builds the dependency-graph entry for the global resources ini: GetGlobalResources wraps the
 * single node that GetGlobalResourcesIniNode produces. That method asks the ResourceDatabase
 * singleton for the ini's file path and parses the file. Each comma-separated bundle in the
 * contents section becomes a mandatory, non-streamable reference retargeted to the requested
 * platform. Failures do not throw; they are recorded on the node through Success and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using ResourceReference = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference;

namespace RENNOTIX.Base.Model.GlobalResources
{
    public static class GlobalResourcesUtil
    {
        public static IEnumerable<ResourceNode> GetGlobalResources(string platform)
        {
            ResourceNode node = GetGlobalResourcesIniNode(platform);

            // The result is always a one-element sequence, even when the node failed to load, so
            // callers must check Success on it.
            return new ResourceNode[] { node };
        }
        
        static ResourceNode GetGlobalResourcesIniNode(string platform)
        {
            ResourceNode gedithResourcesIniNode = new ResourceNode()
            {
                ID = "assembly:/Common/globalresources.ini".AsResourceID(),
                IsRoot = true,
                IsModule = true,
                Success = true
            };

            LoadResourceResult iniResult;
            Singleton<ResourceDatabase>.Instance.LoadResource(gedithResourcesIniNode.ID, out iniResult);
            // Without a file path there is nothing to parse, so the node is returned marked failed
            // and with no references.
            if (!iniResult.Succeded)
            {
                gedithResourcesIniNode.Success = false;
                gedithResourcesIniNode.ErrorMessage = iniResult.errorMessage;
                return gedithResourcesIniNode;
            }

            try
            {
                using (var iniFile = new FileStream(iniResult.filePath, FileMode.Open, FileAccess.Read))
                {
                    var texturesIni = new IniFile(iniFile);
                    var resourcesValue = texturesIni.GetValue("contents", "Resources");
                    // A missing Resources key yields no references. A value of "x, y" gives two
                    // entries, each trimmed before it is converted to a resource ID.
                    var textureBundles = resourcesValue != null ? resourcesValue.Split(',') : new string[0];

                    foreach (var texturesBundle in textureBundles)
                    {
                        var texturesBundleID = texturesBundle.Trim().AsResourceID().ReplacePlatform(platform);

                        gedithResourcesIniNode.References.Add(new ResourceReference(texturesBundleID, isMandatory: true, streamingPolicy: StreamingPolicy.NonStreamable));
                    }

                    iniFile.Close();
                }
            }
            catch (IOException e)
            {
                // References added before the read failed stay on the node alongside the error.
                gedithResourcesIniNode.Success = false;
                gedithResourcesIniNode.ErrorMessage = String.Format("Unable to read {0}:\n{1}", iniResult.filePath, e);
            }

            return gedithResourcesIniNode;
        }
	}
}
