/*
 * Packs a repository source file into a platform-specific resource. The repository is read from
 * the source's database path, and its flawed records are reported as messages without stopping the
 * pack. Only records marked as available offline are kept. Referenced derived resources are
 * retargeted to the platform from option "t", queued for loading and listed in the resource
 * header. When the target is not tagged "Online", a header is written before the serialized
 * records and rewritten afterwards with the real data size.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Repository.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RepositoryPacker
{
    internal class RepositoryPacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target,
            Dictionary<string, string> options)
        {
            var assetFocusFilePath = source.GetFilePathFromResourceDatabase();
            var readResult = Storage.ReadRepository(assetFocusFilePath);
            // A read failure is the only input fault that stops packing before anything is
            // written.
            if (readResult.HasFailed)
            {
                context.ReportError(readResult.Information.ToString());
                return false;
            }
            var repository = readResult.Payload;

            var recordsWithoutMasters = repository.RecordsWithoutMasters;
            ReportFlawedRecords(context, recordsWithoutMasters, FlawType.RECORD_WITHOUT_TEMPLATE);

            var recordsWithDuplicateID = repository.RecordsWithDuplicateId;
            ReportFlawedRecords(context, recordsWithDuplicateID, FlawType.RECORD_WITH_DUPLICATE_ID);

            var transformedRecords = FilterAndTransformRecords(repository.Records);
            if (transformedRecords.IsInvalid)
            {
                context.ReportError(transformedRecords.Information.ToString());
                return false;
            }

            var platform = options["t"];
            // Any parameter matching "Online" in any letter case makes the target online; a target
            // with no parameters counts as offline.
            var isOffline = target.Parameters.All(p => string.Compare(p, "Online", StringComparison.InvariantCultureIgnoreCase) != 0);
            var referencedResources = RequestReferencedResources(repository, platform, context);

            using (var stream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
            {
                using (var writer = new System.IO.StreamWriter(stream))
                {
                    var littleEndian = Singleton<TargetPlatformFactory>.Instance[platform].LittleEndian;
                    var resourceHeader = new ResourceHeader("REPO", platform) {DataSize = 0};
                    foreach (var resourceId in
                        referencedResources.Where<ResourceID>(resourceId => !resourceId.IsEmpty))
                        resourceHeader.AddReferencedResource(resourceId);
                    // The header is first written with DataSize 0 as a placeholder, so the record
                    // data starts right after it.
                    if (isOffline)
                        resourceHeader.WriteToStream(stream, littleEndian);
                    // Taken after the placeholder header, so the later difference counts only the
                    // record bytes.
                    var startLength = stream.Length;
                    var serializationSettings = Storage.SerializationSettings.PACKER;
                    serializationSettings.Platform = platform;
                    var writeRecordsResult = Storage.WriteRecords(writer, transformedRecords.Payload, serializationSettings);
                    // A write failure is reported, but the header is still finished and the method
                    // still returns true.
                    if (writeRecordsResult.HasFailed)
                        context.ReportError(writeRecordsResult.Information.ToString());
                    // Rewinding lets the second header write replace the placeholder in place,
                    // which relies on the header having the same length whatever DataSize holds.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Math.Max keeps the size from going negative, for example when nothing was
                    // added after the header.
                    resourceHeader.DataSize = Convert.ToInt32(Math.Max(stream.Length - startLength, 0));
                    if (isOffline)
                        resourceHeader.WriteToStream(stream, littleEndian);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the list of dependencies to record in the header and starts loading them through
        /// AsyncLoader before returning it.
        /// </summary>
        private IEnumerable<ResourceID> RequestReferencedResources(Repository repository, string platform,
            IErrorContext errorContext)
        {
            var allReferencedResources = repository.ReferencedResources.ToList();
            var first = true;
            foreach (var sourceResourceId in allReferencedResources.Where(r => !r.IsDerived))
            {
                // The general error is reported only once, before the first ignored id, and each
                // ignored id then gets its own line.
                if(first)
                {
                    errorContext.ReportError("Repository contains illegal resource references.");
                    first = false;
                }
                errorContext.ReportError("Ignoring source resource id {0}", sourceResourceId.ToString());
            }
            // Only derived resources are kept, each retargeted to the packing platform.
            var referencedResources =
                allReferencedResources.Where(r => r.IsDerived).Select(r => r.ReplacePlatform(platform))
                    .ToList();
            var asyncLoader = new AsyncLoader(errorContext);
            asyncLoader.Load(referencedResources);
            return referencedResources;
        }

        /// <summary>
        /// The filter is deferred, so it runs only when the records are enumerated while they are
        /// written.
        /// </summary>
        private static Result<IEnumerable<Record>> FilterAndTransformRecords(IEnumerable<Record> records)
        {
            var recordsToInclude =
                records
                    .Where
                    (record =>
                        record.IsAvailableOffline_ // Only query the records that are available offline. The other records will be loaded from online resources.
                    );
            return Result.Success(recordsToInclude);
        }

        /// <summary>
        /// Flaws are reported as messages rather than errors, so packing continues. The sequence is
        /// enumerated twice, once by Any and once by the loop.
        /// </summary>
        private static void ReportFlawedRecords(IResourcePackerContext context, IEnumerable<Record> flawedRecords, FlawType type)
        {
            if (!flawedRecords.Any())
                return;
            var warningMessage = new StringBuilder("The specified repository contains records");
            warningMessage.AppendLine(FLAWTYPE_STRINGS[(int) type]);
            foreach (var record in flawedRecords)
                warningMessage.AppendFormat("Record '{0}' ({1}) of Template Id '{2}'{3}",
                    record.ID_,
                    record.Hint_,
                    record.MasterRecordType,
                    Environment.NewLine);
            context.ReportMessage(warningMessage.ToString());
        }

        /// <summary>
        /// Indexed by the FlawType value, so the entries must stay in the same order as the enum
        /// members.
        /// </summary>
        private static readonly string[] FLAWTYPE_STRINGS =
        {
            "instantiated from missing templates",
            "with duplicate repository ids"
        };

        private enum FlawType
        {
            RECORD_WITHOUT_TEMPLATE,
            RECORD_WITH_DUPLICATE_ID
        }
    }
}
