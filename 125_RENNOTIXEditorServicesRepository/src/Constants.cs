/*
 * String constants naming the repository service and its selection context.
 */
namespace RENNOTIX.Editor.Services.Repository
{
    public static class Constants
    {
        public const string REPOSITORY_SERVICE_NAME = "IRepositoryService";
        public const string REPOSITORY_SELECTION_CONTEXT_NAME = "IRepositoryService";
    }
}
