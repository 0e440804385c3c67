/*
 * Builds a name not already taken by adding a number after a desired string. One path asks a
 * caller predicate, trying the bare string first and then counting suffixes up from a start index.
 * The other scans existing strings, collects the numbers already following the prefix and
 * separator, and hands out the lowest free indices, formatted by GetIndexedName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility {
  public static class UniqueStringGenerator {
    public delegate bool IsStringUniqueDelegate(string s);

    public static string Generate(string desiredString,
      IsStringUniqueDelegate isStringUnique) {

      return Generate(desiredString, 1, "{0}", isStringUnique);
    }

    public static string Generate(string desiredString,
      int initialIndex, string postfixFormat,
      IsStringUniqueDelegate isStringUnique) {

      // The bare string is returned unchanged when free, so a suffix appears only on collision;
      // "Item" taken and "Item1" free gives "Item1".
      if (isStringUnique(desiredString)) {
        return desiredString;
      }

      int pendingIndex = initialIndex;
      StringBuilder sb = new StringBuilder();
      sb.Append(desiredString);
      while (true) {
        // Cutting back to the base length drops the previous attempt's suffix before the next
        // index is formatted.
        sb.Length = desiredString.Length;
        sb.AppendFormat(postfixFormat, pendingIndex);
        if (isStringUnique(sb.ToString())) {
          return sb.ToString();
        }
        ++pendingIndex;
      }
    }

    public static string Generate(string desiredString,
      IEnumerable<string> existingStrings) {

      return Generate(desiredString, string.Empty, 0, existingStrings);
    }

    public static string Generate(string desiredString,
      string separator, int zeroPrefixLength, 
      IEnumerable<string> existingStrings) {

      return Generate(desiredString, separator, zeroPrefixLength,
        existingStrings, 1).First();
    }

    public static IEnumerable<string> Generate(string desiredString,
        string separator, int zeroPrefixLength,
        IEnumerable<string> existingStrings, int count) {

      Dictionary<int, bool> usedIndices = new Dictionary<int, bool>();
      foreach (string s in existingStrings) {
        int num;
        // An entry counts only when its remainder after prefix and separator parses as an integer:
        // with "Item" and no separator, "Item3" marks 3, "Itemx" is ignored.
        if (s.StartsWith(desiredString) &&
          s.Length > (desiredString.Length + separator.Length) &&
          Int32.TryParse(s.Substring(desiredString.Length + separator.Length), out num)) {
          usedIndices[num] = true;
        }
      }

      // With 1 and 3 used and count 2, the loop yields 2, then 4.
      int newIndex = 1;
      while (count-- > 0) {
        while (usedIndices.ContainsKey(newIndex)) {
          ++newIndex;
        }
        yield return GetIndexedName(desiredString, separator, zeroPrefixLength, newIndex);
        // Recording the yielded index keeps later results in the same enumeration from repeating
        // it.
        usedIndices[newIndex] = true;
        ++newIndex;
      }
    }

    public static string GetIndexedName(string desiredString, int index) {
      return GetIndexedName(desiredString, string.Empty, 0, index);
    }

    public static string GetIndexedName(string desiredString,
      string separator, int zeroPrefixLength, int index) {

      StringBuilder sb = new StringBuilder();
      sb.Append(desiredString);
      sb.Append(separator);
      // A positive length pads with the "D" format, so index 7 with length 3 gives "007".
      if (zeroPrefixLength == 0) {
        sb.Append(index.ToString());
      }
      else {
        G2Debug.Assert(zeroPrefixLength > 0);
        sb.Append(index.ToString(string.Format("D{0}", zeroPrefixLength)));
      }
      return sb.ToString();
    }
  }
}
