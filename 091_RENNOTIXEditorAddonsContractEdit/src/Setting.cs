using System;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Addons.ContractEditor
{
    /// <summary>
    /// Application setting that holds the information about the editor with which a Z contract is
    /// supposed to be opened, read, edited and saved.
    /// </summary>
    /// <seealso cref="System.IEquatable{RENNOTIX.Editor.Addons.ContractEditor.Setting}" />
    public class Setting : IEquatable<Setting>
    {
        /// <summary>
        /// Texts of the failures returned by Create, one for each check.
        /// </summary>
        private static class Messages
        {
            private const string EDITOR_ARGS_INVALID = "The arguments you specified for the application to open contracts ";

            public const string EDITOR_EXECUTABLE_NOT_FOUND =
                "The application you specified for opening contracts was not found.";

            /// <summary>
            /// The doubled braces are only literal text here, since this constant is never passed
            /// through string.Format.
            /// </summary>
            public const string EDITOR_ARGS_MISSING_FILE_PLACEHOLDER =
                EDITOR_ARGS_INVALID + "are missing the file placeholder '{{0}}'";

            public const string EDITOR_ARGS_INVALID_FORMAT =
                EDITOR_ARGS_INVALID + "do are invalid. Check for unmatched braces.";
        }

        /// <summary>
        /// Composite format indices: GenerateArgumentString fills {0} with the file path, {1} with
        /// the line and {2} with the position.
        /// </summary>
        private const string FILE_PLACEHOLDER = "{0}";
        private const string LINE_PLACEHOLDER = "{1}";
        private const string POSITION_PLACEHOLDER = "{2}";

        /// <summary>
        /// Initialized before FALLBACK_PATH and FALLBACK_ARGS in text order, which is fine because
        /// both are constants and inlined at compile time.
        /// </summary>
        public static readonly Setting FALLBACK_SETTING = new Setting
        {
            ExecutablePath = FALLBACK_PATH,
            ArgumentFormat = FALLBACK_ARGS
        };

        /// <summary>
        /// Gets the fallback path to the application that is used to open contract files.
        /// </summary>
        /// <value>The fallback path.</value>
        private const string FALLBACK_PATH = "notepad.exe";

        /// <summary>
        /// Gets the fallback arguments that are formatted with the path to the contract that should
        /// be opened.
        /// </summary>
        /// <value>The fallback arguments.</value>
        private const string FALLBACK_ARGS = FILE_PLACEHOLDER;

        /// <summary>
        /// Initializes a new instance of the <see cref="Setting"/> class with the un-editable
        /// fallback arguments for opening Z contracts.
        /// </summary>
        public Setting()
        {
            // A setting built with the parameterless constructor skips Create's checks and always
            // starts from the fallback editor and arguments.
            ExecutablePath = FALLBACK_PATH;
            ArgumentFormat = FALLBACK_ARGS;
        }

        /// <summary>
        /// Creates a new <see cref="Setting" /> object with the specified executable path and the
        /// arguments that must be used to open Z contracts with. This creation method performs
        /// validation on the specified values. If the resulting setting is not valid, the return
        /// value carries that information.
        /// </summary>
        /// <param name="executablePath">The path to the application to open Z contracts with.</param>
        /// <param name="argumentFormat">
        /// The argument for that application that must be passed to it in order to make it open a
        /// Z contract for editing. Note that the argument must have the placeholders already
        /// inserted where applicable. Use the placeholders defined on this class for that such as
        /// <see cref="FILE_PLACEHOLDER" />.
        /// </param>
        /// <returns>A result object with the setting if success or a failure description.</returns>
        public static Result<Setting> Create(string executablePath, string argumentFormat)
        {
            // Reject before the file check so a null or blank path never reaches File.Exists; a
            // missing file fails the same way.
            if (StringUtil.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
            {
                return Result.Failure(Messages.EDITOR_EXECUTABLE_NOT_FOUND);
            }

            // Without the file placeholder the editor would be started without knowing which
            // contract to open.
            if (StringUtil.IsNullOrWhiteSpace(argumentFormat) || !argumentFormat.Contains(FILE_PLACEHOLDER))
            {
                return Result.Failure(Messages.EDITOR_ARGS_MISSING_FILE_PLACEHOLDER);
            }

            // Only a count check: "}{0{" passes it yet still makes string.Format throw a
            // FormatException later.
            var openBraces = argumentFormat.Count(c => c == '{');
            var closingBraces = argumentFormat.Count(c => c == '}');
            if (openBraces != closingBraces)
            {
                return Result.Failure(Messages.EDITOR_ARGS_INVALID_FORMAT);
            }

            // Assigned straight to the result type, which relies on an implicit conversion from
            // Setting to Result<Setting>.
            return new Setting
            {
                ExecutablePath = executablePath,
                ArgumentFormat = argumentFormat
            };
        }

        /// <summary>
        /// Gets the path of the application that contracts should be opened with. The actual
        /// contract is handed down as argument string through
        /// <see cref="System.Diagnostics.Process.StartInfo" />.
        /// </summary>
        /// <value>The path to the executable.</value>
        public string ExecutablePath { get; set; }

        /// <summary>
        /// Gets the argument that must be passed to the executable at <see cref="ExecutablePath" />
        /// for it to open a contract. The contract at the supplied path is inserted in place of the
        /// <see cref="FILE_PLACEHOLDER" />. The composition of these two values must then be passed
        /// on to the executable as argument.
        /// </summary>
        /// <value>The argument that is passed to the executable.</value>
        public string ArgumentFormat { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="Setting"/> is equal to the current settings
        /// object.
        /// </summary>
        /// <param name="other">The other object to check for equality.</param>
        /// <returns>
        /// <c>true</c> if the specified object has the same executable path and arguments,
        /// <c>false</c> otherwise.
        /// </returns>
        public bool Equals(Setting other)
        {
            // Plain ordinal comparison, so paths differing only in case or slash style count as
            // different settings.
            return other != null &&
                   this.ExecutablePath == other.ExecutablePath &&
                   this.ArgumentFormat == other.ArgumentFormat;
        }

        /// <summary>
        /// Generates the argument that is passed to the application in the contract editor by
        /// replacing the placeholders with their corresponding values.
        /// </summary>
        /// <param name="placeHolderString">
        /// The placeholder string, i.e. the argument format that is provided by the user in the
        /// preferences.
        /// </param>
        /// <param name="filePathAbsolute">The file path of the contract to edit.</param>
        /// <param name="lineNumber">The line number to open the editor at.</param>
        /// <param name="position">The caret position where in the opened line to open the editor.</param>
        /// <returns>The argument string that is finally passed to the editor application.</returns>
        public static string GenerateArgumentString(
            string placeHolderString,
            string filePathAbsolute,
            int lineNumber,
            int position)
        {
            // Throws FormatException for a format index above 2 or malformed braces, and
            // ArgumentNullException for a null format.
            return string.Format(placeHolderString, filePathAbsolute, lineNumber, position);
        }
    }
}
