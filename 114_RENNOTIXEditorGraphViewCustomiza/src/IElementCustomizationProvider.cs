/*
 * Declares what a customization provider offers: an event raised when graph elements are rebuilt,
 * and a lookup from entity to graph element.
 */
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public delegate void GraphElementsRebuiltHandler();

    public interface IElementCustomizationProvider
    {
        event GraphElementsRebuiltHandler GraphElementsRebuilt;

        IElement GetGraphElementFromEntity(Entity entity);
    }
}
