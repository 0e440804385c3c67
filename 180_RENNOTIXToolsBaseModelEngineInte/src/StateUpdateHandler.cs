/*
 * Callback that receives state strings keyed by entity reference.
 */
using RENNOTIX.Tools.EntityModel;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void StateUpdateHandler(IDictionary<EntityReference, string> stateUpdates);
}
