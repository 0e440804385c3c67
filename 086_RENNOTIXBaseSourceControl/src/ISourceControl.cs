#region Using statements...
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
#endregion

namespace RENNOTIX.Base.SourceControl
{
    #region GetLatestAction enum
    /// <summary>
    /// Tells CheckOut what to do when a file in the workspace is not at its latest revision.
    /// </summary>
    public enum GetLatestAction
    {
        FailIfNotLatest,
        GetLatestIfNotLatest,
        AllowNotLatest,

        // Names the callers use for GetLatestIfNotLatest.
        GetLatestVersion = GetLatestIfNotLatest,
        ForceGetLatestRevision = GetLatestIfNotLatest,
        GetRevisions = GetLatestIfNotLatest,
        None = AllowNotLatest,
        // Syncs a read-only file not locked by us; a writeable file is never synced over.
        IfNotLockedByMeNoOverwriteIfWriteable
    }
    #endregion

    #region ISourceControl interface
    /// <summary>
    /// Every operation takes an IErrorContext for error reporting; SourceControlUtil passes null
    /// for it.
    /// </summary>
    public interface ISourceControl
    {
        #region Methods...
        /// <summary>
        /// Whether there is a current connection to the source control server.
        /// </summary>
        bool IsConnected { get; }

        #region Retrieving file contents other than from the working directory
        /// <summary>
        /// Retrieve a file from source control directly without downloading it.
        /// </summary>
        /// <param name="depotPath">Relative/full path of file within source control.</param>
        /// <param name="fileContents">Output file contents of the file in byte array.</param>        
        /// <returns>Returns false if the file can not be found.</returns>
        bool GetFileContents(string depotPath, out byte[] fileContents, IErrorContext errorContext);
        #endregion

        #region Client path ops
        /// <summary>
        /// Outputs a dictionary of depot paths to client paths.
        /// It is possible for a given depot path to contain more than one matching client path, which is 
        /// why we use a MultiMap for the client paths.
        /// </summary>
        /// <param name="filePaths">This will be a dictionary of client paths keyed by matching depot paths.</param>
        bool GetClientPaths(IEnumerable<string> depotPaths, out MultiMap<string, string> filePaths, IErrorContext errorContext);
        #endregion

        #region Depot path ops
        /// <summary>
        /// Maps each local file path to its depot path; unlike GetClientPaths, a plain Dictionary
        /// allows only one depot path per file.
        /// </summary>
        bool GetDepotPaths(IEnumerable<string> filePaths, out Dictionary<string, string> depotPaths, IErrorContext errorContext);
        #endregion

        #region Changelist related methods        

        /// <summary>
        /// The input pairs each depot path with a revision; the output gives an Interval of change
        /// lists for each path.
        /// </summary>
        bool GetChangeLists(IDictionary<string, int> depotPathToRevisionMap, out IDictionary<string, Interval> changeListsMap,
            IErrorContext errorContext);

        bool GetRevisionInChangeList(IEnumerable<string> depotPaths, int changeList,
            out IDictionary<string, int> revisionInChangeListMap, IErrorContext errorContext);
        #endregion

        #region Status related methods
        /// <summary>
        /// Gets status only for files that are checked out.
        /// </summary>
        bool GetStatusOfCheckedOutFiles(out List<ResourceSourceControlStatus> statuses, IErrorContext errorContext);

        /// <summary>
        /// Get the paths of files that considered to be in an unsubmitted resolved state (i.e., text conflict file exists
        /// but file has been marked as resolved).
        /// </summary>
        bool GetTextFileResolveRevisions(out List<ResolveRevisionTriple> resolveRevisions, IErrorContext errorContext);

        /// <summary>
        /// Marks the given files as resolved, which can leave them in the state that
        /// GetTextFileResolveRevisions reports.
        /// </summary>
        bool MarkAsResolved(IEnumerable<string> filePaths, IErrorContext errorContext);
        /// <summary>
        /// Returns the status itself instead of a success flag.
        /// </summary>
        ResourceSourceControlStatus GetStatus(string filePath, IErrorContext errorContext);
        bool GetStatus(IEnumerable<string> filePaths, out List<ResourceSourceControlStatus> statuses, IErrorContext errorContext);
        /// <summary>
        /// A true return means the check worked; the out value is the actual answer.
        /// </summary>
        bool IsUnderSourceControl(string filePath, out bool isUnderSourceControl, IErrorContext errorContext);
        /// <summary>
        /// The output lists only the given paths that are under source control.
        /// </summary>
        bool IsUnderSourceControl(IEnumerable<string> filePaths, out List<string> filePathsUnderSourceControl,
            IErrorContext errorContext);
        #endregion

        #region Checkout/add, lock/unlock, get latest, revert, and submit
        bool AddToSourceControl(IEnumerable<string> filePaths, IErrorContext errorContext);
        /// <summary>
        /// getLatestAction sets how files that are not up to date are handled during checkout.
        /// </summary>
        bool CheckOut(IEnumerable<string> filePaths, GetLatestAction getLatestAction, IErrorContext errorContext);
        /// <summary>
        /// changeList is the change list number to sync to.
        /// </summary>
        bool SyncToChangeList(IEnumerable<string> filePaths, int changeList, IErrorContext errorContext);
        bool GetLatest(IEnumerable<string> filePaths, IErrorContext errorContext);
        bool Revert(IEnumerable<string> filePaths, IErrorContext errorContext);
        /// <summary>
        /// Leaves files checked out if their contents have changed.
        /// </summary>
        bool RevertIfUnchanged(IEnumerable<string> filePaths, IErrorContext errorContext);
        bool Delete(IEnumerable<string> filePaths, IErrorContext errorContext);
        bool Lock(IEnumerable<string> filePaths, IErrorContext errorContext);
        bool Unlock(IEnumerable<string> filePaths, IErrorContext errorContext);
        /// <summary>
        /// exclusiveLock chooses whether to set or clear the exclusive lock.
        /// </summary>
        bool SetExclusiveLock(IEnumerable<string> filePaths, bool exclusiveLock, IErrorContext errorContext);
        #endregion

        #endregion
    }
    #endregion
}
