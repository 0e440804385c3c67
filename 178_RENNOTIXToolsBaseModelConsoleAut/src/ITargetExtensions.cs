/*
 * Adds checked entry points to ITarget. Run and Claim first read the target's own readiness
 * result. If it failed, they return a formatted failure that names the target ID. Only after that
 * check do they call RunUnsafe or ClaimUnsafe. Run also copies dependent files into the
 * executable's directory before it starts the process.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;

    public static class ITargetExtensions
    {
        /// <summary>
        /// Format arguments are the action, the target ID and the failure information.
        /// </summary>
        private const string FAILED_MESSAGE = "{0} target '{1}' FAILED: {2}";

        /// <summary>
        /// Returns the failure from IsRunable without touching files or the target. Otherwise it
        /// deploys dependent files, then runs. A failed run result is returned unchanged.
        /// </summary>
        public static Result<IProcess> Run(this ITarget target, string path, string cmdline, IEnumerable<string> dependentFiles)
        {
            G2Debug.AssertNotNull(target);
            G2Debug.AssertHasValue(path);
            G2Debug.AssertNotNull(cmdline);

            VoidResult targetRunable = target.IsRunable;
            if (targetRunable.HasFailed)
            {
                return Result.Failure(ITargetExtensions.FAILED_MESSAGE, "Running engine on", target.ID, targetRunable.Information);
            }

            // For a path with no directory part this becomes an empty string, so the copies
            // resolve against the current directory.
            string deviceDir = Path.GetDirectoryName(path) ?? string.Empty;
            // A copy failure does not stop the run. Its information is carried into the success
            // result instead.
            VoidResult copyResults = ITargetExtensions.DeployDependentFiles(deviceDir, dependentFiles);

            Result<IProcess> runResult = target.RunUnsafe(path, cmdline);
            if (!runResult.HasSucceeded)
            {
                return runResult;
            }

            return Result.Success(runResult.Payload, copyResults.Information);
        }

        public static Result<IDisposable> Claim(this ITarget target, ClaimMode mode)
        {
            G2Debug.AssertNotNull(target);

            VoidResult targetRunable = target.IsClaimable;
            if (!targetRunable.HasSucceeded)
            {
                return Result.Failure(ITargetExtensions.FAILED_MESSAGE, "Claiming", target.ID, targetRunable.Information);
            }

            return Result.Success(target.ClaimUnsafe(mode));
        }

        private static VoidResult DeployDependentFiles(string destinationDirectoryPath, IEnumerable<string> dependentFiles)
        {
            // Source files that do not exist are skipped silently. The first exception ends the
            // loop, so later files are not copied.
            foreach (var filePath in dependentFiles.Where(File.Exists))
            {
                try
                {
                    string fileName = Path.GetFileName(filePath) ?? string.Empty;
                    string destinationPath = Path.Combine(destinationDirectoryPath, fileName);

                    // Copying happens only when the destination is missing or its contents differ.
                    // Identical files are left untouched.
                    if (!File.Exists(destinationPath) || !FileUtil.IsContentsEqual(filePath, destinationPath))
                    {
                        if (File.Exists(destinationPath))
                        {
                            // The read-only flag is cleared before an overwrite and again
                            // afterwards, so a read-only source does not leave a read-only copy.
                            FileUtil.RemoveReadOnlyFlag(destinationPath);
                        }

                        File.Copy(filePath, destinationPath, true);
                        FileUtil.RemoveReadOnlyFlag(destinationPath);
                    }
                }
                catch (Exception ex)
                {
                    return Result.Failure("Copying file '{0}' to directory '{1}' FAILED: '{2}'", filePath, destinationDirectoryPath, ex.Message);
                }
            }

            return Result.VoidSuccess();
        }
    }
}
