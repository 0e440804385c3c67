/*
 * Runs repository-service scenarios in the editor set up by RepositoryEditor.Run, each body a
 * static method executed in that editor's application domain. They cover listing scene entities
 * that have the repository id property, assigning an id and saving it with the scene, saving an
 * added record and comparing the repository with a copy taken before, and counting ids while
 * records and entities are added, removed and reassigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;

namespace Tests.ResourceLoading.Repository
{
	/// <summary>
	/// Each test may run at most 120000 ms, two minutes.
	/// </summary>
	[TestFixture, Timeout(120000)]
	public class RepositoryServiceTests
	{
		/// <summary>The knife record of the example project's Pro.repo.</summary>
		internal static readonly Guid Knife = new Guid("3f9a6d2e-8b1c-4e7a-b5d0-2a6c9e4f2001");
		static readonly ResourceID Scene = new ResourceID("assembly:/scenes/items.entity");
		static readonly Guid Agent = new Guid("3f9a6d2e-8b1c-4e7a-b5d0-2a6c9e4f2104");

		/// <summary>
		/// What "Repository Entities on Scene" (046) lists: its rows are the service's entities of
		/// the current scene and their ids, each looked up in the repository (its WPF window and
		/// view models do not run under Mono).
		/// </summary>
		[Test]
		public void SceneEntitiesWithRepositoryIdsAreListedWithTheirRecords()
		{
			// Run starts the editor's services in a fresh domain, calls ListEntities there, then
			// shuts them down and deletes the project copy.
			RepositoryEditor.Run(ListEntities);
		}

		static void ListEntities()
		{
			IRepositoryService service = RepositoryEditor.Service;
			Guid stray = Guid.NewGuid();
			Entity knife = RepositoryEditor.AddItem("Knife", Knife);
			RepositoryEditor.AddItem("Stray", stray);
			RepositoryEditor.AddItem("New", null);
			// The lamp's type has no repository id property, so it stays out of the listing below.
			RepositoryEditor.Scene.AddChild(Entity.CreateEntity(null, new RENNOTIX.Tools.TypeSystem.EntityType("ZLamp"), "Lamp"));

			// Entities are listed whether their id is a known record, an unknown one or unset.
			CollectionAssert.AreEquivalent(new[] { "Knife", "Stray", "New" }, service.RepositoryEntitiesOnCurrentScene.Select(entity => entity.Name));
			Assert.AreEqual("Kitchen knife", service.FindRecords(service.FindUniqueRepositoryIds(knife)).Single().GetStringValueOrEmptyString("CommonName"));
			Assert.IsFalse(service.DoesRecordExist(stray));
		}

		[Test]
		public void AssignedIdIsSavedWithTheScene()
		{
			RepositoryEditor.Run(AssignAndSave);
		}

		static void AssignAndSave()
		{
			Entity item = RepositoryEditor.AddItem("Item", null);

			IRepositoryService service = RepositoryEditor.Service;
			// The item has no id, so keeping existing values still leaves it one assignment, which
			// gives it a new id.
			Assert.IsTrue(service.PerformAssignments(service.FindRequiredAssignments(new[] { item }, ExistingValueHandling.RETAIN_EXISTING_VALUE)).HasSucceeded);
			Guid id = service.FindRepositoryIds(item).Single();
			Assert.AreEqual(1, service.NumEntitiesPerIdOnCurrentScene(id));

			Assert.IsTrue(RepositoryEditor.Workspace.CurrentDocument.SaveToResource(Scene).HasSucceeded);
			// The saved scene file must carry that id as the m_sId Guid property.
			StringAssert.Contains("<Property Name=\"m_sId\" Type=\"System.Guid\">" + id + "</Property>",
				File.ReadAllText(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(Scene)));
		}

		[Test]
		public void SavedRepositoryHoldsTheAddedRecord()
		{
			// This second delegate runs in the test's own domain after the body, given the project
			// path.
			RepositoryEditor.Run(AddAndSave, project =>
			{
				// RepositoryMerge runs from this domain: NUnit's context is not at hand in the editor's.
				string repository = Path.Combine(project, "assembly", "Repository");
				string output;
				// Comparing Before.repo with the saved Pro.repo, the merge tool is expected to
				// exit with 1 and print the Agent id.
				Assert.AreEqual(1, ProgramRunner.Run(ProgramRunner.BinPath("RepositoryMerge.exe"),
					string.Format("-ao NonInteractiveMode true -ao smtpoverride 127.0.0.1 \"{0}\" \"{1}\"", Path.Combine(repository, "Before.repo"), Path.Combine(repository, "Pro.repo")), null, out output), output);
				Assert.That(output, Does.Contain(Agent.ToString()));
			});
		}

		static void AddAndSave()
		{
			IRepositoryService service = RepositoryEditor.Service;
			// Copies the repository before any change, as the state the merge compares against.
			File.Copy(RepositoryEditor.RepositoryPath, Path.Combine(Path.GetDirectoryName(RepositoryEditor.RepositoryPath), "Before.repo"));
			Assert.IsTrue(service.LoadStatus.HasSucceeded, service.LoadStatus.Information.ToString());
			Assert.IsTrue(service.EnsureSaveable().HasSucceeded);
			// Add returns the records it did not add; empty means the new actor record went in.
			CollectionAssert.IsEmpty(service.Add(new[] { Record.Authorized.CreateRecord(Agent, service.FindTemplate("Actor"), "Agent") }));
			Assert.IsTrue(service.SaveRepository().HasSucceeded);
		}

		[Test]
		public void SceneIdsAreCountedAndCheckedAgainstTheRecords()
		{
			RepositoryEditor.Run(CountAndCheck);
		}

		static void CountAndCheck()
		{
			IRepositoryService service = RepositoryEditor.Service;
			var changes = new List<Guid>();
			int evaluations = 0;
			service.RepositoryEntityIdPropertyChanged += (entity, property, oldId, newId) => changes.Add(newId);
			// The handlers keep each new id and count duplicate evaluations for the checks below.
			service.DuplicateIdEvaluationRequired += count => evaluations++;

			Entity first = RepositoryEditor.AddItem("First", Knife);
			Entity second = RepositoryEditor.AddItem("Second", Knife);
			Assert.AreEqual(2, service.NumEntitiesPerIdOnCurrentScene(Knife));
			Assert.IsTrue(service.DoesRecordExist(Knife));

			// Keeping existing values assigns nothing; overwriting gives the entity an id no record has.
			CollectionAssert.IsEmpty(service.FindRequiredAssignments(new[] { second }, ExistingValueHandling.RETAIN_EXISTING_VALUE));
			service.PerformAssignments(service.FindRequiredAssignments(new[] { second }, ExistingValueHandling.OVERWRITE_EXISTING_VALUE));
			Guid missing = service.FindRepositoryIds(second).Single();
			// Worked: both items start on Knife, a count of 2; once second is overwritten, Knife
			// counts 1 and the new id 1.
			Assert.AreEqual(1, service.NumEntitiesPerIdOnCurrentScene(Knife));
			Assert.AreEqual(1, service.NumEntitiesPerIdOnCurrentScene(missing));
			Assert.AreEqual(missing, changes.Last());
			Assert.Greater(evaluations, 0);
			Assert.IsFalse(service.DoesRecordExist(missing));
			// FindRecords skips ids with no record, so of the two only Knife comes back.
			CollectionAssert.AreEqual(new[] { Knife }, service.FindRecords(new[] { Knife, missing }).Select(r => r.ID_));

			// A record whose id the repository holds is not added; a removed one is gone.
			Record knife = service.FindRecord(Knife);
			// The knife id is already held, so the new record is not added and the held knife
			// record is what Add returns.
			CollectionAssert.AreEqual(new[] { knife }, service.Add(new[] { Record.Authorized.CreateRecord(Knife, service.FindTemplate("Item"), "Other knife") }));
			CollectionAssert.IsEmpty(service.Remove(new[] { knife }));
			Assert.IsFalse(service.DoesRecordExist(Knife));

			// Deleting first through the entity commands drops it from the listing and leaves
			// Knife with no entity.
			CoreEntityCommands.DeleteEntity(first);
			CollectionAssert.AreEqual(new[] { second }, service.RepositoryEntitiesOnCurrentScene);
			Assert.AreEqual(0, service.NumEntitiesPerIdOnCurrentScene(Knife));
		}
	}
}
