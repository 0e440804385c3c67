/*
 * Scans a conversation script and writes a scan-data resource listing one sub-resource per dialog
 * item, named "<source>?/<lineId>.sweetLine" with the source as parent. Load problems are reported
 * but do not stop the scan. If loading yields no conversation, an empty list is still written and
 * true is returned. Items whose generated IDs repeat are reported and left out, so the first
 * occurrence keeps the name. Exceptions are reported and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.Resource;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace SweetLinePacker
{
    public class SweetLineScanPacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            try
            {
                var typeAndName = ConversationModelFactory.GetTypeAndNameFromFilename(Path.GetFileName(source.InnermostSourceResourceID.Root.ToString()));

                var scanData = new ResourceScanData();

                var errorList = new ErrorList();

                using (System.IO.Stream rawSweetScriptData = Singleton<ResourceDatabase>.Instance.LoadResource(source.Root, 100))
                {
                    var conversation = ConversationModelFactory.LoadFromStream(rawSweetScriptData, typeAndName.Item2, typeAndName.Item1, errorList);
                    // A null conversation is reported, but control still reaches the write below,
                    // so the target holds an empty list.
                    if (conversation is null)
                    {
                        context.ReportError("Unable to load conversation from {0}: {1}", source.InnermostSourceResourceID, errorList.AllIssues());
                    }
                    else
                    {
                        if (errorList.Any())
                        {
                            context.ReportError("Issues reported while loading conversation from {0}: {1}. Scanning will continue but output might be empty or broken.", source.InnermostSourceResourceID, errorList.AllIssues());
                        }

                        // Maps each generated sub-resource ID to the 1-based number of the item
                        // that first produced it, so a duplicate's error can name the original.
                        Dictionary<ResourceID, int> duplicateCheck = new Dictionary<ResourceID, int>();

                        int dialogItemNo = 0;
                        foreach (var dialogItem in conversation.DialogItems)
                        {
                            // The counter advances before the duplicate check, so skipped items
                            // still count: if item 3 repeats item 1's ID, the error reads "3/N ...
                            // duplicate of item 1".
                            dialogItemNo++;
                            var lineId = dialogItem.UniqueHumanReadableId;

                            var subResourceName = new ResourceID($"{source}?/{lineId}.sweetLine");

                            if (duplicateCheck.TryGetValue(subResourceName, out var duplicateOf))
                            {
                                context.ReportError("Duplicate lineID on dialog item {0}/{1}: '{2}' (duplicate of item {3}). Check casing, resource ids are case insensitive!", dialogItemNo, conversation.DialogItemCount, lineId, duplicateOf);
                                continue;
                            }

                            duplicateCheck.Add(subResourceName, dialogItemNo);

                            var subscanData = new SubResourceScanData
                            {
                                id = subResourceName,
                                parent = source
                            };

                            scanData.subResources.Add(subscanData);
                        }
                    }
                }


                // The target is created even when no sub-resources were found.
                using (var output = Singleton<ResourceDatabase>.Instance.CreateResource(target))
                {
                    ResourceScanData.Serialize(output, scanData);
                }

                return true;
            }
            catch (InvalidOperationException ex)
            {
                context.ReportError("Unable to determine conversation type from path: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                context.ReportError($"An unhandled exception occurred while loading conversation:\n{ex}");
                return false;
            }
        }
    }
}
