/*
 * Tests loading material documents and material instances from LoopbackResourceServer, into which
 * the tests add XML text under resource IDs. AddDocument serializes a MaterialDocument with
 * XmlSerializer and registers it under a derived .pc_material ID. The tests check that a version 1
 * document is upgraded on load and that a current one keeps its values. They also check that Save
 * clears Modified and that an enum attribute with no possible values does not stop the attributes
 * after it from being read.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ResourceLoading.MaterialEditorModel
{
	[TestFixture]
	public class MaterialDocumentTests
	{
		static ResourceID AddDocument(string name, MaterialDocument document)
		{
			var stream = new MemoryStream();
			new XmlSerializer(typeof(MaterialDocument)).Serialize(stream, document);
			var id = new ResourceID("[assembly:/materials/" + name + ".material].pc_material");
			LoopbackResourceServer.Add(id, Encoding.UTF8.GetString(stream.ToArray()));
			return id;
		}

		/// <summary>
		/// Builds a Fresnel node whose Minimum input holds the given text and whose Maximum input
		/// is empty.
		/// </summary>
		static Node Fresnel(string minimum)
		{
			var node = new Node { Name = "Fresnel1", sNodeTemplate = "Fresnel" };
			node.inputConnectors.Add(new InputConnector { Name = "Minimum", Value = minimum });
			node.inputConnectors.Add(new InputConnector { Name = "Maximum", Value = "" });
			return node;
		}

		[Test]
		public void AVersion1DocumentLoadsUpgradedToTheCurrentVersion()
		{
			var source = new MaterialDocument { DocumentVersion = 1 };
			source.AddPSNodeToDocument(Fresnel("0.5"));
			ResourceID id = AddDocument("upgrade", source);

			MaterialDocument loaded = MaterialDocument.Load(id);

			Assert.AreEqual(MaterialDocument.CURRENT_VERSION, loaded.DocumentVersion);
			Assert.AreEqual(id, loaded.FileID);
			Node fresnel = loaded.NodeElements.Cast<Node>().Single(n => n.sNodeTemplate == "Fresnel");
			// The upgrade turns the single Minimum value 0.5 into three components, while the
			// empty Maximum stays empty.
			Assert.AreEqual("0.5, 0.5, 0.5", fresnel.inputConnectors.Single(c => c.Name == "Minimum").Value);
			Assert.AreEqual("", fresnel.inputConnectors.Single(c => c.Name == "Maximum").Value);
		}

		[Test]
		public void ACurrentDocumentKeepsItsValuesAndSaveClearsTheModifiedFlag()
		{
			var source = new MaterialDocument { DocumentVersion = MaterialDocument.CURRENT_VERSION };
			source.AddPSNodeToDocument(Fresnel("0.5, 0.25, 0"));
			MaterialDocument loaded = MaterialDocument.Load(AddDocument("current", source));

			Node fresnel = loaded.NodeElements.Cast<Node>().Single(n => n.sNodeTemplate == "Fresnel");
			// At the current version the three-component value is read back exactly as written.
			Assert.AreEqual("0.5, 0.25, 0", fresnel.inputConnectors.Single(c => c.Name == "Minimum").Value);
			loaded.AddPSNodeToDocument(Fresnel("1"));
			Assert.IsTrue(loaded.Modified);
			loaded.Save();
			Assert.IsFalse(loaded.Modified);
		}

		[Test]
		public void AnEnumAttributeWithoutValuesKeepsTheAttributesAfterIt()
		{
			var id = new ResourceID("[assembly:/materials/novalues.materialinstance].pc_mi");
			// In this hand-written XML the Mode enum attribute has an empty value and empty
			// PossibleValues, and Scale comes after it.
			LoopbackResourceServer.Add(id, "<Instance><Platforms><Element _class=\"ZMaterialPlatform\" Name=\"PS4\" ClassName=\"x\"><Attributes>" +
				"<Element _id=\"2\" Name=\"Mode\" _class=\"ZMaterialEnumAttribute\" Value=\"\"><PossibleValues /></Element>" +
				"<Element _id=\"3\" Name=\"Scale\" _class=\"ZMaterialFloatAttribute\" Value=\"2\" />" +
				"</Attributes></Element></Platforms></Instance>");

			MaterialInstance instance = MaterialInstance.Load(id);

			CollectionAssert.AreEquivalent(new[] { "Mode", "Scale" }, instance.Platforms["PS4"].Attributes.Keys);
		}
	}
}
