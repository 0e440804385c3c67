/*
 * Data model of one crash, read from JSON with Json.NET, with helpers that name a version's
 * repository folder and render all exception call stacks as text. CrashData holds the crash record
 * and its arrays of ContextData and ExceptionData. Each ExceptionData points to a CallstackData
 * whose lines name a module and a method.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CrashReport.CrashService
{
    /// <summary>
    /// One crash as the crashing application writes it to crash.json, and as the reporter sends it
    /// to the crash service (XmlSerializer, see ICrashService).
    /// </summary>
    [Serializable]
    public class CrashData
    {
        /// <summary>
        /// Reads the whole file as text before parsing; a missing file or malformed JSON throws,
        /// and a file that holds just null returns null.
        /// </summary>
        public static CrashData Deserialize(FileInfo file) => JsonConvert.DeserializeObject<CrashData>(File.ReadAllText(file.FullName));

        /// <summary>
        /// The folder of one version in the crash repository, e.g. "1.2.3_123456".
        /// </summary>
        public static string GetRepositoryVersionFolderName(string versionKey, string versionChangelist)
        {
            // Null arguments are formatted as empty text, so two nulls give "_".
            return string.Format("{0}_{1}", versionKey, versionChangelist);
        }

        public DateTime Timestamp { get; set; }
        public Guid SessionGuid { get; set; }
        /// <summary>
        /// Reads and writes the platform by its enum name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Platform Platform { get; set; }
        public string ModuleName { get; set; }
        public string CommandLine { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        public string MiniDumpPath { get; set; }
        public string LogArchivePath { get; set; }
        public string PublishedDumpFilePath { get; set; }
        public string PublishedArchivePath { get; set; }
        public string BaseChangelist { get; set; }
        public string[] PatchedChangelists { get; set; }
        public string Version { get; set; }
        public string VersionChangelist { get; set; }
        public string VersionKey { get; set; }
        public string Description { get; set; }
        public ContextData[] Contexts { get; set; }
        /// <summary>
        /// A fresh object starts with no exceptions, but JSON with "Exceptions": null still sets
        /// null, which GetCallstack allows for.
        /// </summary>
        public ExceptionData[] Exceptions { get; set; } = new ExceptionData[0];
        public string CrashLog { get; set; }

        /// <summary>
        /// The call stacks of all exceptions as text, one frame a line ("module!method"); with
        /// withExceptionHeaders each stack is headed by its exception's "type: message" line.
        /// </summary>
        public string GetCallstack(bool withExceptionHeaders)
        {
            var sb = new StringBuilder();
            foreach (var ex in Exceptions ?? new ExceptionData[0])
            {
                if (withExceptionHeaders)
                {
                    sb.AppendFormat("{0}{1}\n", ex.Type, string.IsNullOrEmpty(ex.Message) ? string.Empty : ": " + ex.Message);
                }
                var lines = ex.Callstack == null ? null : ex.Callstack.Lines;
                foreach (var line in lines ?? new CallstackLineData[0])
                {
                    // With headers, an exception of type Fault with message x and one frame in
                    // game.exe at Main gives "Fault: x" and then a tab-indented "game.exe!Main";
                    // without headers it gives only "game.exe!Main". Every line ends in '\n', not
                    // Environment.NewLine.
                    sb.AppendFormat("{0}{1}!{2}\n", withExceptionHeaders ? "\t" : string.Empty, line.ModuleName, line.MethodName);
                }
            }
            return sb.ToString();
        }
    }

    [Serializable]
    public class ExceptionData
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public CallstackData Callstack { get; set; }
    }

    [Serializable]
    public class CallstackData
    {
        public CallstackLineData[] Lines { get; set; }
    }

    [Serializable]
    public class CallstackLineData
    {
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
    }

    [Serializable]
    public class ContextData
    {
        public string Key { get; set; }
        public string Context { get; set; }
    }
}
