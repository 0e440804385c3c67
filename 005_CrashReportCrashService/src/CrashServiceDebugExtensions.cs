/*
 * Builds human-readable text dumps of a CrashData and of crash, assert and notification occurrence
 * records for logging. Each method opens with a dashed header naming the type and closes with a
 * caret footer. In between it writes fields as tab-indented "Name = value" lines and prints "NA"
 * for null or empty strings, so blank fields stay visible rather than looking like missing lines.
 * Because these are extension methods, they can be called on a null reference; they then return a
 * short dump with a null marker instead of throwing.
 */
using System.Linq;
using System.Text;
using CrashReport.CrashService;

namespace CrashReport.CrashService
{
    public static class CrashServiceDebugExtensions
    {
        /// <summary>
        /// Dumps the full incoming report. Fields are grouped into identity, environment, file
        /// paths, version and free text, with "-----" lines between the groups, followed by the
        /// exception callstacks and the crash log.
        /// </summary>
        public static string GetDebugDump(this CrashData thisData)
        {
            if (thisData == null)
            {
                // For null, the whole dump is one fixed literal, while the occurrence dumps below
                // build their header first and then append a null marker.
                return "\n---------- CrashData ----------\n     Instance NULL\n\n^^^^^^^^^^ CrashData ----------";
            }

            var sb = new StringBuilder();
            sb.Append("\n---------- CrashData ----------");
            // Timestamp and SessionGuid are written through their own formatting, with no "NA"
            // substitution.
            sb.AppendFormat("\n\t Timestamp            = {0}", thisData.Timestamp);
            sb.AppendFormat("\n\t SessionGuid          = {0}", thisData.SessionGuid);
            // Called with no arguments, AppendFormat just appends the separator text, since it
            // contains no placeholders.
            sb.AppendFormat("\n-----");
            sb.AppendFormat("\n\t Platform             = {0}", thisData.Platform);
            // ModuleName is printed as the full stored value here, while CrashFingerPrint hashes
            // only its file-name part.
            sb.AppendFormat("\n\t ModuleName           = {0}", string.IsNullOrEmpty(thisData.ModuleName) ? "NA" : thisData.ModuleName);
            sb.AppendFormat("\n\t CommandLine          = {0}", string.IsNullOrEmpty(thisData.CommandLine) ? "NA" : thisData.CommandLine);
            sb.AppendFormat("\n\t UserName             = {0}", string.IsNullOrEmpty(thisData.UserName) ? "NA" : thisData.UserName);
            sb.AppendFormat("\n\t MachineName          = {0}", string.IsNullOrEmpty(thisData.MachineName) ? "NA" : thisData.MachineName);
            sb.AppendFormat("\n-----");
            sb.AppendFormat("\n\t MiniDumpPath         = {0}", string.IsNullOrEmpty(thisData.MiniDumpPath) ? "NA" : thisData.MiniDumpPath);
            sb.AppendFormat("\n\t LogArchivePath       = {0}", string.IsNullOrEmpty(thisData.LogArchivePath) ? "NA" : thisData.LogArchivePath);
            sb.AppendFormat("\n\t PublishedDumpFilePath= {0}", string.IsNullOrEmpty(thisData.PublishedDumpFilePath) ? "NA" : thisData.PublishedDumpFilePath);
            sb.AppendFormat("\n\t PublishedArchivePath = {0}", string.IsNullOrEmpty(thisData.PublishedArchivePath) ? "NA" : thisData.PublishedArchivePath);
            sb.AppendFormat("\n-----");
            sb.AppendFormat("\n\t BaseChangelist       = {0}", string.IsNullOrEmpty(thisData.BaseChangelist) ? "NA" : thisData.BaseChangelist);
            // Here PatchedChangelists is an array joined with ", " inside brackets, so
            // ["101","102"] prints "[101, 102]". A null array prints "[NA]", and an empty array
            // prints "[]".
            sb.AppendFormat("\n\t PatchedChangelists   = [{0}]", thisData.PatchedChangelists == null ? "NA" : string.Join(", ", thisData.PatchedChangelists));
            sb.AppendFormat("\n\t Version              = {0}", string.IsNullOrEmpty(thisData.Version) ? "NA" : thisData.Version);
            sb.AppendFormat("\n\t VersionChangelist    = {0}", string.IsNullOrEmpty(thisData.VersionChangelist) ? "NA" : thisData.VersionChangelist);
            sb.AppendFormat("\n\t VersionKey           = {0}", string.IsNullOrEmpty(thisData.VersionKey) ? "NA" : thisData.VersionKey);
            sb.AppendFormat("\n-----");
            sb.AppendFormat("\n\t Description          = {0}", string.IsNullOrEmpty(thisData.Description) ? "NA" : thisData.Description);
            // Contexts are written as Key=Context pairs joined by "; ", for example "[map=Level1;
            // mode=Coop]", and a null array prints "[NA]".
            sb.AppendFormat("\n\t Contexts             = [{0}]", thisData.Contexts == null ? "NA" : string
                .Join("; ", thisData.Contexts.Select(data => $"{data.Key}={data.Context}")));
            // The exception text comes from GetCallstack(true) and is placed on the lines after
            // its subheading; no "NA" fallback is applied to it.
            sb.AppendFormat("\n---------- Exceptions\n{0}", thisData.GetCallstack(true));
            // The crash log can span many lines, so it sits under its own subheading rather than
            // after an equals sign.
            sb.AppendFormat("\n---------- CrashLog\n{0}", string.IsNullOrEmpty(thisData.CrashLog) ? "NA" : thisData.CrashLog);
            // AppendLine ends the dump with a line break, so dumps written one after another start
            // on fresh lines.
            sb.AppendLine("\n^^^^^^^^^^ CrashData ----------");

            return sb.ToString();
        }

