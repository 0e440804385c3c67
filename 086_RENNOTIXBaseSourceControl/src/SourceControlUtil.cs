/*
 * Adds extension overloads on ISourceControl that leave out the IErrorContext argument and forward
 * each call to the matching interface member, passing null in its place. Each wrapper returns the
 * interface member's result and hands its out values straight through. Success flags, output
 * collections and statuses are therefore exactly those the implementation produces. Nothing is
 * stored between calls and no wrapper adds checks, so any required call order, and the handling of
 * a null error context, belong to the implementation behind the interface.
 */
#region Using statements...
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
#endregion

namespace RENNOTIX.Base.SourceControl
{
    /// <summary>
    /// The members are static methods with a this-parameter, so they read like instance calls on
    /// any ISourceControl. Calling one on a null reference still enters the wrapper, which then
    /// throws NullReferenceException when it makes the forwarded interface call.
    /// </summary>
    public static class SourceControlUtil
    {
        #region Retrieving file contents other than from the working directory       
        public static bool GetFileContents(this ISourceControl sourceControl, string depotPath, out byte[] fileContents)
        {
            // This call has the extra explicit null argument, so it binds to the interface member
            // and cannot resolve back to this extension. The wrapper therefore does not recurse.
            return sourceControl.GetFileContents(depotPath, out fileContents, null);
        }
        #endregion        

        #region Client path ops
        public static bool GetClientPaths(this ISourceControl sourceControl, IEnumerable<string> depotPaths,
            out MultiMap<string, string> clientPaths)
        {
            return sourceControl.GetClientPaths(depotPaths, out clientPaths, null);
        }
        #endregion

        #region Depot path ops
        public static bool GetDepotPaths(this ISourceControl sourceControl, IEnumerable<string> filePaths,
            out Dictionary<string, string> depotPaths)
        {
            return sourceControl.GetDepotPaths(filePaths, out depotPaths, null);
        }
        #endregion

        #region Changelist related methods       
        public static bool GetChangeLists(this ISourceControl sourceControl,
            IDictionary<string, int> depotPathToRevisionMap, out IDictionary<string, Interval> changeListsMap)
        {
            // The out reference passed in is the same variable the implementation assigns.
            // Whatever dictionary it produces reaches the caller without being read, checked or
            // copied here.
            return sourceControl.GetChangeLists(depotPathToRevisionMap, out changeListsMap, null);
        }

        public static bool GetRevisionInChangeList(this ISourceControl sourceControl,
            IEnumerable<string> depotPaths, int changeList, out IDictionary<string, int> revisionInChangeListMap)
        {
            return sourceControl.GetRevisionInChangeList(depotPaths, changeList, out revisionInChangeListMap, null);
        }
        #endregion
        
        #region Status related methods
        public static bool GetStatusOfCheckedOutFiles(this ISourceControl sourceControl,
            out List<ResourceSourceControlStatus> statuses)
        {
            return sourceControl.GetStatusOfCheckedOutFiles(out statuses, null);
        }

        /// <summary>
        /// Get the paths of files that considered to be in an unsubmitted resolved state (i.e., text conflict file exists
        /// but file has been marked as resolved).
        /// </summary>
        public static bool GetTextFileResolveRevisions(this ISourceControl sourceControl,
            out List<ResolveRevisionTriple> resolveRevisions)
        {
            return sourceControl.GetTextFileResolveRevisions(out resolveRevisions, null);
        }

        public static bool MarkAsResolved(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.MarkAsResolved(filePaths, null);
        }

        public static ResourceSourceControlStatus GetStatus(this ISourceControl sourceControl, string filePath)
        {
            // Unlike the other status queries, this overload returns the status object itself
            // rather than a bool. Callers get no separate success flag from this wrapper.
            return sourceControl.GetStatus(filePath, null);
        }

        public static bool GetStatus(this ISourceControl sourceControl, IEnumerable<string> filePaths,
            out List<ResourceSourceControlStatus> statuses)
        {
            return sourceControl.GetStatus(filePaths, out statuses, null);
        }

        public static bool IsUnderSourceControl(this ISourceControl sourceControl, string filePath, out bool isUnderSourceControl)
        {
            // The return value is the call's own success flag and is separate from the answer,
            // which arrives in isUnderSourceControl. A true return with a false answer means the
            // query worked and the file is not tracked.
            return sourceControl.IsUnderSourceControl(filePath, out isUnderSourceControl, null);
        }

        /// <summary>
        /// Determine if each of the given file in 'filePaths' is under source control.
        /// </summary>        
        public static bool IsUnderSourceControl(this ISourceControl sourceControl, IEnumerable<string> filePaths,
            out List<string> filePathsUnderSourceControl)
        {
            return sourceControl.IsUnderSourceControl(filePaths, out filePathsUnderSourceControl, null);
        }
        #endregion

        #region Checkout/add, lock/unlock, get latest, revert, and submit
        public static bool AddToSourceControl(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.AddToSourceControl(filePaths, null);
        }

        public static bool CheckOut(this ISourceControl sourceControl, IEnumerable<string> filePaths, GetLatestAction getLatestAction)
        {
            // getLatestAction is forwarded untouched. Several GetLatestAction names share one
            // value (for example, GetLatestVersion equals GetLatestIfNotLatest), so the
            // implementation cannot tell those aliases apart.
            return sourceControl.CheckOut(filePaths, getLatestAction, null);
        }

        public static bool SyncToChangeList(this ISourceControl sourceControl, IEnumerable<string> filePaths, int changeList)
        {
            // changeList is passed as given with no range check here, so zero or negative numbers
            // reach the implementation unchanged.
            return sourceControl.SyncToChangeList(filePaths, changeList, null);
        }

        public static bool GetLatest(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.GetLatest(filePaths, null);
        }

        public static bool Revert(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.Revert(filePaths, null);
        }

        public static bool RevertIfUnchanged(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.RevertIfUnchanged(filePaths, null);
        }

        public static bool Delete(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.Delete(filePaths, null);
        }

        public static bool Lock(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.Lock(filePaths, null);
        }

        public static bool Unlock(this ISourceControl sourceControl, IEnumerable<string> filePaths)
        {
            return sourceControl.Unlock(filePaths, null);
        }

        public static bool SetExclusiveLock(this ISourceControl sourceControl, IEnumerable<string> filePaths, bool exclusiveLock)
        {
            // exclusiveLock chooses the direction of the change and is forwarded as is. Lock and
            // Unlock above take no such flag.
            return sourceControl.SetExclusiveLock(filePaths, exclusiveLock, null);
        }
        #endregion
    }
}
