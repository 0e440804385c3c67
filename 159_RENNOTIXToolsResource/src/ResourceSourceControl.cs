/*
 * Extension methods that let callers drive ISourceControl with ResourceIDs instead of file paths.
 * Outgoing IDs are converted to paths through the ResourceDatabase singleton by AsFilePath and
 * AsFilePaths, and paths coming back are converted to ResourceIDs through the same singleton.
 * Overloads taking one ID wrap it in an array, and overloads without an error context pass null,
 * so each family funnels into one overload that does the conversion. Query methods report success
 * through their bool result and set their out parameters to null or false when the path-based call
 * fails.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.Resource
{
    public static class ResourceSourceControl
    {
        /// <summary>
        /// Returns the statuses of the files reported as checked out, keyed by ResourceID and
        /// limited to files whose extension is in extensionFilter.
        /// </summary>
        public static bool GetStatusOfCheckedOutResources(
            this ISourceControl sourceControl,
            out Dictionary<ResourceID, ResourceSourceControlStatus> resourceStatuses,
            HashSet<string> extensionFilter,
            IErrorContext errorContext = null)
        {
            List<ResourceSourceControlStatus> fileStatuses;
            if(!sourceControl.GetStatusOfCheckedOutFiles(out fileStatuses, errorContext))
            {
                // An out parameter must be assigned on every path; null here means no statuses
                // were obtained, so callers check the bool before using the map.
                resourceStatuses = null;
                return false;
            }

            // filter resource extensions
            fileStatuses.RemoveAll(fileStatus => !extensionFilter.Contains(PathUtil.GetExtensionWithoutDot(fileStatus.clientFile)));

            resourceStatuses = GetResourceStatuses(fileStatuses);
            return true;
        }

        public static ResourceSourceControlStatus GetStatus(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            return GetStatus(sourceControl, resourceID, null);
        }

        public static ResourceSourceControlStatus GetStatus(
            this ISourceControl sourceControl,
            ResourceID resourceID,
            IErrorContext errorContext)
        {
            return sourceControl.GetStatus(resourceID.AsFilePath(), errorContext);
        }

        public static bool GetStatus(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            out Dictionary<ResourceID, ResourceSourceControlStatus> resourceStatuses)
        {
            return GetStatus(sourceControl, resourceIDs, out resourceStatuses, null);
        }

        /// <summary>
        /// The Select is lazy, so each ID is converted to a path only when the path-based GetStatus
        /// enumerates the sequence; the path-keyed results are then regrouped by ResourceID.
        /// </summary>
        public static bool GetStatus(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            out Dictionary<ResourceID, ResourceSourceControlStatus> resourceStatuses,
            IErrorContext errorContext)
        {
            List<ResourceSourceControlStatus> fileStatuses;
            if(!sourceControl.GetStatus(resourceIDs.Select(resourceID => resourceID.AsFilePath()), out fileStatuses, errorContext))
            {
                resourceStatuses = null;
                return false;
            }

            resourceStatuses = GetResourceStatuses(fileStatuses);
            return true;
        }

        public static bool AddToSourceControl(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            // Wrapping the ID in an array routes it through the IEnumerable overload below, which
            // adds the null error context.
            return sourceControl.AddToSourceControl(new ResourceID[] { resourceID});
        }

        public static bool AddToSourceControl(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return sourceControl.AddToSourceControl(resourceIDs, null);
        }

        public static bool AddToSourceControl(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.AddToSourceControl(resourceIDs.AsFilePaths(), errorContext);
        }

        public static bool CheckOut(
            this ISourceControl sourceControl,
            ResourceID resourceID,
            GetLatestAction getLatestAction)
        {
            return sourceControl.CheckOut(new ResourceID[] { resourceID }, getLatestAction);
        }

        public static bool CheckOut(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            GetLatestAction getLatestAction)
        {
            return sourceControl.CheckOut(resourceIDs.AsFilePaths(), getLatestAction, null);
        }

        public static bool CheckOut(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            GetLatestAction getLatestAction,
            IErrorContext errorContext)
        {
            return sourceControl.CheckOut(resourceIDs.AsFilePaths(), getLatestAction, errorContext);
        }

        /// <summary>
        /// Checks out one resource interactively: every failure shows exactly one error dialog and
        /// returns false, and true comes back only when the checkout succeeds and the file then
        /// exists on disk and is not read-only.
        /// </summary>
        public static bool CheckOutWithUserErrors(
            this ISourceControl sourceControl,
            ResourceID resID)
        {
            // Status is read before any checkout is attempted, so refusals can name a specific
            // reason.
            var status = sourceControl.GetStatus(resID);
            // Only a lock held by someone else blocks here; a lock we hold ourselves falls through
            // to the revision check.
            if (status.locked && !status.ourLock)
            {
                var error = string.Format("Can't check out the file. It's locked by '{0}'", status.otherOpenUser);
                Dialog.ShowError(error);
            }
            else if (status.haveRevision < status.headRevision)
            {
                // Reached when the local copy is behind head, e.g. haveRevision 3 and headRevision
                // 5, and no checkout is attempted.
                Dialog.ShowError("Can not checkout resource because you don't have the latest version of it.");
            }
            else
            {
                if (SourceControl.Instance.CheckOut(resID, GetLatestAction.AllowNotLatest))
                {
                    // A successful checkout is followed by a disk check: the resolved file must
                    // exist and be writable, otherwise the user is told and false is returned.
                    var filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resID);

                    if (System.IO.File.Exists(filePath))
                    {
                        var fileInfo = new System.IO.FileInfo(filePath);
                        if (fileInfo.IsReadOnly)
                        {
                            Dialog.ShowError("After CheckOut the file is still readonly!");
                            return false;
                        }
                    }
                    else
                    {
                        Dialog.ShowError("After CheckOut the file does not exist!");
                        return false;
                    }
                    return true;
                }
                else
                {
                    Dialog.ShowError("Resource " + resID + " could not be checked out");
                }
            }
            return false;
        }

        public static bool GetLatest(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            return sourceControl.GetLatest(new ResourceID[] { resourceID });
        }

        public static bool GetLatest(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return GetLatest(sourceControl, resourceIDs, null);
        }

        public static bool GetLatest(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.GetLatest(resourceIDs.AsFilePaths(), errorContext);
        }

        public static bool Revert(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            return sourceControl.Revert(new ResourceID[] { resourceID });
        }

        public static bool Revert(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return sourceControl.Revert(resourceIDs, null);
        }

        public static bool Revert(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.Revert(resourceIDs.AsFilePaths(), errorContext);
        }

        public static bool Delete(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            return sourceControl.Delete(new ResourceID[] { resourceID });
        }

        public static bool Delete(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return sourceControl.Delete(resourceIDs, null);
        }

        public static bool Delete(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.Delete(resourceIDs.AsFilePaths(), errorContext);
        }

        /// <summary>
        /// Lock and Unlock have no single-ID overload; callers pass a sequence, and an empty one is
        /// forwarded as an empty path sequence.
        /// </summary>
        public static bool Lock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return sourceControl.Lock(resourceIDs, null);
        }

        public static bool Lock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.Lock(resourceIDs.AsFilePaths(), errorContext);
        }

        public static bool Unlock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs)
        {
            return sourceControl.Unlock(resourceIDs, null);
        }

        public static bool Unlock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            IErrorContext errorContext)
        {
            return sourceControl.Unlock(resourceIDs.AsFilePaths(), errorContext);
        }

        public static bool SetExclusiveLock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            bool exclusiveLock)
        {
            return sourceControl.SetExclusiveLock(resourceIDs, exclusiveLock, null);
        }

        public static bool SetExclusiveLock(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            bool exclusiveLock,
            IErrorContext errorContext)
        {
            return sourceControl.SetExclusiveLock(resourceIDs.AsFilePaths(), exclusiveLock, errorContext);
        }

        /// <summary>
        /// Folds a failed query into false, so a failed lookup looks the same as a resource that is
        /// not under source control; the out overload below separates the two cases.
        /// </summary>
        public static bool IsUnderSourceControl(
            this ISourceControl sourceControl,
            ResourceID resourceID)
        {
            bool isUnderSourceControl;
            if(sourceControl.IsUnderSourceControl(resourceID, out isUnderSourceControl))
            {
                return isUnderSourceControl;
            }

            return false;
        }

        public static bool IsUnderSourceControl(
            this ISourceControl sourceControl,
            ResourceID resourceID,
            out bool isUnderSourceControl)
        {
            return sourceControl.IsUnderSourceControl(resourceID, out isUnderSourceControl, null);
        }

        /// <summary>
        /// Built on the batch query: the single ID is wrapped in an array, and the answer is true
        /// when the batch returns any entry.
        /// </summary>
        public static bool IsUnderSourceControl(
            this ISourceControl sourceControl,
            ResourceID resourceID,
            out bool isUnderSourceControl,
            IErrorContext errorContext)
        {
            List<ResourceID> resourcesUnderSourceControl;
            if(!sourceControl.IsUnderSourceControl(new ResourceID[] { resourceID }, out resourcesUnderSourceControl, errorContext))
            {
                isUnderSourceControl = false;
                return false;
            }

            // Only one ID was asked about, so an empty list gives false and a one-element list
            // gives true.
            isUnderSourceControl = resourcesUnderSourceControl.Any();
            return true;
        }
    
        public static bool IsUnderSourceControl(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            out List<ResourceID> resourcesUnderSourceControl)
        {
            return sourceControl.IsUnderSourceControl(resourceIDs, out resourcesUnderSourceControl, null);
        }

        /// <summary>
        /// Returns the ResourceIDs for the file paths the path-based query reports as under source
        /// control.
        /// </summary>
        public static bool IsUnderSourceControl(
            this ISourceControl sourceControl,
            IEnumerable<ResourceID> resourceIDs,
            out List<ResourceID> resourcesUnderSourceControl,
            IErrorContext errorContext)
        {
             List<string> filesUnderSourceControl;
            if (!sourceControl.IsUnderSourceControl(resourceIDs.AsFilePaths(), out filesUnderSourceControl, errorContext))
            {
                resourcesUnderSourceControl = null;
                return false;
            }

            // ToList converts every reported path now instead of deferring the singleton lookups
            // to whoever enumerates the result; order follows the returned file list.
            resourcesUnderSourceControl = filesUnderSourceControl.Select(filePath => Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath)).ToList();
            return true;
        }



        /// <summary>
        /// Builds the ResourceID-keyed map from path-based statuses; when two statuses convert to
        /// the same ResourceID the first is kept and both depot paths are traced as errors, since
        /// Add without the TryGetValue check would throw ArgumentException on the duplicate key.
        /// </summary>
        private static Dictionary<ResourceID, ResourceSourceControlStatus> GetResourceStatuses(
            IEnumerable<ResourceSourceControlStatus> fileStatuses)
        {
            Dictionary<ResourceID, ResourceSourceControlStatus> resourceStatuses = new Dictionary<ResourceID, ResourceSourceControlStatus>();
            foreach (var fileStatus in fileStatuses)
            {
                var resID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fileStatus.clientFile);

                ResourceSourceControlStatus existingFileStatus;
                if (!resourceStatuses.TryGetValue(resID, out existingFileStatus))
                {
                    resourceStatuses.Add(resID, fileStatus);
                }
                else
                {
                    TraceSink.TraceError("SourceControl", "Identical depot files with different casing found:");

                    TraceSink.TraceError("SourceControl",
                        "Depot file 1: {0}",
                        existingFileStatus.depotFile
                        );

                    TraceSink.TraceError("SourceControl",
                        "Depot file 2: {0}",
                        fileStatus.depotFile
                        );
                }
            }
            return resourceStatuses;
        }

        /// <summary>
        /// Every conversion in this class goes through the ResourceDatabase singleton, so it must
        /// be reachable whenever a method here converts IDs.
        /// </summary>
        private static string AsFilePath(
            this ResourceID resourceID)
        {
            return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceID);
        }

        private static IEnumerable<string> AsFilePaths(
            this IEnumerable<ResourceID> resourceIDs)
        {
            // Lazy: each ID is converted only when the sequence is enumerated, and again on every
            // enumeration.
            return resourceIDs.Select(resourceID => resourceID.AsFilePath());
        }
    }
}
