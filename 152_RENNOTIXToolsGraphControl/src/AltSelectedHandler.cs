/*
 * Delegate for a callback that receives one element, used for AltSelected.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void AltSelectedHandler(IElement element);
}
