/*
 * Holds one actor: a name, the character names the actor plays and an optional text-to-speech
 * voice name and rate. The XElement constructor reads the versioned XML form that WriteXml
 * produces and rejects files newer than XmlModelVersion. Clone gives a new Actor whose character
 * list is a separate list holding the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using static RENNOTIX.Apps.Sweet.SweetDLL.Core.Utilities;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class Actor : ICloneable
    {
        /// <summary>
        /// Written as the version attribute by WriteXml and checked against by the XElement
        /// constructor; raising it means adding a migration step for the older numbers.
        /// </summary>
        public const int XmlModelVersion = 1;

        public string Name { get; set; }

        /// <summary>
        /// Created empty by the parameterless constructor, which the XML constructor and Clone both
        /// chain to, so it is never null.
        /// </summary>
        public List<string> Characters { get; private set; }

        public string TextToSpeechVoiceName { get; set; }
        public int TextToSpeechVoiceRate { get; set; }

        public Actor()
        {
            Characters = new List<string>();
        }

        public Actor(XElement xml) : this()
        {
			// A missing version attribute is read as version 0, so it is migrated like any older
			// file.
			int versionNumber = 0;
            if (xml.Attribute("version") != null)
            {
                versionNumber = int.Parse(xml.Attribute("version").Value);
            }

            if (versionNumber > XmlModelVersion)
            {
                throw new XmlModelVersionTooNewException(
                    $"Actor version {versionNumber} is too new (we only know up to version {XmlModelVersion})");
            }

            // MigrateXml receives the element before any field is read, so a migration can rewrite
            // the XML in place and the reads below see the current layout.
            if (versionNumber < XmlModelVersion)
            {
                MigrateXml(xml, versionNumber);
            }

            // The name attribute must be present; XElement.Attribute returns null when it is
            // missing.
            Name = xml.Attribute("name").Value;

            var ttsVoiceNameElement = xml.Element("TextToSpeechVoiceName");
            // The rate is read only inside this branch, so a rate element without a voice name
            // element is ignored and the rate stays 0.
            if (ttsVoiceNameElement != null)
            {
                TextToSpeechVoiceName = ttsVoiceNameElement.Value;

                if (xml.Element("TextToSpeechVoiceRate") != null)
                {
                    TextToSpeechVoiceRate = int.Parse(xml.Element("TextToSpeechVoiceRate").Value);
                }
            }

            // Each Character element must carry a name attribute; names are added in document
            // order and duplicates are kept.
            foreach (var element in xml.Elements("Character").Select(element => element.Attribute("name").Value))
            {
                Characters.Add(element);
            }
        }

        private void MigrateXml(XElement xml, int currentVersion)
        {
        }

        /// <summary>
        /// The caller must have an element open on the writer, because the attributes are written
        /// first and must come before any child element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("version", XmlModelVersion.ToString());
            writer.WriteAttributeString("name", Name);

            // The rate is written only together with a voice name, matching the reader, so a rate
            // set without a voice name is lost on a save and reload.
            if (TextToSpeechVoiceName != null)
            {
                writer.WriteElementString("TextToSpeechVoiceName", TextToSpeechVoiceName);
                writer.WriteElementString("TextToSpeechVoiceRate", TextToSpeechVoiceRate.ToString());
            }

            foreach (var character in Characters)
            {
                writer.WriteStartElement("Character");
                writer.WriteAttributeString("name", character);
                writer.WriteEndElement();
            }
        }

        public object Clone()
        {
            var newActor = new Actor
            {
                Name = Name,
                TextToSpeechVoiceName = TextToSpeechVoiceName,
                TextToSpeechVoiceRate = TextToSpeechVoiceRate
            };

            // AddRange copies the names into the clone's own list, so adding or removing
            // characters on one actor leaves the other unchanged.
            newActor.Characters.AddRange(Characters);

            return newActor;
        }
    }
}