        /// <summary>
        /// Dumps a stored crash record. Unlike the CrashData dump, the header is appended before
        /// the null check, so a null instance still gets both header and footer around the "NULL
        /// INSTANCE" marker.
        /// </summary>
        public static string GetDebugDump(this CrashOccurence thisOccurence)
        {
            var sb = new StringBuilder();
            sb.Append("\n---------- CrashOccurence ----------");
            if (thisOccurence == null)
            {
                sb.Append("\n\t NULL INSTANCE");
            }
            else
            {
                // The id, SessionId, Platform, Code and SubCode fields are printed directly, with
                // no "NA" substitution.
                sb.AppendFormat("\n\t id                 = {0}", thisOccurence.id);
                sb.AppendFormat("\n\t SessionId          = {0}", thisOccurence.SessionId);
                sb.AppendFormat("\n\t Project            = {0}", (string.IsNullOrEmpty(thisOccurence.Project) ? "NA" : thisOccurence.Project));
                sb.AppendFormat("\n\t Platform           = {0}", thisOccurence.Platform);
                sb.AppendFormat("\n\t Code               = {0}", thisOccurence.Code);
                sb.AppendFormat("\n\t SubCode            = {0}", thisOccurence.SubCode);
                sb.AppendFormat("\n\t JiraKey            = {0}", (string.IsNullOrEmpty(thisOccurence.JiraKey) ? "NA" : thisOccurence.JiraKey));
                sb.AppendFormat("\n\t ModuleName         = {0}", (string.IsNullOrEmpty(thisOccurence.ModuleName) ? "NA" : thisOccurence.ModuleName));
                sb.AppendFormat("\n\t CommandLine        = {0}", (string.IsNullOrEmpty(thisOccurence.CommandLine) ? "NA" : thisOccurence.CommandLine));
                sb.AppendFormat("\n\t VersionChangelist  = {0}", (string.IsNullOrEmpty(thisOccurence.VersionChangelist) ? "NA" : thisOccurence.VersionChangelist));
                sb.AppendFormat("\n\t BaseChangelist     = {0}", (string.IsNullOrEmpty(thisOccurence.BaseChangelist) ? "NA" : thisOccurence.BaseChangelist));
                // On the occurrence, PatchedChangelists is a single string, so it is printed as
                // stored rather than joined like the CrashData array.
                sb.AppendFormat("\n\t PatchedChangelists = {0}", (string.IsNullOrEmpty(thisOccurence.PatchedChangelists) ? "NA" : thisOccurence.PatchedChangelists));
                sb.AppendFormat("\n\t MiniDumpPath       = {0}", (string.IsNullOrEmpty(thisOccurence.MiniDumpPath) ? "NA" : thisOccurence.MiniDumpPath));
                sb.AppendFormat("\n\t LogArchivePath     = {0}", (string.IsNullOrEmpty(thisOccurence.LogArchivePath) ? "NA" : thisOccurence.LogArchivePath));
                sb.AppendFormat("\n\t Timestamp          = {0}", thisOccurence.Timestamp);
                sb.AppendFormat("\n\t Username           = {0}", (string.IsNullOrEmpty(thisOccurence.Username) ? "NA" : thisOccurence.Username));
                sb.AppendFormat("\n\t MachineName        = {0}", (string.IsNullOrEmpty(thisOccurence.MachineName) ? "NA" : thisOccurence.MachineName));
                sb.AppendFormat("\n\t Version            = {0}", (string.IsNullOrEmpty(thisOccurence.Version) ? "NA" : thisOccurence.Version));
                // Fields that may span lines (Description, ContextData, ExceptionData and
                // CrashLog) go under "-----" subheadings with the value on the following lines.
                sb.AppendFormat("\n\t ----- Description\n{0}", (string.IsNullOrEmpty(thisOccurence.Description) ? "NA" : thisOccurence.Description));
                sb.AppendFormat("\n\t ----- ContextData\n{0}", (string.IsNullOrEmpty(thisOccurence.ContextData) ? "NA" : thisOccurence.ContextData));
                sb.AppendFormat("\n\t ----- ExceptionData\n{0}", (string.IsNullOrEmpty(thisOccurence.ExceptionData) ? "NA" : thisOccurence.ExceptionData));
                sb.AppendFormat("\n\t ----- CrashLog\n{0}", (string.IsNullOrEmpty(thisOccurence.CrashLog) ? "NA" : thisOccurence.CrashLog));
            }
            sb.AppendLine("\n^^^^^^^^^^ CrashOccurence ----------");

            return sb.ToString();
        }

