/*
 * Signature for handlers that receive the IPanelService raising its Closing event.
 */
namespace RENNOTIX.Tools.Services
{
  public delegate void ClosingHandler(IPanelService service);
}
