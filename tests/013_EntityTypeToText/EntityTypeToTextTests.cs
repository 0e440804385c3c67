/*
 * Runs EntityTypeToText.exe in-process by invoking its entry point with the given arguments. One
 * test serializes a door entity type to a binary file, converts it, and reads the XML back into an
 * EntityType to compare its name, property help, input pin and exposed entity. The other passes a
 * missing input and expects no output file.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.EntityTypeToText
{
	[TestFixture]
	public class EntityTypeToTextTests
	{
		static void Run(params string[] args)
		{
			Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "EntityTypeToText.exe")).EntryPoint.Invoke(null, new object[] { args });
		}

		[Test]
		public void WritesTheBinaryTypeAsXmlThatReadsBack()
		{
			string dir = Path.Combine(Path.GetTempPath(), "EntityTypeToTextTests");
			Directory.CreateDirectory(dir);
			string input = Path.Combine(dir, "door.entitytype");
			using (Stream stream = File.Create(input))
			{
				EntityType.Serialize(stream, Tests.TypeSystem.TypeSystemTests.MakeType());
			}
			string output = Path.ChangeExtension(input, "xml");
			// The output file is first filled with a long run of x, so the XML loads only if the
			// tool replaces the old content completely.
			File.WriteAllText(output, new string('x', 100000));

			Run(input);

			var doc = new XmlDocument();
			doc.Load(output);
			Assert.AreEqual("root", doc.DocumentElement.Name);
			var read = (EntityType)G2XmlSerializer.DefaultInstance.DeserializeWithName(typeof(EntityType), "root", doc);
			Assert.AreEqual("ZDoorEntity", read.TypeName);
			Assert.AreEqual("Opening speed", read.GetPropertyInfo("m_fSpeed").HelpText);
			Assert.IsTrue(read.HasInputPinInfo("Open"));
			Assert.AreEqual("IHandle", read.GetExposedEntityInfo("Handle").UpheldContract);
			Directory.Delete(dir, true);
		}

		[Test]
		public void MissingInputWritesNothing()
		{
			string output = Path.Combine(Path.GetTempPath(), "EntityTypeToTextTests-none.xml");
			Run(Path.Combine(Path.GetTempPath(), "no-such.entitytype"), output);
			Assert.IsFalse(File.Exists(output));
		}
	}
}
