/*
 * Wraps an editor Entity for listing entrances and stashpoints, exposing its name and a repository
 * ID read from the m_sId property. Static predicates classify entities by supported type and
 * require a non-empty ID. Filter matches separator-split tokens against the name and the ID, and a
 * nested mapper creates view models one-way.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.LoadoutEditor.ViewModels {
    public class RepositoryEntityViewModel:ViewModelBase<RepositoryEntityViewModel, Entity> {
        private static readonly char[] SEPARATORS = {' ', '\t', '\n'};
        /// <summary>
        /// Type names passed to SupportsType to recognise stashpoints and hero entrances.
        /// </summary>
        private static readonly string STASHPOINT_TYPE = "ZStashPointEntity";
        private static readonly string ENTRANCE_TYPE = "ZHeroSpawn";

        public RepositoryEntityViewModel(Entity entity) : base(entity) {
            G2Debug.AssertNotNull(entity);
        }

        public string Name {
            get {
                return model.Name;
            }
        }

        public Entity Entity {
            get {
                return model;
            }
        }

        public string RepositoryIdString {
            get {
                return ExtractRepositoryID(model);
            }
        }

        /// <summary>
        /// Both predicates need the entity to support the type and to carry an m_sId Guid;
        /// otherwise ExtractRepositoryID returns null, which fails the IsNullOrEmpty check.
        /// </summary>
        public static bool IsEntranceEntityWithRepositoryId(Entity entity) {
            if (entity.SupportsType(ENTRANCE_TYPE)) {
                string repositoryId = ExtractRepositoryID(entity);
                return !repositoryId.IsNullOrEmpty();
            }
            return false;
        }

        public static bool IsStashPointEntity(Entity entity)
        {
            if (entity.SupportsType(STASHPOINT_TYPE)) {
                string repositoryId = ExtractRepositoryID(entity);
                return !repositoryId.IsNullOrEmpty();
            }
            return false;
        }

        /// <summary>
        /// Returns the Guid as text, or null when the property is missing or its value is not a
        /// Guid, because the as-cast to Nullable&lt;Guid&gt; then yields no value.
        /// </summary>
        private static string ExtractRepositoryID(Entity entity)
        {
            object rawId;
            if (entity.TryGetPropertyValue("m_sId", out rawId)) {
                Nullable<Guid> idOption = rawId as Nullable<Guid>;
                if (idOption.HasValue) {
                    return idOption.Value.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Each token must occur in the name or the repository ID, and an empty expression accepts
        /// everything. The cast throws for any other candidate type.
        /// </summary>
        public static bool Filter(object candidate, string filterExpression)
        {
            RepositoryEntityViewModel typedCandidate = (RepositoryEntityViewModel)candidate;

            if (filterExpression.IsNullOrEmpty())
            {
                return true;
            }

            string[] filters = filterExpression.Split(SEPARATORS);
            var expressionMatchResults = filters.Select(exp =>
                exp.IsContainedIn(typedCandidate.Name) ||
                exp.IsContainedIn(typedCandidate.RepositoryIdString)
                );
            bool overallResult = expressionMatchResults.All(hasBeenMatched => hasBeenMatched);
            return overallResult;
        }


        /// <summary>
        /// Creates a view model for any entity but refuses the reverse mapping, always returning a
        /// failure.
        /// </summary>
        internal class EntranceEntityViewModelFactory : ViewModelMapper<Entity, RepositoryEntityViewModel>
        {
            public override Result<RepositoryEntityViewModel> TryGetViewModel(Entity entity)
            {
                return Result.Success<RepositoryEntityViewModel>(new RepositoryEntityViewModel(entity));
            }

            protected override Result<Entity> TryGetModel(RepositoryEntityViewModel viewModel)
            {
                return Result.Failure("Extracting model FAILED: ViewModel 'EntranceEntityViewModel' does not support extracting its model.");
            }
        }
    }


}
