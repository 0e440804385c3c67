namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Builds conversation models from disk or a stream, choosing the model class from the file
    /// extension and, for file loads, from the kind of script folder the file sits in.
    /// </summary>
    public class ConversationModelFactory
    {
        #region FileExtensions definition
        /// <summary>
        /// One extension per conversation type; lookups lower-case both sides, so ".SWEETDIALOG"
        /// also maps to Conversation.
        /// </summary>
        private static readonly Dictionary<ConversationModel.ConversationTypeEnum, string> fileExtensions = new Dictionary<ConversationModel.ConversationTypeEnum, string>()
        {
            { ConversationModel.ConversationTypeEnum.Conversation, ".sweetDialog" },
            { ConversationModel.ConversationTypeEnum.MenuText, ".sweetMenuText" }
        };

        public static Dictionary<ConversationModel.ConversationTypeEnum, string> FileExtensions
        {
            get
            {
                return fileExtensions;
            }
        }
        #endregion

        /// <summary>
        /// Returns the type of conversation model suggested by the file
        /// extension in <paramref name="path"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Extension unrecognized</exception>
        public static Tuple<ConversationModel.ConversationTypeEnum, string> GetTypeAndNameFromFilename(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // Lower-cased so the match ignores case; a path with no extension gives an empty
            // string and ends in the exception below.
            string fileExtensionLowerCase = Path.GetExtension(path).ToLowerInvariant();

            // Search the dictionary for a match with the extension
            var matchedExtensions = from pair in FileExtensions
                                    where fileExtensionLowerCase == pair.Value.ToLowerInvariant()
                                    select pair;
            if (!matchedExtensions.Any())
            {
                // We don't recognise the extension provided
                throw new InvalidOperationException(
                    String.Format(
                        "No conversation type known for file extension '{0}'",
                        Path.GetExtension(path)));
            }

            // they should all be the same so just take the first
            var conversationType = matchedExtensions.First().Key;

            return new Tuple<ConversationModel.ConversationTypeEnum, string>(
                    conversationType, name);
        }

        /// <summary>
        /// Loads a conversation model from a file
        /// </summary>
        /// <param name="fileName">Absolute path to the file to open</param>
        /// <param name="issues">List to add load issues to</param>
        /// <param name="name">Name of the conversation to load</param>
        /// <param name="script">Script which owns this model. Can be null.</param>
        /// <param name="type">
        /// Conversation type - you must call one of the overloads that doesn't
        /// take this parameter to have this figured out from the file extension.
        /// </param>
        /// <returns>Loads a model from the file, or null if errors occurred</returns>
        public static ConversationModel LoadFromFile(string fileName, string name, ScriptModel script,
            ConversationModel.ConversationTypeEnum type, ErrorList issues)
        {
            RENNOTIX.Tools.Base.G2Debug.Assert(Path.IsPathRooted(fileName), "Path must be absolute");
            // Only checked when a script is given, since the script is allowed to be null.
            RENNOTIX.Tools.Base.G2Debug.Assert(
                script == null || fileName.StartsWith(script.RootDataPath),
                "Conversation is not in the right place, must be under the script's data hierarchy"
            );

            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open,
                    FileAccess.Read, FileShare.Read))
                {
                    string subfolder = null;
                    Folder scriptFolder = null;
                    if (script != null)
                    {
                        // The trailing separator keeps a folder such as "conversationsOld" from
                        // matching the prefix, and turns the real folder into the logical
                        // "\conversations\" root the script lookup expects.
                        string conversationsFolderPath = script.ConversationsFolderPath + "\\";
                        subfolder = (PathUtil.GetDirectoryNameFast(fileName) + "\\")
                                .Replace(conversationsFolderPath, "\\conversations\\").TrimEnd('\\');

                        scriptFolder = script.GetFolderByLogicalPath(subfolder);
                    }
                    Type interfaceType = null;
                    // Files under a template folder load as template models; files under a target
                    // folder load as target models only when the template claims this conversation
                    // by name; anything else stays a plain model.
                    if (scriptFolder is TemplateFolder)
                    {
                        interfaceType = typeof(ITemplateItem);
                    }
                    else if (scriptFolder is TemplateTargetFolder)
                    {
                        TemplateTargetFolder targetFolder = (TemplateTargetFolder)scriptFolder;
                        TemplateTargetRootFolder trootFolder = script.GetTemplateTargetRootFolder(targetFolder);
                        if (script.GetTemplate(targetFolder).IsConversationATargetOfThisTemplate(
                            script, trootFolder ,name))
                        {
                            interfaceType = typeof(ITemplateTargetItem);
                        }
                    }

                    var model = ConversationModelFactory.LoadFromStream(fs,
                            name, type, issues, interfaceType);

                    // Tie the conversation back ot the script it loaded from
                    if (model != null)
                    {
                        if (script != null)
                        {
                            model.Subfolder = subfolder;
                            model.ParentScript = script;
                        }

                        // Stored as a normalized full path so later comparisons do not depend on
                        // how the caller spelled it.
                        model.FullPath = Path.GetFullPath(fileName);
                    }

                    return model;
                }
            }
            catch (IOException e)
            {
                // Only IO failures are caught here; parse and version failures are already turned
                // into issues and a null model inside LoadFromStream.
                issues.Add("An error occurred when loading the conversation: " + fileName +
                    Environment.NewLine + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Loads a conversation model from an XML stream
        /// </summary>
        /// <param name="stream">The stream containing the model's XML</param>
        /// <param name="filePath">The file name and path of the model</param>
        /// <param name="issues">List to add load issues to</param>
        /// <param name="repairEmptySoundTag">If set to true (which is the default) empty sound file references will be set to contain the word "NONE"</param>
        /// <returns>Loads a model from the file, or null if errors occurred</returns>
        public static ConversationModel LoadFromStream(Stream stream, string filePath, ErrorList issues, bool repairEmptySoundTag = true)
        {
            // Throws InvalidOperationException for an unknown extension; this overload does not
            // catch it, unlike the one it calls.
            Tuple<ConversationModel.ConversationTypeEnum, string> typeAndName = GetTypeAndNameFromFilename(filePath);
            ConversationModel.ConversationTypeEnum type = typeAndName.Item1;
            string name = typeAndName.Item2;

            // A null interface type always yields a plain ConversationModel, never a template or
            // target model.
            return LoadFromStream(stream, name, type, issues, null, repairEmptySoundTag);
        }

        /// <summary>
        /// Loads a conversation model from an XML stream
        /// </summary>
        /// <param name="stream">The stream containing the model's XML</param>
        /// <param name="name">File name (without path) of the model to be loaded</param>
        /// <param name="issues">List to add load issues to</param>
        /// <param name="templateOrTargetType">null to construct normal ConversationModels, or the interface type to use template or targetprofile models, for example use typeof(ITemplateItem) or typeof(ITemplateTargetItem)</param>
        /// <param name="repairEmptySoundTag">If set to true (which is the default) empty sound file references will be set to contain the word "NONE"</param>
        /// <returns>Loads a model from the file, or null if errors occurred</returns>
        public static ConversationModel LoadFromStream(Stream stream, string name,
            ConversationModel.ConversationTypeEnum type, ErrorList issues, Type templateOrTargetType = null, 
            bool repairEmptySoundTag = true)
        {
            try
            {
                var document = XDocument.Load(stream);
                // Any templateOrTargetType other than the two known interfaces falls through to a
                // plain model.
                ConversationModel model;
                if (templateOrTargetType == typeof(ITemplateItem))
                {
                    model = new TemplateConversationModel(name, type, document, issues, repairEmptySoundTag);
                }
                else if (templateOrTargetType == typeof(ITemplateTargetItem))
                {
                    model = new TemplateTargetConversationModel(name, type, document, issues, repairEmptySoundTag);
                }
                else
                {
                    model = new ConversationModel(name, type, document, issues, repairEmptySoundTag);
                }

                // Files without their own tag name take the file name, so TagName is never null or
                // empty after a successful load.
                if (string.IsNullOrEmpty(model.TagName))
                {
                    model.TagName = name;
                }

                return model;
            }
            catch (Utilities.XmlModelVersionTooNewException e)
            {
                issues.Add("The conversation's XML model version is too new: " + name
                    + Environment.NewLine + e.Message);
                return null;
            }
            catch (XmlException e)
            {
                issues.Add("Unable to load conversation from " + name
                    + ":\n\t" + e.Message);
                return null;
            }
            catch (InvalidOperationException e)
            {
                // Also covers an unknown type from the constructors; ToString keeps the stack
                // trace, unlike the message-only cases.
                issues.Add("An error occurred when loading the conversation: " + name +
                    Environment.NewLine + e.ToString());
                return null;
            }
            catch (InvalidDataException e)
            {
                issues.Add("Unable to parse XML when loading the conversation: " + name +
                    Environment.NewLine + e.Message);
                return null;
            }
        }
    }
}
