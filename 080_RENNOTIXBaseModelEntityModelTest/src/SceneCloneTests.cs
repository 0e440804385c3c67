/*
 * Checks that cloning a deserialized scene loses nothing. Each file in the test directory's
 * TestData folder is read with a reading context chosen by its extension. The resulting scene is
 * then cloned, and the original and the clone are both written to XML text that must match
 * exactly. DeserializeScene turns a file into a scene, wrapping an include root in a fresh scene.
 * GetText produces the string that is compared.
 */
using System;
using System.IO;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using NUnit.Framework;

namespace RENNOTIX.Base.Model.EntityModel.Tests
{
	[TestFixture]
	public class SceneCloneTests
	{
#pragma warning disable 618
		[Sequential]
		[TestCase]
		public void LoadAndCloneAndCompare()
		{
			foreach (var path in Directory.GetFiles(Path.Combine(TestContext.CurrentContext.TestDirectory, "TestData")))
			{
				ReadingContext readingContext = null;
				var extension = Path.GetExtension(path);

				// The extension match ignores case via ToLower. Any other extension leaves the
				// context null and fails the assertion below, so the folder may hold only .entity,
				// .template or .include files.
				if (extension.ToLower() == ".entity" ||
				    extension.ToLower() == ".template")
				{
					readingContext = new SceneReadingContext();
				}
				else if (extension.ToLower() == ".include")
				{
					readingContext = new IncludeReadingContext();
				}

				Assert.IsNotNull(readingContext);
				var sceneResource = string.Format("file://{0}", Path.GetFullPath(path)).AsResourceID();

				var sceneDataA = DeserializeScene(path, sceneResource, readingContext);
				var clone = sceneDataA.Clone();

				var stringA = GetText(sceneDataA);
				var stringB = GetText(clone);

				// The test compares serialized text rather than the objects themselves, so the
				// clone passes when every entity writes the same XML as its original.
				Assert.That(stringB, Is.EqualTo(stringA));
			}
		}
#pragma warning restore 618

		private static EntitySceneData DeserializeScene(string path, ResourceID sceneResource, ReadingContext readingContext)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				EntityModelSerialization.ReadFromStream(stream, readingContext);
				stream.Close();

				var sceneReadingContext = readingContext as SceneReadingContext;
				var includeReadingContext = readingContext as IncludeReadingContext;

				if (sceneReadingContext != null)
				{
					return sceneReadingContext.SceneRoot;
				}
				if (includeReadingContext != null)
				{
					var scene = EntitySceneData.CreateScene();
					scene.AddChild(includeReadingContext.IncludeRoot);
					return scene;
				}
				return null;
			}
		}

		private static string GetText(EntitySceneData scene)
		{
			using (var stringWriter = new StringWriter())
			{
				var writer = new EntityDataXMLWriter();
				writer.WriteEntities(scene.AllEntitiesRecursive);
				writer.Save(stringWriter);

				return stringWriter.ToString();
			}
		}
	}
}
