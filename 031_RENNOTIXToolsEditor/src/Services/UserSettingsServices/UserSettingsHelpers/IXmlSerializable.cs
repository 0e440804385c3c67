using System.Xml;

namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    /// <summary>
    /// A node of the user-settings file: writes itself as XML, and reads itself back from the
    /// node it wrote, returning false when the node does not hold valid data.
    /// </summary>
    public interface IXmlSerializable
    {
        void Serialize(XmlWriter writer);
        bool Deserialize(XmlNode node);
    }
}
