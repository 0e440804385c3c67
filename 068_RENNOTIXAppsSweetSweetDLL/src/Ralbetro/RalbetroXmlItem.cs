using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Class to annotate subclasses of <see cref="RalbetroItem"/> with information that we can later
    /// use to find them, and create instances when we don't know what they are. This removes the need
    /// for factories, which can be a maintenance burden.
    /// </summary>
    public class RalbetroXmlItem : Attribute
    {
        /// <summary>
        /// Must match the XML element's local name exactly, because the factory looks names up
        /// case-sensitively.
        /// </summary>
        public readonly string ElementName;
        public RalbetroXmlItem(string elementName)
        {
            ElementName = elementName;
        }
    }
}
