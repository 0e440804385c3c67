/*
 * Joins a relative reference onto an absolute base, first forcing a trailing slash.
 */
using System;

namespace RENNOTIX.Tools.G2Utility {
  public static class UriUtil {
    public static Uri Combine(string baseUri, string relativeUri) {
      if (!baseUri.EndsWith("/")) {
        baseUri += "/";
      }
      return new Uri(new Uri(baseUri, UriKind.Absolute), relativeUri);
    }
  }
}
