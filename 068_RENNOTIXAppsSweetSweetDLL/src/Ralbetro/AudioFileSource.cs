/*
 * Exposes the Language and AudioFile child elements of an AudioFileSource XML element as string
 * properties. A new source gets a fresh root element, a ShortID attribute and both child elements.
 * A loaded source only looks up children that already exist.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [DebuggerDisplay("{Name}, {Id}")]
    [RalbetroXmlItem("AudioFileSource")]
    public class AudioFileSource : RalbetroNamedItem
    {
        private readonly XElement languageElement;
        private readonly XElement audioFileElement;

        public string Language
        {
            get { return languageElement.Value; }
            set
            {
                // The value is written only when it differs, so assigning the same text leaves the
                // element untouched.
                if (value != languageElement.Value)
                {
                    languageElement.Value = value;
                }
            }
        }

        public string AudioFile
        {
            get { return audioFileElement.Value; }
            set
            {
                if (value != audioFileElement.Value)
                {
                    audioFileElement.Value = value;
                }
            }
        }

        public AudioFileSource(string name)
        {
            CreateRootElement(name);
            LocalRootElement.SetAttributeValue("ShortID", ShortId);
            languageElement = EnsureElement(LocalRootElement, "Language");
            audioFileElement = EnsureElement(LocalRootElement, "AudioFile");
        }

        public AudioFileSource(XElement audioFileSourceElement) : base(audioFileSourceElement)
        {
            // Unlike the name constructor, these lookups do not create Language or AudioFile when
            // the loaded element lacks them.
            languageElement = LocalRootElement.Element("Language");
            audioFileElement = LocalRootElement.Element("AudioFile");
        }
    }
}
