/*
 * Collects pending file deletions and moves, then replays them through FileManager. Edits fill a
 * FileOperationJournal and can merge other journals into it with AddOperations. A
 * FileOperationPerformer then runs the moves in insertion order, followed by the deletions,
 * recording failures rather than stopping. Progress is reported only after
 * PrepareProgressMarshaller has registered an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// The file deletions and moves that audio-project edits need, collected until they are
    /// carried out by a FileOperationPerformer.
    /// </summary>
    public class FileOperationJournal
    {
        /// <summary>
        /// A mutable struct, so the items FileMoves yields are copies, and changing them leaves the
        /// journal unchanged.
        /// </summary>
        public struct FileMove
        {
            public string fromPath;
            public string toPath;
        }

        /// <summary>
        /// Kept in insertion order, duplicates included.
        /// </summary>
        private readonly List<string> fileDeletions = new List<string>();
        private readonly List<FileMove> fileMoves = new List<FileMove>();

        /// <summary>
        /// Exposes the live list, so later additions show through an enumerable obtained earlier.
        /// </summary>
        public IEnumerable<string> FileDeletions
        {
            get { return fileDeletions; }
        }

        public IEnumerable<FileMove> FileMoves
        {
            get { return fileMoves; }
        }

        public bool HasOperations()
        {
            return fileDeletions.Any() || fileMoves.Any();
        }

        public void AddDeleteFileOperation(string path)
        {
            fileDeletions.Add(path);
        }

        public void AddMoveFileOperation(string fromPath, string toPath)
        {
            fileMoves.Add(new FileMove { fromPath = fromPath, toPath = toPath });
        }

        /// <summary>
        /// Appends other's operations after this journal's own and leaves other unchanged.
        /// </summary>
        public void AddOperations(FileOperationJournal other)
        {
            fileDeletions.AddRange(other.fileDeletions);
            fileMoves.AddRange(other.fileMoves);
        }

        /// <summary>Drops the deletions of the given paths.</summary>
        public void RemoveDeleteFileOperations(IEnumerable<string> paths)
        {
            // Matching ignores case, so C:\A.wav drops a deletion of c:\a.wav; moves are left
            // untouched.
            var pathSet = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
            fileDeletions.RemoveAll(pathSet.Contains);
        }

        /// <summary>Whether the path is the destination of a move.</summary>
        public bool FilePathIsReferencedByMoveTo(string path)
        {
            // Ignores case, the same way RemoveDeleteFileOperations does.
            return fileMoves.Any(move => string.Equals(move.toPath, path, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Carries out the operations of a journal (moves first, then deletions) through source control.
    /// </summary>
    public class FileOperationPerformer
    {
        private readonly FileOperationJournal journal;
        /// <summary>
        /// Stays -1 until PrepareProgressMarshaller registers an item, and ReportProgress does
        /// nothing while it is negative.
        /// </summary>
        private int progressId = -1;

        public FileOperationPerformer(FileOperationJournal journal)
        {
            this.journal = journal;
            Issues = new ErrorList();
        }

        public ErrorList Issues { get; private set; }

        public void PrepareProgressMarshaller(ProgressMarshaller progress)
        {
            // An empty journal still registers a count of 1.
            progressId = progress.AddItem(Math.Max(1, journal.FileMoves.Count() + journal.FileDeletions.Count()));
        }

        /// <summary>
        /// Returns false when an operation failed; the failures are in Issues and were added to issues.
        /// </summary>
        public bool PerformOperations(bool verbose, ErrorList issues, ProgressMarshaller progress)
        {
            // For an empty journal total is 0, but then neither loop runs, so ReportProgress never
            // divides by it.
            int total = journal.FileMoves.Count() + journal.FileDeletions.Count();
            int done = 0;
            foreach (var move in journal.FileMoves)
            {
                if (verbose)
                {
                    issues.Add("Moving " + move.fromPath + " to " + move.toPath);
                }
                if (!FileManager.MoveFile(move.fromPath, move.toPath))
                {
                    // The message carries every error FileManager has accumulated, since they are
                    // not discarded between operations.
                    Issues.Add("Unable to move " + move.fromPath + " to " + move.toPath + ": " + string.Join("\n\t", FileManager.Errors()));
                }
                ReportProgress(progress, ++done, total);
            }
            foreach (var path in journal.FileDeletions)
            {
                if (verbose)
                {
                    issues.Add("Deleting " + path);
                }
                if (!FileManager.DeleteFile(path))
                {
                    Issues.Add("Unable to delete " + path + ": " + string.Join("\n\t", FileManager.Errors()));
                }
                ReportProgress(progress, ++done, total);
            }
            // Issues lasts as long as the performer, so a later run also returns false if an
            // earlier run failed.
            return !Issues.Any();
        }

        private void ReportProgress(ProgressMarshaller progress, int done, int total)
        {
            if (progress != null && progressId >= 0)
            {
                // Reports the fraction done, so after 3 of 4 operations it reports 0.75.
                progress.UpdateProgress(progressId, (float)done / total);
            }
        }
    }
}