        /// <summary>
        /// Dumps an assert record using the same layout and null handling as the crash occurrence
        /// dump. It has no SubCode, JiraKey or dump paths, and it adds Condition and Message.
        /// </summary>
        public static string GetDebugDump(this AssertOccurence thisOccurence)
        {
            var sb = new StringBuilder();
            sb.Append("\n---------- AssertOccurence ----------");
            if (thisOccurence == null)
            {
                sb.Append("\n\t NULL INSTANCE");
            }
            else
            {
                sb.AppendFormat("\n\t id                 = {0}", thisOccurence.id);
                sb.AppendFormat("\n\t SessionId          = {0}", thisOccurence.SessionId);
                sb.AppendFormat("\n\t Project            = {0}", (string.IsNullOrEmpty(thisOccurence.Project) ? "NA" : thisOccurence.Project));
                sb.AppendFormat("\n\t Platform           = {0}", thisOccurence.Platform);
                sb.AppendFormat("\n\t Code               = {0}", thisOccurence.Code);
                sb.AppendFormat("\n\t ModuleName         = {0}", (string.IsNullOrEmpty(thisOccurence.ModuleName) ? "NA" : thisOccurence.ModuleName));
                sb.AppendFormat("\n\t CommandLine        = {0}", (string.IsNullOrEmpty(thisOccurence.CommandLine) ? "NA" : thisOccurence.CommandLine));
                sb.AppendFormat("\n\t VersionChangelist  = {0}", (string.IsNullOrEmpty(thisOccurence.VersionChangelist) ? "NA" : thisOccurence.VersionChangelist));
                sb.AppendFormat("\n\t BaseChangelist     = {0}", (string.IsNullOrEmpty(thisOccurence.BaseChangelist) ? "NA" : thisOccurence.BaseChangelist));
                sb.AppendFormat("\n\t PatchedChangelists = {0}", (string.IsNullOrEmpty(thisOccurence.PatchedChangelists) ? "NA" : thisOccurence.PatchedChangelists));
                sb.AppendFormat("\n\t Timestamp          = {0}", thisOccurence.Timestamp);
                sb.AppendFormat("\n\t Username           = {0}", (string.IsNullOrEmpty(thisOccurence.Username) ? "NA" : thisOccurence.Username));
                sb.AppendFormat("\n\t MachineName        = {0}", (string.IsNullOrEmpty(thisOccurence.MachineName) ? "NA" : thisOccurence.MachineName));
                sb.AppendFormat("\n\t Version            = {0}", (string.IsNullOrEmpty(thisOccurence.Version) ? "NA" : thisOccurence.Version));
                // Condition and Message are kept on single "Name = value" lines; only the
                // callstack below gets its own subheading.
                sb.AppendFormat("\n\t Condition          = {0}", (string.IsNullOrEmpty(thisOccurence.Condition) ? "NA" : thisOccurence.Condition));
                sb.AppendFormat("\n\t Message            = {0}", (string.IsNullOrEmpty(thisOccurence.Message) ? "NA" : thisOccurence.Message));
                // CallstackData is stored as text on the occurrence, so it is printed as stored
                // under its own subheading.
                sb.AppendFormat("\n\t ----- CallstackData\n{0}", (string.IsNullOrEmpty(thisOccurence.CallstackData) ? "NA" : thisOccurence.CallstackData));
            }
            sb.AppendLine("\n^^^^^^^^^^ AssertOccurence ----------");

            return sb.ToString();
        }

