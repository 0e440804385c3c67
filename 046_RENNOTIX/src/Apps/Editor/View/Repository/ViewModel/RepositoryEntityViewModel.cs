using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.Repository.ViewModel
{
    /// <summary>
    /// A scene entity backed by repository IDs: the IDs it holds and their state.
    /// </summary>
    public class RepositoryEntityViewModel : ViewModelBase<RepositoryEntityViewModel, Entity>
    {
        private static readonly char[] SEPARATORS = { ' ', '\t', '\n' };

        private readonly IRepositoryService repository;
        private List<RepositoryIdViewModel> cachedRepositoryIds;
        private RepositoryIdState idState;

        public RepositoryEntityViewModel(Entity entity, IRepositoryService repository) : base(entity)
        {
            G2Debug.AssertNotNull(entity);
            G2Debug.AssertNotNull(repository);
            this.repository = repository;
            UpdateRepositoryIds();
        }

        public Entity Model => model;

        public IEnumerable<RepositoryIdViewModel> CachedRepositoryIds => cachedRepositoryIds;

        public RepositoryIdState IdState => idState;

        public bool IsInActiveBrick => BrickFileConstraints.IsContainedInActiveBrick(model);

        /// <summary>
        /// Re-reads the entity's IDs from the repository service: no ID is UNASSIGNED, an ID that
        /// more than one entity on the scene carries is DUPLICATED.
        /// </summary>
        public void UpdateRepositoryIds()
        {
            cachedRepositoryIds = repository.FindUniqueRepositoryIds(model)
                .Select(id => new RepositoryIdViewModel(id, repository.DoesRecordExist(id)))
                .ToList();
            if (!cachedRepositoryIds.Any())
                idState = RepositoryIdState.UNASSIGNED;
            else if (cachedRepositoryIds.Any(id => repository.NumEntitiesPerIdOnCurrentScene(id.Id) >= 2))
                idState = RepositoryIdState.DUPLICATED;
            else
                idState = RepositoryIdState.HEALTHY;
            RaisePropertyChanged(nameof(CachedRepositoryIds));
            RaisePropertyChanged(nameof(IdState));
        }

        public void RaiseIsInActiveBrickChanged()
        {
            RaisePropertyChanged(nameof(IsInActiveBrick));
        }

        /// <summary>
        /// Every term of the expression must occur (ignoring case) in the entity name or in one of
        /// its repository IDs.
        /// </summary>
        public static bool Filter(object candidate, string filterExpression)
        {
            var viewModel = (RepositoryEntityViewModel)candidate;
            if (string.IsNullOrEmpty(filterExpression))
                return true;

            var texts = viewModel.CachedRepositoryIds.Select(id => id.ToString())
                .Concat(viewModel.Model.Name.SingleValue())
                .Where(text => text != null)
                .ToList();
            return filterExpression.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries)
                .All(term => texts.Any(text => text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
