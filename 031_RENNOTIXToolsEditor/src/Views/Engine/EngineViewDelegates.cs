/*
 * Each handler receives the new setting value itself. AxisUpdateHandler receives all three axis
 * flags together, so one call describes the whole axis state.
 */
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
	// Signatures of the EngineView's manipulation-setting events.
	public delegate void AxisUpdateHandler(bool xAxisEnabled, bool yAxisEnabled, bool zAxisEnabled);
	public delegate void CrossingSelectionChangedHandler(bool enabled);
	public delegate void AngleSnappingEnabledChangedHandler(bool enabled);
	public delegate void AngleSnappingIncrementChangedHandler(float increment);
	public delegate void MoveSnappingEnabledChangedHandler(bool enabled);
	public delegate void EditModeChangedHandler(EditMode editMode);
}
