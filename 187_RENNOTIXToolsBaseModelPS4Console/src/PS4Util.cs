/*
 * Drives a PS4 development kit by running the Target Manager's orbis-ctrl and orbis-run
 * command-line tools through ConsoleProcessRunner and parsing the text they print. Each public
 * method builds an argument string from a command word and the device's IP address, runs the tool
 * blocking, and checks the exit code against OrbisToolResults. It then scans the captured lines
 * with ExtractPropertyFromLine, which reads "name: value" pairs. StartProcess confirms a launch
 * through GetRunningProcesses, and IsProcessRunning reuses the same list. No mutable state is kept
 * between calls; all fields are constants or read-only tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation
{
    /// <summary>
    ///     <para>This is the central API of the PS4 console automation. It allows programmatic
    ///         interaction with the Targetmanager of PS4.</para>
    /// </summary>
    public class PS4Util
    {
        #region Public members

        /// <summary>
        /// Exit codes of the Orbis tools, compared against the integer payload returned by
        /// ConsoleProcessRunner.RunBlocking.
        /// </summary>
        public static class OrbisToolResults
        {
            public const int SUCCESS = 0;

            public const int FAILURE = -1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The leading quote in each path keeps the spaces of the install folder inside one command
        /// token; %SCE_ROOT_DIR% stays in the string as an environment-variable reference.
        /// </summary>
        private const string PS4_TOOLS_PATH = "\"%SCE_ROOT_DIR%\\ORBIS\\Tools\\Target Manager Server\\bin\\";
        private const string PS4_ORBISCTRL_PATH = "\"%SCE_ROOT_DIR%\\ORBIS\\Tools\\Target Manager Server\\bin\\orbis-ctrl.exe\"";
        private const string PS4_ORBISRUN_PATH = "\"%SCE_ROOT_DIR%\\ORBIS\\Tools\\Target Manager Server\\bin\\orbis-run.exe\"";

        /// <summary>
        /// IndicatesOperationError treats any output containing one of these markers as an error,
        /// matched case-sensitively.
        /// </summary>
        private static readonly string[] RETRIEVAL_ERROR_MESSAGES =
                {
                    "<unknown>",
                    "ERROR"
                };

        /// <summary>
        /// Command words are passed as the first orbis-ctrl argument, and each call appends the
        /// device address. For pkill the PID goes before the address, and for fsroot the quoted
        /// folder does.
        /// </summary>
        private const string PS4_LIST_DEVICES_IN_TARGET_MANAGER_COMMAND = "list";

        private const string PS4_NETWORK_CONFIG_COMMAND = "info";

        private const string PS4_LIST_PROCESSES_COMMAND = "plist";

        private const string PS4_KILL_PROCESS_COMMAND = "pkill";

        private const string PS4_REBOOT_COMMAND = "reboot";

        private const string PS4_SET_FILESERV_COMMAND = "fsroot";

        /// <summary>
        /// Used for the process-list and network-info queries.
        /// </summary>
        private const int ORBISTOOL_STANDARD_OPERATION_TIMEOUT_MS = 1000;

        /// <summary>
        /// Used for device enumeration and process launch; Reboot, TerminateProcess and
        /// SetFileServingDirectory call RunBlocking overloads that take no timeout.
        /// </summary>
        private const int LONG_OPERATION_TIMEOUT_MS = 10000;

        /// <summary>
        /// Lists the kits known to the Target Manager by pairing each line whose name part contains
        /// "Host" with the line that follows it, which is expected to carry "Name". Returns an
        /// empty sequence when fewer than three lines were captured, or when the tool ran and
        /// exited with a code other than SUCCESS; output from a run that itself failed is still
        /// parsed.
        /// </summary>
        public static IEnumerable<PS4EnumeratedDevice> EnumerateDevicesOnTargetManager ()
        {
            List<string> lConsoleOutputLines = new List<string>();
            Result<int> lResult = ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                PS4_LIST_DEVICES_IN_TARGET_MANAGER_COMMAND,
                LONG_OPERATION_TIMEOUT_MS,
                lConsoleOutputLines);

            if (lConsoleOutputLines.Count < 3  ||  (lResult.HasSucceeded  &&  lResult.Payload != OrbisToolResults.SUCCESS))
                return Enumerable.Empty<PS4EnumeratedDevice>();

            List<PS4EnumeratedDevice> lDevices = new List<PS4EnumeratedDevice>();

            for (int i = 0;  i < lConsoleOutputLines.Count;  ++i)
            {
                string lDeviceLine = lConsoleOutputLines[i];
                Result<string> lPropertyValue = ExtractPropertyFromLine(lDeviceLine, "Host", ':');
                if (lPropertyValue.HasFailed)
                    continue;

                IPAddress lIpv4Address;
                // A Host value that is not an IP address is traced and the line skipped, so the
                // following line is then examined as a possible Host line.
                if (!IPAddress.TryParse(lPropertyValue.Payload, out lIpv4Address))
                {
                    TraceSink.TraceError(
                        "Encountered enumerated PS4 device with ill-formed IP address '{0}'",
                        lPropertyValue.Payload);
                    continue;
                }

                // The device is added before its name is read, so a missing or empty Name leaves
                // the placeholder in place.
                PS4EnumeratedDevice lDevice = new PS4EnumeratedDevice { IpAddress = lIpv4Address, DeviceName = "<Unnamed Device>" };
                lDevices.Add(lDevice);

                // The line after Host is consumed even when it holds no Name. When Host is on the
                // final line, Math.Min keeps the index in range by rereading that same line.
                lDeviceLine = lConsoleOutputLines[Math.Min(++i, lConsoleOutputLines.Count - 1)];
                Result<string> lDeviceName = ExtractPropertyFromLine(lDeviceLine, "Name", ':');
                if (lDeviceName.HasFailed  ||  string.IsNullOrEmpty(lDeviceName.Payload))
                    continue;

                lDevice.DeviceName = lDeviceName.Payload;
            }

            return lDevices;
        }
        
        /// <summary>
        /// Sends the reboot command and discards the tool's result, so callers get no indication of
        /// success.
        /// </summary>
        public static void Reboot(IPAddress deviceAddress)
        {
            string lArguments = string.Format("{0} {1}", PS4_REBOOT_COMMAND, deviceAddress);

            ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                lArguments);
        }

        /// <summary>
        /// Makes a host folder available to the kit by setting it as the file-serving root. Returns
        /// failure only when the folder does not exist, because the outcome of the fsroot run is
        /// not inspected.
        /// </summary>
        public static VoidResult DeployBinaries(IPAddress deviceAddress, string binaryFolderPath)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));
            G2Debug.AssertHasValue(binaryFolderPath);

            if (!System.IO.Directory.Exists(binaryFolderPath))
                return Result.Failure("Deploying binaries FAILED: The specified binary folder '{0}' does not exist.", binaryFolderPath);

            SetFileServingDirectory(deviceAddress, binaryFolderPath);

            return Result.VoidSuccess();
        }

        /// <summary>
        /// Launches an ELF on the kit with orbis-run, then looks it up in the kit's process list
        /// and returns its PID, parent PID, name and path.
        /// </summary>
        public static Result<PS4ProcessProperties> StartProcess(IPAddress deviceAddress, string executableAbsolutePath, string commandLineArguments)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));
            G2Debug.AssertHasValue(executableAbsolutePath);
            G2Debug.AssertNotNull(commandLineArguments);

            // Mespector has problems with Windows path formats
            executableAbsolutePath = executableAbsolutePath.Replace('\\', '/');

            // Existence is checked on the slash-normalized path; Windows file APIs accept forward
            // slashes.
            if (!System.IO.File.Exists(executableAbsolutePath))
                return Result.Failure("Starting process FAILED: The specified executable file '{0}' does not exist", executableAbsolutePath);

            List<string> lConsoleOutputLines = new List<string>(8);
            StringBuilder lErrorMessage = new StringBuilder();

            // The executable path is quoted so folders with spaces stay one argument;
            // commandLineArguments is appended as given, after it.
            string lArguments = string.Format(
                "/target:{0} /spawn /noDisconnect /elf \"{1}\" {2}",
                deviceAddress,
                executableAbsolutePath,
                commandLineArguments);

            Result<int> lResult = ConsoleProcessRunner.RunBlocking(
                PS4_ORBISRUN_PATH,
                lArguments,
                LONG_OPERATION_TIMEOUT_MS,
                lConsoleOutputLines,
                IndicatesOperationError,
                lErrorMessage);

            // Only an exit code of FAILURE counts as a failed launch here; a run of the tool that
            // failed outright falls through to the process lookup.
            if (lResult.HasSucceeded  &&  lResult.Payload == OrbisToolResults.FAILURE)
                return Result.Failure("Starting process FAILED: {0}", lErrorMessage);

            Result<IEnumerable<PS4ProcessProperties>> lResult2 = GetRunningProcesses(deviceAddress);
            if (lResult2.HasFailed)
                return Result.Failure("Starting process FAILED: {0}", lResult.HasFailed ? lResult.Information : lResult2.Information);

            // Matching is a case-insensitive substring test against paths that GetRunningProcesses
            // has already converted to forward slashes, so both sides use the same separator. If
            // several processes match, the first one listed is returned.
            PS4ProcessProperties lLaunchedProcess = lResult2.Payload.FirstOrDefault(properties => properties.Path.Contains(executableAbsolutePath, StringComparison.InvariantCultureIgnoreCase));

            if (lLaunchedProcess == null)
                return Result.Failure("Starting process FAILED: The process '{0}' was launched successfully but did not appear among the running processes.", executableAbsolutePath);

            return Result.Success(lLaunchedProcess);
        }

        /// <summary>
        /// Fetches a fresh process list and reports whether it contains the given entry, using the
        /// sequence's Contains and therefore the equality that PS4ProcessProperties defines.
        /// </summary>
        public static Result<bool> IsProcessRunning(IPAddress deviceAddress, PS4ProcessProperties processProperties)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));
            G2Debug.AssertNotNull(processProperties);

            Result<IEnumerable<PS4ProcessProperties>> lResult = GetRunningProcesses(deviceAddress);
            if (!lResult.HasSucceeded)
                return Result.Failure(lResult.Information);

            return Result.Success(lResult.Payload.Contains(processProperties));
        }

        /// <summary>
        /// Parses plist output into PS4ProcessProperties, expecting each process as four
        /// consecutive lines giving PID, PPID, Name and Path.
        /// </summary>
        public static Result<IEnumerable<PS4ProcessProperties>> GetRunningProcesses(IPAddress deviceAddress)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));

            List<string> lConsoleOutputLines = new List<string>(8);
            StringBuilder lProcessRetrievalError = new StringBuilder();

            string lArguments = string.Format("{0} {1}", PS4_LIST_PROCESSES_COMMAND, deviceAddress);

            // Invoke console tool to retrieve processes
            Result<int> lConsoleToolResult = ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                lArguments,
                ORBISTOOL_STANDARD_OPERATION_TIMEOUT_MS,
                lConsoleOutputLines,
                IndicatesOperationError,
                lProcessRetrievalError);

            // A failed tool run and a FAILURE exit code are reported separately; the second
            // carries whatever RunBlocking wrote into the error builder.
            if (lConsoleToolResult.HasFailed)
                return Result.Failure("Getting running processes FAILED: {0}", lConsoleToolResult.Information);

            if (lConsoleToolResult.Payload == OrbisToolResults.FAILURE)
                return Result.Failure("Getting running processes FAILED: {0}", lProcessRetrievalError);

            List<PS4ProcessProperties> lProcesses = new List<PS4ProcessProperties>();

            // Order matters because of substring matching: "PID" also matches a "PPID" line, so
            // only the fixed sequence tells the two apart.
            string[] lPropertyNames =
            {
                "PID",
                "PPID",
                "Name",
                "Path"
            };
            string[] lPropertyValues = new string[lPropertyNames.Length];

            // Properties must appear in exactly that order and form one message block
            for (int iLine = 0; iLine < lConsoleOutputLines.Count; ++iLine)
            {
                // Each matched property advances iLine, so the next property is read from the next
                // line. A line without PID just ends this attempt, but once PID has matched, any
                // missing later property fails the whole call. After a full block, the outer
                // ++iLine moves one more line before the next PID search.
                for (int iProperty = 0; iProperty < lPropertyNames.Length; ++iProperty)
                {
                    // Math.Min keeps a block cut off at the end of the output from indexing past
                    // the list. The last line is reread, and in the usual case it does not name
                    // the expected property, so the call fails.
                    string lOutputLine = lConsoleOutputLines[Math.Min(iLine, lConsoleOutputLines.Count - 1)];
                    string lPropertyName = lPropertyNames[iProperty];
                    Result<string> lResult = ExtractPropertyFromLine(lOutputLine, lPropertyName, ':');
                    if (lResult.HasFailed)
                    {
                        if (iProperty == 0)
                            break;

                        return Result.Failure("Getting running processes FAILED: The output format of '{0} {1}' has changed. The output parser needs to be updated.", PS4_ORBISCTRL_PATH, lArguments);
                    }

                    lPropertyValues[iProperty] = lResult.Payload;
                    ++iLine;
                }

                // True only after all four properties of the current block were read. The values
                // are reset afterwards so a partial block cannot mix with the next one.
                if (lPropertyValues.All(LinqUtil.IsNotNull))
                {
                    try
                    {
                        // PID and PPID are parsed as hexadecimal, so "4A" gives 74; a non-hex
                        // value throws and is reported as a changed output format. Path gets
                        // forward slashes so that StartProcess can match it.
                        lProcesses.Add(new PS4ProcessProperties
                                                    {
                                                        PID = Convert.ToInt32(lPropertyValues[0], 16),
                                                        PPID = Convert.ToInt32(lPropertyValues[1], 16),
                                                        Name = lPropertyValues[2],
                                                        Path = lPropertyValues[3].Replace('\\', '/')
                                                    }
                            );
                    }
                    catch (Exception)
                    {
                        return Result.Failure("Getting running processes FAILED: The output format of '{0} {1}' has changed. The output parser needs to be updated.", PS4_ORBISCTRL_PATH, lArguments);
                    }

                    for (int i = 0;  i < lPropertyValues.Length;  ++i)
                        lPropertyValues[i] = null;
                }
            }

            return Result.Success<IEnumerable<PS4ProcessProperties>>(lProcesses);
        }

        /// <summary>
        /// Kills a process by PID with pkill. Success requires an exit code other than FAILURE and
        /// an empty error builder; otherwise the builder's text becomes the failure message, and
        /// that text may be empty.
        /// </summary>
        public static VoidResult TerminateProcess (IPAddress deviceAddress, PS4ProcessProperties processToKill)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));
            G2Debug.AssertNotNull(processToKill);

            List<string> lConsoleOutputLines = new List<string>();
            StringBuilder lErrorMessage = new StringBuilder();

            string lArguments = string.Format("{0} {1} {2}", PS4_KILL_PROCESS_COMMAND, processToKill.PID, deviceAddress);

            Result<int> lResult = ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                lArguments,
                lConsoleOutputLines,
                IndicatesOperationError,
                lErrorMessage);

            if (lResult.Payload != OrbisToolResults.FAILURE  &&  lErrorMessage.Length <= 0)
                return Result.VoidSuccess();

            return Result.Failure("{0}", lErrorMessage);
        }

        /// <summary>
        /// Reads the development and game LAN addresses and subnet masks from orbis-ctrl info
        /// output and builds a NetworkSettings with two adapters from them.
        /// </summary>
        public static Result<NetworkSettings> RetrieveNetworkSettings(PS4EnumeratedDevice device)
        {
            List<string> lConsoleOutputLines = new List<string>(20);
            StringBuilder lQueryError = new StringBuilder();

            string lArguments = string.Format("{0} {1}", PS4_NETWORK_CONFIG_COMMAND, device.IpAddress);

            Result<int> lConsoleToolResult = ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                lArguments,
                ORBISTOOL_STANDARD_OPERATION_TIMEOUT_MS,
                lConsoleOutputLines,
                IndicatesOperationError,
                lQueryError);

            if (lConsoleToolResult.HasFailed)
                return Result.Failure("Retrieving network settings FAILED: {0}", lConsoleToolResult.Information);

            if (lConsoleToolResult.Payload == OrbisToolResults.FAILURE)
                return Result.Failure("Retrieving network settings FAILED: {0}", lQueryError);

            // Each line is tested against these names in order and assigned to the first one found
            // in the line's name part. The leading space in " SubnetMask" keeps a
            // "GameLanSubnetMask" line from matching it, since there the word follows "Lan" rather
            // than a space. A later line for the same property overwrites an earlier one.
            string[] lPropertyNames =
            {
                "HostName",
                " SubnetMask",
                "GameLanIpAddress",
                "GameLanSubnetMask"
            };

            IPAddress[] lPropertyValues = new IPAddress[lPropertyNames.Length];

            foreach (string lLine in lConsoleOutputLines)
            {
                for (int iProperty = 0; iProperty < lPropertyNames.Length; ++iProperty)
                {
                    string lPropertyName = lPropertyNames[iProperty];
                    Result<string> lResult = ExtractPropertyFromLine(lLine, lPropertyName, ':');
                    if (lResult.HasSucceeded)
                    {
                        IPAddress lPropertyValue;
                        // A value that is not an IP address fails the whole call, HostName
                        // included. Properties never seen stay null and are passed on to the
                        // adapters, and IsValid then decides the outcome.
                        if (IPAddress.TryParse(lResult.Payload, out lPropertyValue))
                        {
                            lPropertyValues[iProperty] = lPropertyValue;
                            break;
                        }
                        else
                        {
                            return Result.Failure("Retrieving network settings FAILED: Encountered ill-formed IP address '{0}' for property '{1}'", lResult.Payload, lPropertyName);
                        }
                    }
                }
            }

            // The first two values form the development adapter and the last two the game adapter;
            // the fourth constructor argument is passed as null for both.
            NetworkSettings lResultSettings = new NetworkSettings(
                new NetworkSettings.Adapter[]
                {
                    new NetworkSettings.Adapter(
                        NetworkSettings.Adapter.Type.DEVELOPMENT,
                        lPropertyValues[0],
                        lPropertyValues[1],
                        null),
                    new NetworkSettings.Adapter(
                        NetworkSettings.Adapter.Type.GAME,
                        lPropertyValues[2],
                        lPropertyValues[3],
                        null)
                });

            if (!lResultSettings.IsValid())
                return Result.Failure("Retrieving network settings FAILED: No valid network adapter information was returned.");

            return Result.Success(lResultSettings);
        }

        /// <summary>
        /// Points the kit's file-serving root at a host folder via fsroot after converting
        /// backslashes to forward slashes; the tool's result is ignored.
        /// </summary>
        private static void SetFileServingDirectory(IPAddress deviceAddress, string fileServingDirectoryPath)
        {
            G2Debug.Require(NetworkUtil.IsValid(deviceAddress));
            G2Debug.AssertHasValue(fileServingDirectoryPath);

            // Mespector has problems with Windows path formats
            fileServingDirectoryPath = fileServingDirectoryPath.Replace('\\', '/');

            string lArguments = string.Format("{0} \"{1}\" {2}", PS4_SET_FILESERV_COMMAND, fileServingDirectoryPath, deviceAddress);
            ConsoleProcessRunner.RunBlocking(
                PS4_ORBISCTRL_PATH,
                lArguments);
        }

        /// <summary>
        /// Passed to RunBlocking together with a StringBuilder as the test for error output.
        /// </summary>
        private static bool IndicatesOperationError(string output)
        {
            return RETRIEVAL_ERROR_MESSAGES.Any(output.Contains);
        }

        /// <summary>
        /// Returns the trimmed text after the first separator when the text before it contains
        /// propertyName, ignoring case; for example "PID: 4A" with "PID" gives "4A". Because the
        /// test is a substring match, "Name" also accepts a "HostName" line. Fails when the
        /// separator is missing or is the first character, and a separator at the very end yields
        /// an empty string.
        /// </summary>
        private static Result<string> ExtractPropertyFromLine(string line, string propertyName, char separator)
        {
            G2Debug.AssertHasValue(line);
            G2Debug.AssertHasValue(propertyName);

            int lPropertyStart = line.IndexOf(separator);
            if (lPropertyStart <= 0)
                return Result.Failure("Line '{0}' does not contain separator '{1}'.", line, separator);

            string lPropertyNameInLine = line.Substring(0, lPropertyStart);
            if (!lPropertyNameInLine.Contains(propertyName, StringComparison.InvariantCultureIgnoreCase))
                return Result.Failure("Line '{0}' does not contain propertyName '{1}'.", line, propertyName);

            lPropertyStart += 1;
            return Result.Success(lPropertyStart >= line.Length ? string.Empty : line.Substring(lPropertyStart).Trim());
        }

        #endregion
    }
}
