/*
 * Holds a fixed descriptor of an exposed entity: name, display name, upheld contract and help
 * text. These are read and written as four strings in that fixed order. The constructor turns null
 * into an empty string, and Deserialize also goes through the constructor.
 */
using System;
using System.IO;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Tools.TypeSystem
{
	[Serializable]
  [G2Type("SExposedEntityDescriptor")]
	public struct ExposedEntityInfo
	{
    [G2Name("sName")]
    private string name;
    [G2Name("sDisplayName")]
    private string displayName;
    [G2Name("sUpheldContract")]
    private string upheldContract;
    [G2Name("sHelpText")]
    private string helpText;

    #region Constructors
    public ExposedEntityInfo(string name, string displayName, string upheldContract, string helpText)
    {
      // default(ExposedEntityInfo) bypasses this constructor, so its fields stay null.
      this.name = (name == null) ? "" : name;
      this.displayName = (displayName == null) ? "" : displayName;
      this.upheldContract = (upheldContract == null) ? "" : upheldContract;
      this.helpText = (helpText == null) ? "" : helpText;
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Reads the four strings in the same order Serialize writes them; reordering either side
    /// misaligns every field.
    /// </summary>
    public static ExposedEntityInfo Deserialize(Stream stream)
    {
      string name = SerializationHelper.DeserializeString(stream);
      string displayName = SerializationHelper.DeserializeString(stream);
      string upheldContract = SerializationHelper.DeserializeString(stream);
      string helpText = SerializationHelper.DeserializeString(stream);

      ExposedEntityInfo exposedEntityInfo = new ExposedEntityInfo(name, displayName, upheldContract, helpText);
      
      return exposedEntityInfo;
    }

    public static void Serialize(Stream stream, ExposedEntityInfo exposedEntityInfo)
    {
      SerializationHelper.SerializeString(stream, exposedEntityInfo.name);
      SerializationHelper.SerializeString(stream, exposedEntityInfo.displayName);
      SerializationHelper.SerializeString(stream, exposedEntityInfo.upheldContract);
      SerializationHelper.SerializeString(stream, exposedEntityInfo.helpText);
    }
    #endregion

    #region Properties
    public string Name
    {
      get { return this.name; }
    }

    public string DisplayName
    {
      get { return this.displayName; }
    }

    public string UpheldContract
    {
      get { return this.upheldContract; }
    }

    public string HelpText
    {
      get { return this.helpText; }
    }
    #endregion
  }
}
