/*
 * Names the kinds of change made to repository entries and properties.
 */
namespace RENNOTIX.Tools.Repository.Core
{
    public enum OperationType
    {
        CREATE_ENTRY, DELETE_ENTRY, CHANGE_PROPERTY, ADD_TO_SET_PROPERTY, REMOVE_FROM_SET_PROPERTY
    }
}
