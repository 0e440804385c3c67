/*
 * Maps a selection to manipulator entity types and derives edit modes from those types. It also
 * checks, or tries to ensure, that the given entities can be manipulated. The try call returns
 * nothing, so its outcome is read through QueryCanManipulate.
 */
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public interface IManipulatorProvider
	{
		IEnumerable<ResourceID> GetManipulatorEntityTypesFromSelection(IEnumerable<EntityReference> selected, EditMode editMode);

		bool SupportsSelectionChange(ResourceID manipulatorEntityType);
		EditMode GetEditModeFromManipulatorEntityType(ResourceID manipulatorEntityType);

		void TryEnsureCanManipulate(ResourceID manipulatorEntityType, IEnumerable<EntityReference> entityReferences);

		bool QueryCanManipulate(ResourceID manipulatorEntityType, IEnumerable<EntityReference> entityReferences);
	}
}
