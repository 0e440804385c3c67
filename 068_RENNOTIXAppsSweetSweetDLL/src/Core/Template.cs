using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// A folder or conversation inside a template root folder.
    /// </summary>
    public interface ITemplateItem : IProjectItem
    {
    }

    /// <summary>
    /// A folder or conversation generated from a template inside a target root folder.
    /// </summary>
    public interface ITemplateTargetItem : IProjectItem
    {
    }

    /// <summary>
    /// A template: a folder tree whose folders and conversations are mirrored into the target
    /// root folders (by logical path), each child name suffixed with the target root's name.
    /// Kept in a template file in the template root folder.
    /// </summary>
    public class Template
    {
        public const string TemplateFileName = "template.sweetTemplate";

        public Template(string templatePath)
        {
            FullPathToTemplateFile = templatePath;
            TargetPaths = new List<string>();
            CharacterClasses = new List<string>();
            if (File.Exists(templatePath))
            {
                var root = XDocument.Load(templatePath).Root;
                TargetPaths = root.Elements("Target").Select(e => e.Value).ToList();
                CharacterClasses = root.Elements("CharacterClass").Select(e => e.Value).ToList();
            }
        }

        public static string MakeTemplatePathFromFolderPath(string folderPath)
        {
            return Path.Combine(folderPath, TemplateFileName);
        }

        public string FullPathToTemplateFile { get; private set; }

        public string FolderPath
        {
            get { return Path.GetDirectoryName(FullPathToTemplateFile); }
        }

        /// <summary>Logical paths of the target root folders.</summary>
        public List<string> TargetPaths { get; private set; }

        public IEnumerable<string> CharacterClasses { get; set; }

        public bool Save()
        {
            try
            {
                new XElement("Template",
                    TargetPaths.Select(p => new XElement("Target", p)),
                    CharacterClasses.Select(c => new XElement("CharacterClass", c))).Save(FullPathToTemplateFile);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public IEnumerable<TemplateTargetRootFolder> GetTargetRootFolders(ScriptModel script)
        {
            return TargetPaths.Select(script.GetFolderByLogicalPath).OfType<TemplateTargetRootFolder>().ToList();
        }

        /// <summary>
        /// Whether a folder named folderName in the target root mirrors a subfolder of this template.
        /// Looks at the template folders on disk, as they may not be loaded yet.
        /// </summary>
        public bool IsFolderATargetOfThisTemplate(ScriptModel script, TemplateTargetRootFolder targetRootFolder, string folderName)
        {
            if (targetRootFolder == null)
            {
                return false;
            }
            return Directory.GetDirectories(FolderPath, "*", SearchOption.AllDirectories)
                .Any(dir => targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(Path.GetFileName(dir)) == folderName);
        }

        public bool IsConversationATargetOfThisTemplate(ScriptModel script, TemplateTargetRootFolder targetRootFolder, string conversationName)
        {
            if (targetRootFolder == null)
            {
                return false;
            }
            return Directory.GetFiles(FolderPath, "*", SearchOption.AllDirectories)
                .Where(file => ConversationModelFactory.FileExtensions.Values.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                .Any(file => targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(Path.GetFileNameWithoutExtension(file)) == conversationName);
        }

        /// <summary>
        /// The items in every target root that mirror the given template folder or conversation.
        /// </summary>
        public IEnumerable<ITemplateTargetItem> FindTargetItems(ScriptModel script, ITemplateItem templateItem)
        {
            var templateConversation = templateItem as ConversationModel;
            var templateFolder = templateConversation != null ? script.GetParentFolder(templateConversation) : (Folder)templateItem;
            var templateChain = script.GetParentFoldersRecursive(templateFolder, true)
                .TakeWhile(f => f is TemplateSubFolder).Reverse().ToList();
            foreach (var targetRoot in GetTargetRootFolders(script))
            {
                Folder current = targetRoot;
                foreach (var templateSub in templateChain)
                {
                    string name = targetRoot.GetChildObjectNameWithFolderSuffixAppended(templateSub.Name);
                    current = script.GetChildFolders(current).FirstOrDefault(f => f.Name == name);
                    if (current == null)
                    {
                        break;
                    }
                }
                if (current != null && templateConversation != null)
                {
                    string name = targetRoot.GetChildObjectNameWithFolderSuffixAppended(templateConversation.Name);
                    var conversation = script.GetChildConversations(current).FirstOrDefault(c => c.Name == name) as ITemplateTargetItem;
                    if (conversation != null)
                    {
                        yield return conversation;
                    }
                }
                else if (current is ITemplateTargetItem)
                {
                    yield return (ITemplateTargetItem)current;
                }
            }
        }
    }

    public abstract class TemplateFolder : Folder, ITemplateItem
    {
        protected TemplateFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }
    }

    public class TemplateRootFolder : TemplateFolder
    {
        public TemplateRootFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }

        /// <summary>Set by the script, which reads the templates before the folders.</summary>
        public Template Template { get; internal set; }
    }

    public class TemplateSubFolder : TemplateFolder
    {
        public TemplateSubFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }

        public IEnumerable<string> ValidCharacterClasses
        {
            get { return validCharacterClasses; }
            set
            {
                validCharacterClasses = value.ToList();
                Save();
            }
        }

        public void RemoveCharacterClass(string characterClass)
        {
            ValidCharacterClasses = validCharacterClasses.Where(c => c != characterClass);
        }
    }

    public abstract class TemplateTargetFolder : Folder, ITemplateTargetItem
    {
        protected TemplateTargetFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }
    }

    public class TemplateTargetRootFolder : TemplateTargetFolder
    {
        public TemplateTargetRootFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }

        public void RemoveCharacterClass(string characterClass)
        {
            ImplementsCharacterClasses = ImplementsCharacterClasses.Where(c => c != characterClass).ToList();
            Save();
        }
    }

    public class TemplateTargetSubFolder : TemplateTargetFolder
    {
        public TemplateTargetSubFolder(string folderPath, ErrorList issues) : base(folderPath, issues)
        {
        }
    }

    /// <summary>
    /// A conversation inside a template; its valid character classes are kept in its file.
    /// </summary>
    public class TemplateConversationModel : ConversationModel, ITemplateItem
    {
        private List<string> validCharacterClasses = new List<string>();

        public TemplateConversationModel(string name, ConversationTypeEnum type) : base(name, type)
        {
        }

        public TemplateConversationModel(string name, ConversationTypeEnum type, XDocument document, ErrorList issues, bool repairEmptySoundTag)
            : base(name, type, document, issues, repairEmptySoundTag)
        {
            validCharacterClasses = document.Root.Elements("ValidCharacterClass").Select(e => e.Value).ToList();
        }

        public IEnumerable<string> ValidCharacterClasses
        {
            get { return validCharacterClasses; }
            set
            {
                validCharacterClasses = value.ToList();
                Modified = true;
            }
        }

        public void RemoveCharacterClass(string characterClass)
        {
            ValidCharacterClasses = validCharacterClasses.Where(c => c != characterClass);
        }

        protected override XElement ToXml()
        {
            var root = base.ToXml();
            root.Add(validCharacterClasses.Select(c => new XElement("ValidCharacterClass", c)));
            return root;
        }
    }

    /// <summary>
    /// A conversation generated from a template conversation in a target folder.
    /// </summary>
    public class TemplateTargetConversationModel : ConversationModel, ITemplateTargetItem
    {
        public TemplateTargetConversationModel(string name, ConversationTypeEnum type) : base(name, type)
        {
        }

        public TemplateTargetConversationModel(string name, ConversationTypeEnum type, XDocument document, ErrorList issues, bool repairEmptySoundTag)
            : base(name, type, document, issues, repairEmptySoundTag)
        {
        }
    }
}
