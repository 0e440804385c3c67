/*
 * Keeps the records of one repository template in step with a set of editor entities, each linked
 * to its record by a GUID stored in an entity property. GetDifferences sorts the entities into
 * those needing a new record and those whose record differs, and collects the template's records
 * that no entity points to. GenerateImportActionViewModels turns that result into display rows,
 * and PerformChanges applies it. Comparing and writing both go through the same ordered list of
 * PropertySyncer objects, plus the offline-availability flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.RepositoryMigration.Models;
using RENNOTIX.Editor.RepositoryMigration.ViewModels;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Editor.RepositoryMigration
{
	public class Syncer
	{
		private readonly string RepositoryIdProperty;
		private readonly string TemplateName;
		private bool AvailableOffline;
		private readonly string NameProperty;
		/// <summary>
		/// Run in order: the template's own syncers come first, then those taken from a parent.
		/// </summary>
		private readonly List<PropertySyncer> syncers = new List<PropertySyncer>();

		public Syncer(string templateName, string repositoryIdProperty, string recordNameProperty, IEnumerable<PropertySyncer> propertySyncers, Syncer parentSyncer = null, bool availableOffline = true)
		{
			AvailableOffline = availableOffline;
			TemplateName = templateName;
			RepositoryIdProperty = repositoryIdProperty;
			NameProperty = recordNameProperty;
			AddSyncers(propertySyncers);
			// Note: Must be called after AddSyncers.
			if (parentSyncer != null)
			{
				// The parent's syncer objects are shared rather than cloned, so the parent's
				// checks also apply to this template, after its own.
				AddSyncers(parentSyncer.syncers);
			}
		}

		public void AddSyncer(PropertySyncer syncer)
		{
			syncers.Add(syncer);
		}

		public void AddSyncers(IEnumerable<PropertySyncer> syncersToAdd)
		{
			syncers.AddRange(syncersToAdd);
		}

		public Differences<Entity> GetDifferences(IRepositoryService repositoryService, IEnumerable<Entity> data)
		{
			var differences = new Differences<Entity>();
			MasterRecord template = repositoryService.FindTemplate(TemplateName);
			if (template == null)
			{
				TraceSink.TraceError("RepositoryView", $"Required {TemplateName} template does not exist in Repository.");
				return differences;
			}
			// Starts as every record of the template; each record matched by an entity is taken
			// out, so whatever is left at the end has no entity and is marked for deletion.
			List<Record> recordsToRemove = repositoryService.FindRecords(template).ToList();
			foreach (Entity entity in data)
			{
				Guid? recordId = MigrationUtils.GetGuidEntityProperty(entity, RepositoryIdProperty);
				// Entities without a valid ID are left out of all three lists.
				if (!recordId.HasValue)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} has invalid repository id property.", entity.Path);
					continue;
				}
				Record record = repositoryService.FindRecord(recordId.Value);
				if (record == null)
				{
					differences.ToAdd.Add(entity);
					continue;
				}
				bool allSame = Compare(entity, record);
				if (!allSame)
				{
					differences.ToUpdate.Add(entity);
				}
				// List.Remove drops the first equal item and does nothing if the record found by
				// ID is not among this template's records.
				recordsToRemove.Remove(record);
			}
			differences.ToDelete.AddRange(recordsToRemove);
			return differences;
		}

		private bool Compare(Entity entity, Record record)
		{
			// The offline flag is checked first, then the syncers run in order and stop at the
			// first mismatch.
			if (AvailableOffline != record.IsAvailableOffline_)
			{
				return false;
			}
			foreach (PropertySyncer syncer in syncers)
			{
				bool samePropertyValue = syncer.Compare(entity, record);
				if (!samePropertyValue)
				{
					return false;
				}
			}
			return true;
		}

		private IEnumerable<ImportActionViewModel> CreateViewModels(IEnumerable<Entity> entities, string action)
		{
			var viewModels = new List<ImportActionViewModel>();
			foreach (Entity entity in entities)
			{
				Guid? recordId = MigrationUtils.GetGuidEntityProperty(entity, RepositoryIdProperty);
				if (!recordId.HasValue)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} has invalid repository id property.", entity.Path);
					continue;
				}

				ImportActionViewModel viewModel = ImportActionViewModel.Create(TemplateName, action, entity, recordId.Value, entity.Name);
				viewModels.Add(viewModel);
			}
			return viewModels;
		}

		public IEnumerable<ImportActionViewModel> GenerateImportActionViewModels(Differences<Entity> differences)
		{
			var viewModels = new List<ImportActionViewModel>();
			viewModels.AddRange(CreateViewModels(differences.ToAdd, "Add"));
			viewModels.AddRange(CreateViewModels(differences.ToUpdate, "Update"));
			foreach (Record recordToDelete in differences.ToDelete)
			{
				// Deleted records have no entity, so the name comes from the configured record
				// property, or stays empty if none is set.
				string name = "";
				if (!NameProperty.IsNullOrEmpty())
				{
					name = recordToDelete.GetStringValueOrEmptyString(NameProperty);
				}

				ImportActionViewModel viewModel = ImportActionViewModel.Create(TemplateName, "Remove Record", null, recordToDelete.ID_, name);
				viewModels.Add(viewModel);
			}
			return viewModels;
		}

		public void PerformChanges(IRepositoryService repositoryService, Differences<Entity> differences)
		{
			MasterRecord template = repositoryService.FindTemplate(TemplateName);
			foreach (Entity entity in differences.ToUpdate)
			{
				Guid? recordId = MigrationUtils.GetGuidEntityProperty(entity, RepositoryIdProperty);
				if (!recordId.HasValue)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} has invalid repository id property.", entity.Path);
					continue;
				}
				Record record = repositoryService.FindRecord(recordId.Value);
				// Existing records are re-pointed to the template and get the offline flag before
				// every syncer writes into them. Syncer return values are not checked, so a write
				// that returns false leaves that record property as it was.
				record.AssignDeferee(template);
				record.IsAvailableOffline_ = AvailableOffline;
				foreach (PropertySyncer syncer in syncers)
				{
					syncer.WriteToRecord(entity, record);
				}
				// The updated record is handed back to the service through Add.
				repositoryService.Add(record.SingleValue());
			}

			foreach (Entity entity in differences.ToAdd)
			{
				Guid? recordId = MigrationUtils.GetGuidEntityProperty(entity, RepositoryIdProperty);
				if (!recordId.HasValue)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} has invalid repository id property.", entity.Path);
					continue;
				}
				// The new record takes the entity's GUID and name.
				Record record = Record.Authorized.CreateRecord(recordId.Value, template, entity.Name);
				record.IsAvailableOffline_ = AvailableOffline;
				// Need to remove the record if already there (the find record is flaky!)
				repositoryService.Remove(record.SingleValue());
				foreach (PropertySyncer syncer in syncers)
				{
					syncer.WriteToRecord(entity, record);
				}
				repositoryService.Add(record.SingleValue());
			}

			// Deletions run last, after all updates and additions.
			foreach (Record toDeleteItem in differences.ToDelete)
			{
				repositoryService.Remove(toDeleteItem.SingleValue());
			}
		}
	}
}
