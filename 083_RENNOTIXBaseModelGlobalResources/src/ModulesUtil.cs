/*
 * Enumerates the game's modules as root dependency-graph nodes, one for each entry in the
 * comma-separated modules value of the game section of moduleinfolist.ini. Because it is an
 * iterator, it does no work until enumerated, and each module's file is loaded and parsed only
 * when its node is requested. For every module, the ResourceDatabase singleton supplies a file
 * path, which is deserialized as ModuleInfo. Its runtime resource declarations for the requested
 * platform become install-time, non-streamable references. Per-module failures are reported on the
 * yielded node rather than thrown, while failure to load the list itself ends the sequence empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using ResourceReference = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Base.Model.EngineResourceGraph;

namespace RENNOTIX.Base.Model.GlobalResources
{
    public static class ModulesUtil
    {
        public static IEnumerable<ResourceNode> GetGameModules(string platform)
        {
            // Load modules listed in the moduleinfolist.ini.

            var moduleinfolistID = "modules:/moduleinfolist.ini".AsResourceID();
            using (var moduleinfolist = Singleton<ResourceDatabase>.Instance.LoadResource(moduleinfolistID, 100))
            {
                // If the list cannot be loaded, the debug failure is raised and no module nodes
                // are produced at all.
                if (moduleinfolist == null)
                {
                    G2Debug.Fail(String.Format("Unable to load {0}.", moduleinfolistID));
                    yield break;
                }

                var moduleinfolistIni = new IniFile(moduleinfolist);
                // The stream is closed as soon as IniFile has been built from it, before any
                // module is yielded.
                moduleinfolist.Close();

                var modulesList = moduleinfolistIni.GetValue("game", "modules") ?? "";
                var moduleids = modulesList.Split(',');

                foreach (var moduleid in moduleids)
                {
                    // Create an ResourceNode for each module.

                    var module = new ResourceID("modules:/" + moduleid.Trim());
                    ResourceNode moduleNode = new ResourceNode()
                    {
                        ID = module,
                        IsRoot = true,
                        IsModule = true,
                        Success = true
                    };

                    LoadResourceResult result;
                    Singleton<ResourceDatabase>.Instance.LoadResource(module, out result);                    
                    // A module whose file cannot be resolved is still yielded, flagged as failed
                    // with no references, and the loop moves on to the next one.
                    if (!result.Succeded)
                    {
                        moduleNode.Success = false;
                        moduleNode.ErrorMessage = result.errorMessage;
                        yield return moduleNode;
                        continue;
                    }

                    try
                    {
                        // Add references from moduleinfo.xml.

                        using (var infofile = new FileStream(result.filePath, FileMode.Open, FileAccess.Read))
                        {
                            var serializer = new XmlSerializer(typeof(ModuleInfo));
                            // DTDs are rejected and no resolver is set, so the document cannot
                            // pull in external entities; a file containing a DTD raises an
                            // XmlException.
                            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                            ModuleInfo info;
                            using (var reader = XmlReader.Create(infofile, readerSettings))
                            {
                                info = (ModuleInfo)serializer.Deserialize(reader);
                            }

                            foreach (var runtimeresourcedeclaration in info.runtimeresourcedeclarations)
                            {
                                var id = new ResourceID(runtimeresourcedeclaration.id);
                                // A declaration with no platform takes the caller's, and one
                                // naming a different platform is then dropped. For platform p, an
                                // undecorated ID becomes a p ID and is kept, while an ID already
                                // carrying another platform fails the check below.
                                if (id.PlatformFromExtension == "")
                                    id = id.ReplacePlatform(platform);

                                if (id.PlatformFromExtension != platform)
                                    continue;

                                var reference = new ResourceReference()
                                {
                                    ID = id,
                                    IsInstallTime = true,
                                    StreamingPolicy = StreamingPolicy.NonStreamable
                                };

                                moduleNode.References.Add(reference);
                            }

                            infofile.Close();
                        }
                    }
                    catch (IOException e)
                    {
                        moduleNode.Success = false;
                        moduleNode.ErrorMessage = String.Format("Unable to read {0}:\n{1}", result.filePath, e);
                    }
                    catch (XmlException e)
                    {
                        moduleNode.Success = false;
                        moduleNode.ErrorMessage = String.Format("Unable to read {0}:\n{1}", result.filePath, e);
                    }
                    catch (InvalidOperationException e)
                    {
                        // XmlSerializer reports content it cannot deserialize as ModuleInfo as
                        // InvalidOperationException. All three failures produce the same message,
                        // and any references added before the error remain on the node.
                        moduleNode.Success = false;
                        moduleNode.ErrorMessage = String.Format("Unable to read {0}:\n{1}", result.filePath, e);
                    }

                    yield return moduleNode;
                }
            }
            
        }
	}
}
