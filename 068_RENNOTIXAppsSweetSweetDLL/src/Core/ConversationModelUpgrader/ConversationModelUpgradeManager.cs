/*
 * Brings a conversation's XML element up to the current format version by passing it through a
 * fixed chain of upgraders, each of which changes the XML only when the element's Version
 * attribute equals the one version it handles. The static constructor links the steps in ascending
 * order, and Upgrade walks that chain from the head. Every link writes its result back into the
 * Version attribute before the next link reads it, so one call can carry a version-0 element
 * through every step to version 7. The chain order is therefore essential: a step placed before
 * its predecessor would see the wrong version and pass the element through untouched.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModelUpgrader
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;
    using RENNOTIX.Tools.Trace;
    
    public static class ConversationModelUpgradeManager
    {
        /// <summary>
        /// Head of the chain, which is the version-0 step; every later step is reached through
        /// Successor.
        /// </summary>
        private static readonly ConversationModelUpgrader upgraderChain;

        static ConversationModelUpgradeManager()
        {
            // The chain is built back to front so that the 00 upgrader ends up at the head; the 06
            // upgrader gets a null successor, which is what stops the loop in Upgrade.
            ConversationModelUpgrader lastInChain = new ConversationModelVersion06Upgrader(null);
            lastInChain = new ConversationModelVersion05Upgrader(lastInChain);
            lastInChain = new ConversationModelVersion04Upgrader(lastInChain);
            lastInChain = new ConversationModelVersion03Upgrader(lastInChain);
            lastInChain = new ConversationModelVersion02Upgrader(lastInChain);
            lastInChain = new ConversationModelVersion01Upgrader(lastInChain);
            lastInChain = new ConversationModelVersion00Upgrader(lastInChain);
            upgraderChain = lastInChain;
        }

        public static int Upgrade(XElement conversationElement, string name,
            ConversationModel.ConversationTypeEnum type)
        {
            // Every link runs regardless of the element's version, and links that don't match
            // return the version unchanged; e.g. Version="4" passes 00–03 as 4, becomes 5 at 04, 6
            // at 05 and 7 at 06, so the call returns 7.
            ConversationModelUpgrader current = upgraderChain;
            int versionNumber = 0;
            while (current != null)
            {
                versionNumber = current.Upgrade(conversationElement, name, type);
                current = current.Successor;
            }

            return versionNumber;
        }
    }

    /// <summary>
    /// Base for one version step: Upgrade handles reading and writing the Version attribute, and
    /// the subclass's OnUpgrade does the XML change for its own version only.
    /// </summary>
    abstract class ConversationModelUpgrader
    {
        /// <summary>
        /// Receives the version currently stored on the element and must return the version after
        /// this step, or the same value when the step doesn't apply.
        /// </summary>
        public abstract int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type);

        public ConversationModelUpgrader(ConversationModelUpgrader successor)
        {
            Successor = successor;
        }

        /// <summary>
        /// Upgrades the version number if necessary and does the upgrade machine work.
        /// </summary>
        public int Upgrade(XElement conversationElement, string name,
            ConversationModel.ConversationTypeEnum type)
        {
            // A missing Version attribute counts as 0, so unversioned files start at the very
            // first step.
            int versionNumber = 0;

            if (conversationElement.Attribute("Version") != null)
            {
                bool parsed = Int32.TryParse(conversationElement.Attribute("Version").Value, out versionNumber);
                if (!parsed)
                {
                    // A Version value that isn't an integer stops the whole upgrade before this
                    // step has changed anything.
                    throw new InvalidDataException("Unable to parse version number");
                }
            }

            int newVersion = OnUpgrade(conversationElement, versionNumber, name, type);

            // Written back even when unchanged, because the next link reads its starting version
            // from this attribute, not from the returned value.
            conversationElement.SetAttributeValue("Version", newVersion);

            return newVersion;
        }

        /// <summary>
        /// Null marks the last link; it is fixed at construction.
        /// </summary>
        public ConversationModelUpgrader Successor
        {
            get; private set;
        }
    }

    class ConversationModelVersion00Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion00Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Makes no structural change and only stamps a version-0 (or unversioned) element as
            // version 1.
            if (currentVersion == 0)
            {
                return 1;
            }

            return currentVersion;
        }
    }

    class ConversationModelVersion01Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion01Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from 1 to 2 - Ralbetro version 101:
            // The type of actor-mixer container was added for all .sweetdialog files
            if (currentVersion == 1)
            {
                XElement containerTypeElem = conversationElement.Element("RalbetroActorMixerContainerType");
                // The element is added only when it is absent and only for Conversation files;
                // MenuText files get the version bump without it.
                if (containerTypeElem == null && type == ConversationModel.ConversationTypeEnum.Conversation)
                {
                    TraceSink.TraceWarning("sweet", "No container type node found for conversation " +
                        (name ?? "<unnamed>") + ", defaulting to " + ContainerType.RandomContainer);

                    // SetElementValue creates the child element, whose text is the enum value's
                    // name.
                    conversationElement.SetElementValue(
                        "RalbetroActorMixerContainerType",
                        ContainerType.RandomContainer.ToString());
                }

                // Returns 2 whether or not the element had to be added, so an element that already
                // had a container type is still moved on.
                return 2;
            }

            return currentVersion;
        }
    }

    class ConversationModelVersion02Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion02Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from version 2 to 3:
            // LoganPath is a GUID now (not a relative path)
            // LoganPath was removed from script files
            if (currentVersion == 2)
            {
                XAttribute loganFolderAttr = conversationElement.Attribute("LoganFolder");
                if (loganFolderAttr != null)
                {
                    // The LoganFolder attribute is dropped outright in this version.
                    loganFolderAttr.Remove();
                }
                foreach (XElement node in conversationElement.Elements())
                {
                    // it doesn't really matter what type of node it is at this point, LoganPath will only exist in .sweetMenuText files
                    foreach (XElement customColElem in node.Elements("CustomColumn"))
                    {
                        if (customColElem.Attribute("name").Value == "LoganPath")
                        {
                            if (type == ConversationModel.ConversationTypeEnum.MenuText)
                            {
                                // We unfortunately don't have access to the full logan path, translate it to an id
                                string uniqueId = Path.GetFileNameWithoutExtension(customColElem.Value);
                                node.Add(new XElement("UniqueHumanReadableId", uniqueId));
                            }
                            // The column is removed for every file type, but only MenuText files
                            // get a UniqueHumanReadableId in its place.
                            customColElem.Remove();
                        }
                    }
                }
                return 3;
            }
            return currentVersion;
        }
    }

    class ConversationModelVersion03Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion03Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from 3 to 4:
            // SoundFile and IsModifed were removed from DialogItem
            if (currentVersion == 3)
            {
                // Only direct DialogItem children of the conversation element are cleaned.
                foreach (var node in conversationElement.Elements("DialogItem"))
                {
                    // ToList takes a snapshot first so that removing children doesn't disturb the
                    // enumeration.
                    foreach (var child in node.Elements("SoundFile").ToList())
                    {
                        child.Remove();
                    }
                    foreach (var child in node.Elements("IsModifed").ToList())
                    {
                        child.Remove();
                    }
                }
                return 4;
            }
            return currentVersion;
        }
    }

    class ConversationModelVersion04Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion04Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from 4 to 5:
            // SoundDefinitionOverridesParent: Add false to all .sweetDialog files
            if (currentVersion == 4)
            {
                // Only Conversation files get the element, with the text "false"; SetElementValue
                // overwrites any existing value.
                if (type == ConversationModel.ConversationTypeEnum.Conversation)
                {
                    conversationElement.SetElementValue(
                        "SoundDefinitionOverridesParent",
                        "false");
                }
                return 5;
            }
            return currentVersion;
        }
    }

    class ConversationModelVersion05Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion05Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from 5 to 6:
            // SoundDefinitionOverridesParent: remove
            if (currentVersion == 5)
            {
                if (type == ConversationModel.ConversationTypeEnum.Conversation)
                {
                    // Removes the element that the 4-to-5 step added to Conversation files.
                    XElement node = conversationElement.Element("SoundDefinitionOverridesParent");
                    node.Remove();
                }
                return 6;
            }
            return currentVersion;
        }
    }

    class ConversationModelVersion06Upgrader : ConversationModelUpgrader
    {
        public ConversationModelVersion06Upgrader(ConversationModelUpgrader successor)
            : base(successor)
        {
        }

        public override int OnUpgrade(XElement conversationElement, int currentVersion,
            string name, ConversationModel.ConversationTypeEnum type)
        {
            // Upgrade from 6 to 7:
            // Sound Settings: added more child objects and elements
            if (currentVersion == 6)
            {
                // No XML change is made here; the version is only bumped to 7, the last version
                // this chain produces.
                return 7;
            }
            return currentVersion;
        }
    }

}