        /// <summary>
        /// Dumps a notification record with the same layout and null handling as the assert dump,
        /// adding Channel, Level, BoardId and Message.
        /// </summary>
        public static string GetDebugDump(this NotificationOccurence thisOccurence)
        {
            var sb = new StringBuilder();
            sb.Append("\n---------- NotifcationOccurence ----------");
            if (thisOccurence == null)
            {
                sb.Append("\n\t NULL INSTANCE");
            }
            else
            {
                sb.AppendFormat("\n\t id                 = {0}", thisOccurence.id);
                sb.AppendFormat("\n\t SessionId          = {0}", thisOccurence.SessionId);
                sb.AppendFormat("\n\t Project            = {0}", (string.IsNullOrEmpty(thisOccurence.Project) ? "NA" : thisOccurence.Project));
                sb.AppendFormat("\n\t Platform           = {0}", thisOccurence.Platform);
                sb.AppendFormat("\n\t Code               = {0}", thisOccurence.Code);
                sb.AppendFormat("\n\t ModuleName         = {0}", (string.IsNullOrEmpty(thisOccurence.ModuleName) ? "NA" : thisOccurence.ModuleName));
                sb.AppendFormat("\n\t CommandLine        = {0}", (string.IsNullOrEmpty(thisOccurence.CommandLine) ? "NA" : thisOccurence.CommandLine));
                sb.AppendFormat("\n\t VersionChangelist  = {0}", (string.IsNullOrEmpty(thisOccurence.VersionChangelist) ? "NA" : thisOccurence.VersionChangelist));
                sb.AppendFormat("\n\t BaseChangelist     = {0}", (string.IsNullOrEmpty(thisOccurence.BaseChangelist) ? "NA" : thisOccurence.BaseChangelist));
                sb.AppendFormat("\n\t PatchedChangelists = {0}", (string.IsNullOrEmpty(thisOccurence.PatchedChangelists) ? "NA" : thisOccurence.PatchedChangelists));
                sb.AppendFormat("\n\t Timestamp          = {0}", thisOccurence.Timestamp);
                sb.AppendFormat("\n\t Username           = {0}", (string.IsNullOrEmpty(thisOccurence.Username) ? "NA" : thisOccurence.Username));
                sb.AppendFormat("\n\t MachineName        = {0}", (string.IsNullOrEmpty(thisOccurence.MachineName) ? "NA" : thisOccurence.MachineName));
                sb.AppendFormat("\n\t Version            = {0}", (string.IsNullOrEmpty(thisOccurence.Version) ? "NA" : thisOccurence.Version));
                sb.AppendFormat("\n\t Channel            = {0}", (string.IsNullOrEmpty(thisOccurence.Channel) ? "NA" : thisOccurence.Channel));
                sb.AppendFormat("\n\t Level              = {0}", (string.IsNullOrEmpty(thisOccurence.Level) ? "NA" : thisOccurence.Level));
                // BoardId is an int, so it always prints a number; the occurrence defaults it to
                // 0.
                sb.AppendFormat("\n\t BoardId            = {0}", thisOccurence.BoardId);
                sb.AppendFormat("\n\t Message            = {0}", (string.IsNullOrEmpty(thisOccurence.Message) ? "NA" : thisOccurence.Message));
                sb.AppendFormat("\n\t ----- CallstackData\n{0}", (string.IsNullOrEmpty(thisOccurence.CallstackData) ? "NA" : thisOccurence.CallstackData));
            }
            // The footer ends with a line break, matching the other dumps, so they can be
            // concatenated.
            sb.AppendLine("\n^^^^^^^^^^ NotificationOccurence ----------");

            return sb.ToString();
        }
    }
}
