/*
 * Converts a Sweet conversation resource into a packed text list for one locale and target
 * platform. The conversation type and name come from the innermost source file name, the locale
 * from the file name of the source's root parameters, and the platform from option "t". Every
 * translated dialog item is keyed by the CRC32 of its ASCII unique readable id and passed to
 * TextListPacker for writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using TextListPacker;

namespace SweetTextPacker
{
    class SweetTextPacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            var conversationType = default(Tuple<ConversationModel.ConversationTypeEnum, string>);

            try
            {
                // Only InvalidOperationException from parsing the file name is caught; it is
                // reported and the pack fails.
                conversationType = ConversationModelFactory.GetTypeAndNameFromFilename(Path.GetFileName(source.InnermostSourceResourceID.Root.ToString()));
            }
            catch (InvalidOperationException e)
            {
                context.ReportError("Unable to determine conversation type from path: " + e.Message);
                return false;
            }

            var el = new ErrorList();
            using (var input = Singleton<ResourceDatabase>.Instance.LoadResource(source.Root, 100))
            {
                ConversationModel conversation;

                conversation = ConversationModelFactory.LoadFromStream(input, conversationType.Item2, conversationType.Item1, el, null, true);

                // Any load issue aborts the pack, even when a model was returned.
                if (el.Any())
                {
                    context.ReportError("Unable to load Sweet conversation from {0}: {1}", source.InnermostSourceResourceID, el.AllIssues());
                    return false;
                }

                // The options must contain "t"; a missing key makes the indexer throw.
                var platform = options["t"];
                var littleEndian = Singleton<TargetPlatformFactory>.Instance[platform].LittleEndian;
                var localeCode = Path.GetFileNameWithoutExtension(source.RootParameters);
                var dialogsProcessed = 0;
                var foundErrors = false;

                var textList = new List<KeyValuePair<uint, string>>();

                foreach (var dialogItem in conversation.DialogItems)
                {
                    var text = dialogItem.ObtainTranslation(localeCode);

                    if (text == null)
                    {
                        // dialogsProcessed counts only translated items, so the number shown is
                        // not always the item's position: if items 1 and 2 both lack text, both
                        // are reported as item 1.
                        context.ReportError("No dialog found for dialog item {0} language code '{1}'", dialogsProcessed + 1, localeCode);
                        foundErrors = true;
                    }
                    else
                    {
                        var hash = dialogItem.UniqueHumanReadableId;
                        // Trimming runs before the replacement, so a trailing "&nbsp;" becomes a
                        // trailing space that is kept.
                        textList.Add(new KeyValuePair<UInt32, string>(CRC32.Compute(Encoding.ASCII.GetBytes(hash)), text.Trim().Replace("&nbsp;", " ")));
                        dialogsProcessed++;
                    }
                }

                // Every missing translation is reported first, and nothing is written if any was
                // missing.
                if (foundErrors)
                {
                    return false;
                }

                TextListPacker.TextListPacker.WriteTextList(target, textList, platform, littleEndian);
                return true;
            }
        }
    }
}
