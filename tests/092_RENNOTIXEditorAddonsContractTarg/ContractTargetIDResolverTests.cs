/*
 * Drives the contract target ID resolver window on a scene with one actor. A simulated click on
 * the grid's generate button stores a new GUID on the actor. The publish button then writes a
 * record, which is read back from the repository file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.Addons.ContractTargetIDResolver;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.ResourceLoading.Repository
{
	/// <summary>
	/// The 120 s timeout covers the up to 30 s spent waiting for the publish.
	/// </summary>
	[TestFixture, Timeout(120000)]
	public class ContractTargetIDResolverTests
	{
		/// <summary>
		/// The resolver window lists the scene's actors; "Generate Repository ID" gives one an id
		/// through the repository service and "Publish to Repository" writes its record to Pro.repo.
		/// </summary>
		[Test]
		public void GeneratedActorIdIsPublishedToTheRepository()
		{
			RepositoryEditor.Run(GenerateAndPublish);
		}

		static void GenerateAndPublish()
		{
			var type = new EntityType("ZActor");
			type.AttributeOverrides.Add("CATEGORY", "Character");
			type.PropertyInfos.Add(new PropertyInfo("m_sActorName", TypeInfoManager.stringTypeID, new Dictionary<string, string>()));
			// The ID property is typed with RepositoryEditor.GuidType and holds a Guid, which
			// stays Guid.Empty until one is generated.
			type.PropertyInfos.Add(new PropertyInfo(RepositoryIdPropertyNames.ON_ACTOR_TEMPLATE, new ResourceID(RepositoryEditor.GuidType), new Dictionary<string, string>()));
			Entity actor = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZActor.class].entitytype"), type, "Bob01");
			RepositoryEditor.Scene.AddChild(actor);
			// The actor name Bob set here is expected as the published record's Name, with master
			// record type Actor.
			CoreEntityCommands.SetProperty(actor, "m_sActorName", "Bob");

			using (var form = new Form())
			{
				var view = new ContractTargetIDResolverView { Dock = DockStyle.Fill };
				form.Controls.Add(view);
				form.Show();
				view.OnToolWindowVisibleChanged();
				var grid = (DataGridView)view.Controls.Find("ActorTargets", true).Single();
				Assert.AreEqual(Guid.Empty, grid.Rows.Cast<DataGridViewRow>().Single().Cells["RepositoryID"].Value);

				// A click on the row's "Generate Repository ID" button.
				typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["GenerateRepositoryID"].Index, 0) });
				// The click wrote the new ID onto the actor, and the grid shows the same value.
				var id = (Guid)actor.GetPropertyValue(RepositoryIdPropertyNames.ON_ACTOR_TEMPLATE);
				Assert.AreNotEqual(Guid.Empty, id);
				Assert.AreEqual(id, grid.Rows[0].Cells["RepositoryID"].Value);

				var strip = (StatusStrip)view.Controls.Find("publishStatusStrip", true).Single();
				strip.Items["PublishButton"].PerformClick();
				Record published = null;
				// Publishing completes later, so the file is reread up to 300 times, 100 ms apart,
				// with window messages pumped between reads. A failed read counts as not yet
				// published.
				for (int i = 0; i < 300 && published == null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(100);
					var saved = Storage.ReadRepository(RepositoryEditor.RepositoryPath);
					published = saved.HasSucceeded ? saved.Payload.FindRecord(id) : null;
				}
				Assert.IsNotNull(published, "no record for the actor in Pro.repo");
				Assert.AreEqual("Bob", published.GetStringValueOrEmptyString("Name"));
				Assert.AreEqual("Actor", published.MasterRecordType);
			}
		}
	}
}
