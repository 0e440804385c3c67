namespace RENNOTIX.Tools.Services
{
  /// <summary>
  /// Result of a checkout attempt: completed, declined by the user, an error, or done for only some files.
  /// </summary>
  public enum CheckoutState
  {
    CheckedOut,
    Cancelled,
    Failed,
    PartiallySucceeded
  }
}
