/*
 * Checks which owner a runtime resource owner factory assigns to given resource IDs.
 * VerifyCategorization reads expected owner-to-ID lists from an embedded XML resource into
 * CategorizedResourceIDCollection and looks up each ID through the shared singleton factory. It
 * records every mismatch and groups all IDs by the owner they actually received. DumpResults then
 * writes those groups back out as the same XML type, so the output file uses the input format.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Properties = RENNOTIX.Base.Model.Budgets.Tests.Properties;
using NUnit.Framework;

namespace RENNOTIX.Base.Model.Budgets.Tests
{
  using ResourceIDTextSet  = Dictionary<string, List<ResourceID>>;
  using CategorizationSet  = Dictionary<RuntimeResourceOwnerID, Set<ResourceID>>;

  [XmlRoot("CategorizedResourceIDs")]
  public sealed class CategorizedResourceIDCollection
  {
    [XmlElement("Owner")]
    public List<Ownership> Ownerships
    {
      get { return ownerships; }
    }

    /// <summary>
    /// Readonly with a getter-only property: XmlSerializer fills a getter-only list by adding items
    /// to the existing instance.
    /// </summary>
    readonly private List<Ownership> ownerships = new List<Ownership>();

    public sealed class Ownership
    {
      [XmlAttribute("ID")]
      public RuntimeResourceOwnerID OwnerID            { get; set; }
      [XmlText]
      public string                 IDText             { get; set; }

      /// <summary>
      /// Parsed lazily on each enumeration. A null IDText yields nothing. The text is split on
      /// '\n', and Trim also strips any '\r'. Blank lines and lines starting with '#' are skipped.
      /// Each remaining line is asserted to be a strictly valid ID before it is converted.
      /// </summary>
      public IEnumerable<ResourceID> ResourceIDs
      {
        get
        {
          if(IDText != null)
          {
            foreach(var id in IDText.Split('\n'))
            {
              var trimmedID = id.Trim();

              if((trimmedID != string.Empty) && !trimmedID.StartsWith("#"))
              {
                G2Debug.Assert(ResourceID.IsValidResourceID(trimmedID, strictIdentifiers: true));

                yield return trimmedID.AsResourceID();              
              }
            }
          }
        }
      }
    }
  }
  
  [TestFixture]
  public sealed class RuntimeResourceOwnerFactoryTests
  {
    #region Tests

    [Test]
    public static void Bug1([Values("[assembly:/Textures/Characters/_Nude/Nude_HMas_arms_02.texture?/Detail_Mask.tex](AsColorMap).pc_tex")] string testID,
                            [Values(RuntimeResourceOwnerID.Core)] RuntimeResourceOwnerID correctOwnerID)
    {
      var result = Singleton<RuntimeResourceOwnerFactory>.Instance[testID.AsResourceID()].ID;

      Assert.That(result, Is.EqualTo(correctOwnerID));
    }

    [Test]
    public static void VerifyCategorization()
    {      
      var serializer = new XmlSerializer(typeof(CategorizedResourceIDCollection));
      var data = (CategorizedResourceIDCollection)serializer.Deserialize(new StringReader(Properties.Resources.TestResourceIDs));
      var badIDs = new List<ResourceID>();
      var sortedByOwner = new CategorizationSet();

      foreach(var categorization in data.Ownerships)
      {
        foreach(var resourceID in categorization.ResourceIDs)
        {
          var owner = Singleton<RuntimeResourceOwnerFactory>.Instance[resourceID];

          // A mismatch is recorded, but the ID is still filed under the owner it actually got, so
          // the dump shows the factory's real categorization.
          if(owner.ID != categorization.OwnerID)
          {
            badIDs.Add(resourceID);
          }

          sortedByOwner.GetValueOrAddNew(owner.ID).Add(resourceID);
        }
      }

      // Dumping before the assert means the results file is written even when the test fails.
      DumpResults(sortedByOwner, typeof(RuntimeResourceOwnerFactoryTests).Name + "VerifyCategorizationResults.xml");
      Assert.That(badIDs.Count, Is.EqualTo(0));
    }

    private static void DumpResults(CategorizationSet categories, string path)
    {
      var serializer = new XmlSerializer(typeof(CategorizedResourceIDCollection));
      var data = new CategorizedResourceIDCollection();

      foreach(var byOwner in categories)
      {
        var ownership = new CategorizedResourceIDCollection.Ownership();

        ownership.OwnerID = byOwner.Key;

        var byExtension = new ResourceIDTextSet();

        foreach(var id in byOwner.Value)
        {
          var extension = id.PlatformNeutralExtension;

          // Lowercasing the key puts IDs whose extensions differ only in case into one group.
          byExtension.GetValueOrAddNew(extension.ToLowerInvariant()).Add(id);
        }

        var idText = new System.Text.StringBuilder();

        // The leading newline puts the first ID on its own line after the element's opening tag.
        idText.AppendLine();

        foreach(var byExtensionEntry in byExtension)
        {
          var sortedIDs = byExtensionEntry.Value.Select(id => id.ToString()).ToList();

          // Only IDs within a group are sorted; groups come out in dictionary enumeration order.
          sortedIDs.Sort();

          // The '#' header line is skipped by the ResourceIDs parser when the file is read back.
          idText.AppendFormat("# {0}\n", byExtensionEntry.Key);

          foreach(var id in sortedIDs)
          {
            idText.AppendLine(id);
          }

          idText.AppendLine();
        }

        ownership.IDText = idText.ToString();

        data.Ownerships.Add(ownership);
      }

      // FileMode.Create overwrites any existing file, and the relative path resolves against the
      // current working directory.
      using(var output = new FileStream(path, FileMode.Create))
      {
        serializer.Serialize(output, data);
        output.Close();
      }
    }
    #endregion
  }
}
