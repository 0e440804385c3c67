namespace RENNOTIX.Tools.Services
{
  /// <summary>
  /// Result of a checkout attempt: completed, declined by the user, or an error.
  /// </summary>
  public enum CheckoutState
  {
    CheckedOut,
    Cancelled,
    Failed
  }
}
