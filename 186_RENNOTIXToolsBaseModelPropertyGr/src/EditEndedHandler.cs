/*
 * Signature for callbacks told which fly-out editor finished editing.
 */
namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public delegate void EditEndedHandler(IFlyOutPropertyEditorControl source);
}
