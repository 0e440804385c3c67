/*
 * Represents a problem found in a contract as a deferred message plus a location. The constructor
 * scans the message's format arguments for "line N" and "position N" text, case-insensitively, and
 * stores those numbers, leaving 0 when none is found. The path starts as the fixed JSON String
 * label. Equality and hashing use only path, line and position, so issues with different text at
 * the same location compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using RENNOTIX.Tools.Base;
namespace RENNOTIX.Editor.Services.Online {
  public class ContractIssue : IEquatable<ContractIssue> {
    public const string PATH_STRING = "JSON String";
    private const RegexOptions OPTIONS = RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase;
    //"line XXX"
    private static readonly Regex LINE_REGEX = new Regex(@"line (\d+)", OPTIONS);
    //"position XXX"
    private static readonly Regex POSITION_REGEX = new Regex(@"position (\d+)", OPTIONS);

    /// <summary>
    /// Wraps the format and arguments in a deferred string and chains to the main constructor, so
    /// those arguments are what gets scanned for a location.
    /// </summary>
    public ContractIssue(string format, params object[] args) : this(DeferredString.Format(format, args)) { }

    public ContractIssue(DeferredString issueText) {
      IssueText = issueText;
      ContractPath = PATH_STRING;

      //parse line/position number
      var lineString = ParseLinePosition(issueText.Args);
      LineNumber = lineString.Item1;
      Position = lineString.Item2;
    }

    /// <summary>Pretty string representation   </summary>
    public override string ToString() {
      return string.Format("{0} [{1}({2},{3})]", IssueText, ContractPath, LineNumber, Position);
    }

    public bool Equals(ContractIssue other) {
      if (ReferenceEquals(null, other)) {
        return false;
      }
      if (ReferenceEquals(this, other)) {
        return true;
      }
      // Compares the hashes of path, line and position, so IssueText plays no part.
      return GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) {
        return false;
      }
      if (ReferenceEquals(this, obj)) {
        return true;
      }
      // An exact type check, so an instance of a derived type never equals a ContractIssue here.
      if (obj.GetType() != typeof(ContractIssue)) {
        return false;
      }
      return Equals((ContractIssue)obj);
    }

    public override int GetHashCode() {
      // Each field is folded in by multiplying the running hash and XOR-ing, and unchecked lets
      // the multiplication wrap instead of throwing.
      unchecked {
        var hashCode = ContractPath.GetHashCode();
        hashCode = (hashCode * 397) ^ LineNumber;
        hashCode = (hashCode * 397) ^ Position;
        return hashCode;
      }
    }

    public static bool operator ==(ContractIssue left, ContractIssue right) {
      // The static object.Equals returns true for two nulls and false for one before it calls the
      // override.
      return Equals(left, right);
    }

    public static bool operator !=(ContractIssue left, ContractIssue right) {
      return !Equals(left, right);
    }

    /// <summary>Attempts to match this issue to a line number in the source</summary>
    private static Tuple<int, int> ParseLinePosition(IEnumerable<object> args) {
      var lineNumber = 0;
      var position = 0;
      foreach (var arg in args) {
        var argString = arg.ToString();
        var lineMatch = LINE_REGEX.Match(argString);
        if (lineMatch.Success) {
          // If the digits don't fit an int, TryParse writes 0, so the line number falls back to 0.
          int.TryParse(lineMatch.Groups[1].Value, out lineNumber);
        }
        var positionMatch = POSITION_REGEX.Match(argString);
        if (positionMatch.Success) {
          int.TryParse(positionMatch.Groups[1].Value, out position);
        }
        if (lineMatch.Success && positionMatch.Success) { break; }
      }
      return new Tuple<int, int>(lineNumber, position);
    }

    public string ContractPath { get; set; }

    public int LineNumber { get; private set; }

    public int Position { get; private set; }

    public DeferredString IssueText { get; set; }
  }
}
