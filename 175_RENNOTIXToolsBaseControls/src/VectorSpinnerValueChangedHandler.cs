/*
 * Callback taking the VectorSpinners source and an int index.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void VectorSpinnerValueChangedHandler(VectorSpinners source, int index);
}
