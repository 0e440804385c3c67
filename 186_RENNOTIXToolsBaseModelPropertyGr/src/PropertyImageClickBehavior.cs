/*
 * Choices for what clicking a property's drawn image does.
 */
namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public enum PropertyImageClickBehavior
    {
        DoNothing,

        InvokeExternalEditor,

        Custom
    }
}
