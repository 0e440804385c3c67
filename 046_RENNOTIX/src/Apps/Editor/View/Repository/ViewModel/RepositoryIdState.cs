/*
 * Enumerates three id states: healthy, unassigned and duplicated.
 */
namespace RENNOTIX.Apps.Editor.View.Repository.ViewModel
{
    public enum RepositoryIdState 
    {
        HEALTHY,
        UNASSIGNED,
        DUPLICATED
    }
}
