/*
 * Signature for handlers of the QueryCheckoutEntityFiles query event.
 */
namespace RENNOTIX.Tools.Services
{
  public delegate void QueryCheckoutEntityFilesHandler(QueryCheckoutEntityFileEventArgs args);
}
