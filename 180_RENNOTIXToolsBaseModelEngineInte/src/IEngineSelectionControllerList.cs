/*
 * Sets the selected entity references for the scope given by a scope path.
 */
using RENNOTIX.Tools.EntityModel;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public interface IEngineSelectionControllerList
	{
		void SetSelected(List<ulong> scopePath, IEnumerable<EntityReference> selected);
	}
}
