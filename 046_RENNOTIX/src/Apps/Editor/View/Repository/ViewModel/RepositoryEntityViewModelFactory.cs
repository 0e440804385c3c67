/*
 * Maps each entity to a new RepositoryEntityViewModel built with the repository given at
 * construction. It never reports failure, and the view model reads the entity's IDs when it is
 * made.
 */
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Apps.Editor.View.Repository.ViewModel
{
    /// <summary>
    /// Makes a RepositoryEntityViewModel for each entity, reading its IDs from the given repository.
    /// </summary>
    public class RepositoryEntityViewModelFactory : ViewModelMapper<Entity, RepositoryEntityViewModel>
    {
        private readonly IRepositoryService repository;

        public RepositoryEntityViewModelFactory(IRepositoryService repository)
        {
            G2Debug.AssertNotNull(repository);
            this.repository = repository;
        }

        public override Result<RepositoryEntityViewModel> TryGetViewModel(Entity entity)
        {
            // There is no cache, so asking twice for one entity yields two separate view models.
            return Result.Success(new RepositoryEntityViewModel(entity, repository));
        }
    }
}
