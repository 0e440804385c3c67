/*
 * Callback taking the SpinnerButton sender and a decimal change amount.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void SpinningHandler(SpinnerButton sender, decimal change);
}
