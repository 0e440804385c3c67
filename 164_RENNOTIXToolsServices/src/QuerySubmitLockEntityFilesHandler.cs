/*
 * Signature for handlers of the QuerySubmitLockEntityFiles query event.
 */
namespace RENNOTIX.Tools.Services
{
  public delegate void QuerySubmitLockEntityFilesHandler(QuerySubmitLockEntityFilesEventArgs args);
}
