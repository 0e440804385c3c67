/*
 * Packs one dialog line of a conversation script into a "LINE" resource, returning false after
 * reporting through the context when any step fails. First it packs the localized text list
 * derived from the source root, waiting for it to finish. It then writes a header that references
 * that list, loads the conversation and finds the dialog item whose ID matches the source's
 * root-parameter file name. Finally it writes a hash of that item's ID in the target platform's
 * byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;
using System.Linq;

namespace SweetLinePacker
{
    class SweetLinePacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            var platformCode = options["t"];

            // The "t" option picks the target platform; a missing key makes the dictionary indexer
            // throw.
            var littleEndian = Singleton<TargetPlatformFactory>.Instance[platformCode].LittleEndian;

            // dependency
            var packHelper = new PackHelper();
            var textListId = source.Root.CreateDerivedResourceID("localized-textlist", null, platformCode);
            packHelper.Add(textListId);
            // The text list must be packed before the target is created, so a failed dependency
            // stops packing without producing a target resource.
            packHelper.WaitForCompletion();

            if (packHelper.FailedResources.Any())
            {
                foreach (var item in packHelper.FailedResources)
                {
                    context.ReportError($"Failed to load {item.Key} : {item.Value}");
                }

                return false;
            }

            using (var targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
            {
                // create header
                var header = new ResourceHeader("LINE", platformCode);
                header.AddReferencedResource(textListId, ResourceHeader.EResourceReferenceFlags.IsDynamicTextListBlock);
                // The header declares a 4-byte payload, which is the single line hash written
                // after it.
                header.DataSize = 4;
                header.WriteToStream(targetStream, littleEndian);

                using (var bw = new BinaryWriter(targetStream))
                {
                    var endianHelper = new EndianBitConverter(!littleEndian);
                    var lineIdParameter = Path.GetFileNameWithoutExtension(source.RootParameters);
                    Tuple<ConversationModel.ConversationTypeEnum, string> typeAndName;
                    try
                    {
                        // Type and name come from the innermost source's file name; the factory
                        // signals an unrecognized name with InvalidOperationException.
                        typeAndName = ConversationModelFactory.GetTypeAndNameFromFilename(Path.GetFileName(source.InnermostSourceResourceID.Root.ToString()));
                    }
                    catch (InvalidOperationException ex)
                    {
                        context.ReportError("Unable to determine conversation type from path: " + ex.Message);
                        return false;
                    }
                    var errorList = new ErrorList();

                    using (var rawSweetScriptData = Singleton<ResourceDatabase>.Instance.LoadResource(source.Root, 100))
                    {
                        var conversation = ConversationModelFactory.LoadFromStream(rawSweetScriptData, typeAndName.Item2, typeAndName.Item1, errorList);

                        // Only the dialog ID is lowercased before the comparison, and the first
                        // matching item wins.
                        var matchingLine = conversation.DialogItems.FirstOrDefault(dialogItem => dialogItem.UniqueHumanReadableId.ToLowerInvariant() == lineIdParameter);

                        if (matchingLine is null)
                        {
                            context.ReportError("Line ID '{0}' not found in {1}", lineIdParameter, source.Root);
                            return false;
                        }

                        // The hash covers the ID's ASCII bytes with its original casing, not the
                        // lowercased form used for matching.
                        var lineId = CRC32.Compute(Encoding.ASCII.GetBytes(matchingLine.UniqueHumanReadableId));
                        bw.Write(endianHelper.GetBytes(lineId));
                    }
                }
            }

            // Dependencies are registered only on success, after the target stream is closed.
            Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(packHelper.PackedResources);

            return true;
        }
    }
}
