/*
 * Models a Sound container whose Type attribute is Voice or SoundFX, and keeps an ActiveSourceList
 * in step with its AudioFileSource children. Adding or removing such a child adds or deletes a
 * matching ActiveSource entry keyed by ID. UpdateWavFileName renames the sources and their entries
 * from a file path. ApplyTemplate replaces this element's PropertyList and ReferenceList with
 * another Sound's, placing them after Comment and ExcludedPlatformList.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [DebuggerDisplay("{Name}, {Id}")]
    [RalbetroXmlItem("Sound")]
    public class Sound : RalbetroContainer
    {
        public enum SoundType { Voice, SoundFX };
        /// <summary>
        /// This holds the cached Type attribute. It is null when a loaded element had none, and
        /// then the property reads and writes the root attribute directly.
        /// </summary>
        private readonly XAttribute rootElementTypeAttribute;
        public SoundType Type
        {
            get
            {
                SoundType type;
                var typeAttribute = rootElementTypeAttribute ?? LocalRootElement.Attribute("Type");
                // The TryParse result is ignored, so a missing or unparsable value leaves type at
                // its default, Voice.
                Enum.TryParse(typeAttribute != null ? typeAttribute.Value : null, out type);
                return type;
            }
            set
            {
                if (rootElementTypeAttribute != null)
                {
                    rootElementTypeAttribute.SetValue(value.ToString());
                }
                else
                {
                    // This creates the attribute, but the cached field stays null, so later reads
                    // look it up on the root again.
                    LocalRootElement.SetAttributeValue("Type", value.ToString());
                }
            }
        }

        public Sound(string name, SoundType type, Guid masterMixerBusId, Guid masterMixerWorkUnitId)
        {
            CreateRootElement(name);
            rootElementTypeAttribute = new XAttribute("Type", type.ToString());
            LocalRootElement.Add(rootElementTypeAttribute);
            SetMasterMixer(masterMixerBusId, masterMixerWorkUnitId);
        }

        public Sound(XElement soundElement) : base(soundElement)
        {
            this.rootElementTypeAttribute = LocalRootElement.Attribute("Type");
        }

        public override ContainerType ContainerType { get { return ContainerType.Sound; } }

        public override void AddChild(RalbetroItem child)
        {
            base.AddChild(child);
            var audioFileSourceChild = child as AudioFileSource;
            if (audioFileSourceChild != null)
            {
                {
                    // The list is created on first use. Each entry links the source by Name and ID
                    // and uses Platform Linked.
                    var activeSourceRootElement = EnsureElement(LocalRootElement, "ActiveSourceList");
                    var activeSourceElement = new XElement("ActiveSource");
                    activeSourceElement.SetAttributeValue("Name", audioFileSourceChild.Name);
                    activeSourceElement.SetAttributeValue("ID", audioFileSourceChild.IdString);
                    activeSourceElement.SetAttributeValue("Platform", "Linked");
                    activeSourceRootElement.Add(activeSourceElement);
                }
            }
        }

        public override void RemoveChild(RalbetroItem child)
        {
            base.RemoveChild(child);
            var audioFileSourceChild = child as AudioFileSource;
            if (audioFileSourceChild != null)
            {
                // Entries are matched by parsing each ID attribute as a Guid and comparing it with
                // the child's Id. Only the first match is removed.
                var activeSourceRootElement = LocalRootElement.Element("ActiveSourceList");
                var activeSourceElement =
                    activeSourceRootElement.Elements("ActiveSource").FirstOrDefault(e => Guid.Parse(e.Attribute("ID").Value) == audioFileSourceChild.Id);

                if (activeSourceElement != null)
                {
                    activeSourceElement.Remove();
                }
            }
        }

        /// <summary>
        /// Properties go first, so the reference step finds the PropertyList already in place and
        /// inserts after it.
        /// </summary>
        public void ApplyTemplate(Sound other)
        {
            OverrideProperties(other);
            OverrideReferences(other);
        }

        private void OverrideProperties(Sound other)
        {
            XElement existingPropElement = LocalRootElement.Element("PropertyList");
            XElement newPropElement = other.LocalRootElement.Element("PropertyList");
            if (existingPropElement != null)
            {
                // When the two lists are deeply equal, nothing changes, including the
                // empty-element cleanup below.
                if (XNode.DeepEquals(newPropElement, existingPropElement))
                {
                    return;
                }

                existingPropElement.Remove();
            }

            // Comment becomes the first child and ExcludedPlatformList follows it, so the copied
            // PropertyList lands third. Since newPropElement still belongs to the template's tree,
            // LINQ to XML inserts a copy. If the template has no PropertyList, null is added,
            // which adds nothing, so the old list is simply dropped.
            var commentRoot = EnsureFirstElement(LocalRootElement, "Comment");
            var excludedPlatformListRoot = EnsureElementAfter(commentRoot, "ExcludedPlatformList");
            excludedPlatformListRoot.AddAfterSelf(newPropElement);

            // Every empty child of the root is removed, which drops placeholder Comment or
            // ExcludedPlatformList elements created above that stayed empty.
            LocalRootElement.Elements().Where(e => e.IsEmpty).Remove();
        }

        private void OverrideReferences(Sound other)
        {
            XElement existingRefElement = LocalRootElement.Element("ReferenceList");
            XElement newRefElement = other.LocalRootElement.Element("ReferenceList");
            if (existingRefElement != null)
            {
                if (XNode.DeepEquals(newRefElement, existingRefElement))
                {
                    return;
                }

                existingRefElement.Remove();
            }

            var commentRoot = EnsureFirstElement(LocalRootElement, "Comment");
            var excludedPlatformListRoot = EnsureElementAfter(commentRoot, "ExcludedPlatformList");
            // A PropertyList is ensured too, so the ReferenceList goes after it. An empty one
            // created here is removed by the cleanup.
            var propListRoot = EnsureElementAfter(excludedPlatformListRoot, "PropertyList");
            propListRoot.AddAfterSelf(newRefElement);

            LocalRootElement.Elements().Where(e => e.IsEmpty).Remove();
        }

        /// <summary>
        /// Every AudioFileSource child is renamed to the file name without its extension and
        /// pointed at the full path. For example, sfx/hit.wav gives the name hit and AudioFile
        /// sfx/hit.wav.
        /// </summary>
        public void UpdateWavFileName(string wavPath)
        {
            var filename = Path.GetFileNameWithoutExtension(wavPath);
            foreach (var child in children.Where(item=>item is AudioFileSource))
            {
                var audioFileSourceChild = child as AudioFileSource;

                audioFileSourceChild.SetNameInternal(filename);
                audioFileSourceChild.AudioFile = wavPath;

                var activeSourceRootElement = LocalRootElement.Element("ActiveSourceList");
                var activeSourceElement =
                    activeSourceRootElement.Elements("ActiveSource").FirstOrDefault(e => Guid.Parse(e.Attribute("ID").Value) == audioFileSourceChild.Id);

                if (activeSourceElement != null)
                {
                    var nameAttribute = activeSourceElement.Attribute("Name");
                    // The entry's Name is rewritten only when the attribute exists and differs, so
                    // entries without a Name are left as they are.
                    if(nameAttribute !=null && nameAttribute.Value != audioFileSourceChild.Name)
                    {
                        activeSourceElement.SetAttributeValue("Name", audioFileSourceChild.Name);
                    }
                }
            }
        }
    }
}
