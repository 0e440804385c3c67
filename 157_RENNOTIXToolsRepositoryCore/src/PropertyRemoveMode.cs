/*
 * Chooses whether a property removal is carried out or skipped.
 */
namespace RENNOTIX.Tools.Repository.Core
{
    public enum PropertyRemoveMode
    {
        REMOVE, DO_NOT_REMOVE
    }
}
