/*
 * Base link of a chain of scene upgraders. Upgrade parses the text of the first Version element
 * anywhere in the document, lets the subclass's OnUpgrade change the document, and writes back the
 * version it returns. Successor points to the next link.
 */
using System;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    internal abstract class SceneUpgrader
    {
        protected abstract uint OnUpgrade(XmlDocument doc, uint version);

        public SceneUpgrader(SceneUpgrader successor)
        {
            Successor = successor;
        }

        public SceneUpgrader Successor { get; private set; }

        /// <summary>
        /// Upgrades the given scene doc to the version of the upgrader.
        /// </summary>
        public void Upgrade(XmlDocument doc)
        {
            XmlNode versionNode = doc.GetElementsByTagName("Version").Item(0);
            UInt32 version = UInt32.Parse(versionNode.InnerText);
            UInt32 newVersion = OnUpgrade(doc, version);
            versionNode.InnerText = newVersion.ToString();
        }
    }
}
