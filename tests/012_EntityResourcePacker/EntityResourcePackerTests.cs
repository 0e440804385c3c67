/*
 * Checks that EntityResourcePacker collects the resources an entity type reaches through packed
 * headers. WriteHeader stores a header-only resource with the given references under the server's
 * packed folder and maps its ID to that file. This builds a small graph: the type refers to a and
 * to a streamed list, and a refers to b and to one that has no file. The packed result must list
 * the type, a and b in that order, without the streamed branch. The missing one must still be
 * recorded as a dependency.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class EntityResourcePackerTests
	{
		static void WriteHeader(ResourceServerStandIn server, string id, string type, params object[] references)
		{
			var header = new ResourceHeader(type, "pc") { DataSize = 0 };
			// In references, each ID string is followed by its reference flag, so the loop steps
			// through them two at a time.
			for (int i = 0; i < references.Length; i += 2)
				header.AddReferencedResource(new ResourceID((string)references[i]), (ResourceHeader.EResourceReferenceFlags)references[i + 1]);
			string path = Path.Combine(server.Project, "packed", server.Files.Count + ".bin");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = File.Create(path))
				header.WriteToStream(stream, true);
			server.Files[id] = path;
		}

		[Test]
		public void CollectsTheResourcesTheEntityTypeReachesOutsideStreaming()
		{
			using (var server = new ResourceServerStandIn())
			{
				const string type = "[assembly:/ents/hero.entity].pc_entitytype";
				WriteHeader(server, type, "TYPE",
					"[assembly:/a.textlist].pc_textlist", ResourceHeader.EResourceReferenceFlags.NoFlags,
					"[assembly:/streamed.textlist].pc_textlist", ResourceHeader.EResourceReferenceFlags.StateStreamed);
				WriteHeader(server, "[assembly:/a.textlist].pc_textlist", "ILET",
					"[assembly:/b.textlist].pc_textlist", ResourceHeader.EResourceReferenceFlags.NoFlags,
					"[assembly:/missing.textlist].pc_textlist", ResourceHeader.EResourceReferenceFlags.NoFlags);
				WriteHeader(server, "[assembly:/b.textlist].pc_textlist", "ILET");
				WriteHeader(server, "[assembly:/streamed.textlist].pc_textlist", "ILET");

				string output;
				Assert.AreEqual(0, server.Pack("EntityResourcePacker.dll,EntityResourcePacker.App", "assembly:/out/hero.pc_entityresources", "assembly:/ents/hero.entity", "-t:pc", out output), output);
				using (var stream = File.OpenRead(Path.Combine(server.Project, "assembly", "out", "hero.pc_entityresources")))
				{
					var header = new ResourceHeader(stream, true);
					Assert.AreEqual(new[] { type, "[assembly:/a.textlist].pc_textlist", "[assembly:/b.textlist].pc_textlist" },
						header.GetReferencedResources().Select(id => id.ToString()).ToArray());
				}
				CollectionAssert.Contains(server.Dependencies, "[assembly:/missing.textlist].pc_textlist");
			}
		}
	}
}
