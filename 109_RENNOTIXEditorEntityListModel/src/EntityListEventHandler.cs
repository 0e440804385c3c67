/*
 * Delegate for handlers that receive an entity-list index.
 */
namespace RENNOTIX.Editor.EntityListModel
{
	public delegate void EntityListEventHandler(int listIndex);
}
