/*
 * Runs RepositoryItemImport.exe on a copied example project holding a small repository of two item
 * records, Hat and Coat, keyed by their TokenID property. Before the runs the test picks a free
 * loopback port, writes it into the project's resource config and opens a ConnectionListener of
 * its own on it. The program reads a seed JSON file and writes a copy whose entries gain
 * RepositoryId and RepositoryAssets from matching records; the test checks that copy, then a run
 * with no file arguments and a run after the repository file is deleted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Repository.Core;
using Tests.Resource;

namespace Tests.RepositoryItemImport
{
	/// <summary>
	/// RepositoryItemImport run as a program on a seed config, against a repository in a project folder.
	/// The resource database of the program connects to the resource server's port of the project; a
	/// listener of this process takes that connection, so no server is spawned.
	/// </summary>
	[TestFixture]
	public class RepositoryItemImportTests
	{
		[Test]
		public void FillsRepositoryIdsIntoSeedConfig()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			ConnectionListener listener = null;
			try
			{
				var repository = new Repository("Pro", "items");
				var item = new MasterRecord { Name_ = "Item", Version_ = new Version(1, 0, 0, 0) };
				item.AddProperties(new[] { DataBackedProperty.Create("TokenID", "") });
				repository.Add(new[] { item });
				var hat = new Record(item, "Hat", "");
				hat.AccessProperty("TokenID").Payload.Set("HAT");
				var coat = new Record(item, "Coat", "");
				coat.AccessProperty("TokenID").Payload.Set("COAT");
				repository.Add(new[] { hat, coat });
				Directory.CreateDirectory(Path.Combine(project, "assembly", "Repository"));
				Assert.IsTrue(Storage.WriteRepository(Path.Combine(project, "assembly", "Repository", "Pro.repo"), repository, Storage.SerializationSettings.STORAGE).HasSucceeded);

				// Port 0 lets the system choose a free port; the probe is stopped at once so
				// ConnectionListener can bind the same number.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				// The config is written whole, so only this port and the assembly protocol are set
				// in it.
				File.WriteAllText(Path.Combine(project, "resource-config.ini"), "[resource-server]\nlocalPort=" + port + "\n\n[resource-protocols]\nassembly=project:/assembly, scan, monitor\n");
				RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
				listener = new ConnectionListener();
				string error;
				Assert.IsTrue(listener.Start(port, out error), error);

				string seed = Path.Combine(project, "seed.json");
				string output = Path.Combine(project, "out.json");
				// Seed entries: HAT with an extra field and assets COAT and NONE; an entry NONE
				// with no matching record; an entry without Id whose assets list HAT.
				File.WriteAllText(seed, "{ \"unlockables\": [ { \"Id\": \"HAT\", \"Extra\": 5, \"Properties\": { \"GameAssets\": [ \"COAT\", \"NONE\" ] } }, { \"Id\": \"NONE\", \"Properties\": {} }, { \"Properties\": { \"GameAssets\": [ \"HAT\" ] } } ] }");

				string log;
				string projectOption = "-ao ProjectPath \"" + project + "\" ";
				// Without seed and output paths the run ends with -3.
				Assert.AreEqual(-3, ResourceProgramRunner.Run("RepositoryItemImport.exe", projectOption, out log), log);
				Assert.AreEqual(0, ResourceProgramRunner.Run("RepositoryItemImport.exe", projectOption + "\"" + seed + "\" \"" + output + "\"", out log), log);

				var result = JObject.Parse(File.ReadAllText(output));
				var first = result["unlockables"][0];
				// Hat's entry gets Hat's record ID, its assets keep only Coat's ID since NONE has
				// no record, and Extra stays 5; the NONE entry gets no RepositoryId, and the entry
				// without Id gets no RepositoryAssets although HAT exists.
				Assert.AreEqual(hat.ID_.ToString(), (string)first["Properties"]["RepositoryId"]);
				CollectionAssert.AreEqual(new[] { coat.ID_.ToString() }, ((JArray)first["Properties"]["RepositoryAssets"]).ToObject<string[]>());
				Assert.AreEqual(5, (int)first["Extra"]);
				Assert.IsNull(result["unlockables"][1]["Properties"]["RepositoryId"]);
				Assert.IsNull(result["unlockables"][2]["Properties"]["RepositoryAssets"]);

				File.Delete(Path.Combine(project, "assembly", "Repository", "Pro.repo"));
				// With Pro.repo deleted and only the seed given, the run gives -1.
				Assert.AreEqual(-1, ResourceProgramRunner.Run("RepositoryItemImport.exe", projectOption + "\"" + seed + "\"", out log), log);
			}
			finally
			{
				if (listener != null)
					listener.Stop();
				Directory.Delete(project, true);
			}
		}
	}
}
