/*
 * Declares the contract of an editor plugin that keeps repository records and master records in
 * observable sets, matches scene entities to records through Guid repository ids, and loads and
 * saves the repository. Callers get assignments for entities from FindRequiredAssignments and pass
 * them to PerformAssignments to apply them. Listeners learn of changes through property-change
 * notifications and three events.
 */
using RENNOTIX.Tools.Editor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services.Repository
{
    public interface IRepositoryService : INotifyPropertyChanged, IPlugin
    {
        /// <summary>
        /// Raised with a function from a repository id to an int, which subscribers call when ids
        /// shared by several entities must be evaluated.
        /// </summary>
        event Action<Func<Guid, int>> DuplicateIdEvaluationRequired;
        event Action<Entity, string, Guid, Guid> RepositoryEntityIdPropertyChanged;
        event Action RepositoryReloaded;

        ObservableSet<Record> Records { get; }
        ObservableSet<MasterRecord> MasterRecords { get; }

        /// <summary>
        /// The handling argument decides whether properties that already hold a value are kept or
        /// overwritten.
        /// </summary>
        IEnumerable<PropertyAssignment> FindRequiredAssignments(IEnumerable<Entity> entities, ExistingValueHandling existingValueHandling);

        VoidResult PerformAssignments( IEnumerable<PropertyAssignment> properties);

        IEnumerable<Record> FindRecords(IEnumerable<string> tags);

        IEnumerable<Record> FindRecords(IEnumerable<Guid> ids);

        Record FindRecord(Guid id);

        bool DoesRecordExist(Guid id);
        IEnumerable<Record> FindRecords(MasterRecord masterRecord);

        MasterRecord FindTemplate( string templateName );

        IEnumerable<Record> Add(IEnumerable<Record> recordsToAdd);

        IEnumerable<Record> Remove(IEnumerable<Record> recordsToRemove);

        VoidResult LoadStatus { get;  }

        VoidResult EnsureSaveable();

        VoidResult SaveRepository();

        int NumEntitiesPerIdOnCurrentScene( Guid repositoryId );

        ObservableSet<Entity> RepositoryEntitiesOnCurrentScene { get; }
        IEnumerable<Entity> FindEntitiesWithRepositoryIdProperty(IEnumerable<Entity> entities);

        IEnumerable<Guid> FindRepositoryIds(Entity entity);


        IEnumerable<Guid> FindUniqueRepositoryIds(Entity entity);
    }
}
