/*
 * Binds the generic owner-drawn list box to engine connection entries.
 */
namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{

 internal sealed class EngineConnectionsListBox :
		OwnerDrawVariableListBox<EngineConnectionsEntry>
	{
	}

}
