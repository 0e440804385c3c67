namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Collections.Generic;
  using System.Text;
  using RENNOTIX.Base.Model.Errors;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;
  using ResourceID=RENNOTIX.Tools.G2Utility.ResourceID;
  using Set=RENNOTIX.Tools.G2Utility.Set<RENNOTIX.Tools.G2Utility.ResourceID>;

  /// <summary>
  /// This utility class detects illegal cyclic references (at runtime only!) and
  /// breaks the cycle by dropping the cyclic reference from the resource that
  /// references it.
  /// This is technically a hack as we actually should prevent illegal dependency
  /// references entirely. However there are a lot of mistakes in the resource system
  /// that make cycles inevitable.
  /// </summary>
  public sealed class CycleFixer {

    private readonly IRuntimeResourceNode baseNode;
    private readonly Set safeReferences;
    private readonly ICollection<ErrorMessage> errors = new List<ErrorMessage>();
    private readonly Stack<ResourceID> stack = new Stack<ResourceID>();

    /// <summary>
    /// This constructor is the only way you can use this class.
    /// The references given in must be all precomputed references for the give resource
    /// (in other words the references needed before any cycles were fixed).
    /// This constructor does the work of fixing the cycles. When this constructor returns
    /// the Errors collection will be updated and hence one can tell if anything got fixed.
    /// </summary>
    /// <param name="baseNode">The resource we want to check for cyclic references</param>
    /// <param name="references">All defined resource dependencies from node as identified by
    /// RuntimeResourceReferences.GetDependenciesOrError(...).DependentIDs</param>
    public CycleFixer(IRuntimeResourceNode baseNode,
                      IEnumerable<ResourceID> references) {
      this.baseNode = baseNode;
      // The set is a private copy, so trimming never alters the caller's sequence.
      this.safeReferences = new Set(references);
      // All trimming happens here; SafeReferences and Errors are final once the constructor
      // returns.
      VisitAndTrimCyclicReferences(baseNode);
    }

    /// <summary>
    /// The compiled set of resource dependencies with all cyclic references
    /// removed.
    /// You must evaluate this collection to make sure this CycleFixer has run.
    /// Please note that you probably do not have to worry about this as
    /// RuntimeResourceReferences uses this class in the preferred way.
    /// </summary>
    public IEnumerable<ResourceID> SafeReferences {
      get { return safeReferences; }
    }

    public IEnumerable<ErrorMessage> Errors {
      get { return errors; }
    }

    /// <summary>
    /// Walks upward through Users from the base node. Any node reached that is also a direct
    /// reference of the base node would close a loop, so it is dropped from the safe set and
    /// reported once.
    /// </summary>
    private void VisitAndTrimCyclicReferences(IRuntimeResourceNode node) {
      // After removal the same ID is no longer in the set, so a node reached by several paths
      // yields one warning only.
      if (safeReferences.Contains(node.ID)) {
        safeReferences.Remove(node.ID);
        var errorMessage = new StringBuilder();
        errorMessage.Append("Reference ").Append(node.ID);
        errorMessage.Append(" was removed because it would cause the following cycle:\r\n");
        errorMessage.Append("\t").Append(node.ID).Append(" ->\r\n");
        // Stack enumerates newest first, so the chain prints from the nearest user back to the
        // base node. For example, base B, user U and reference R give R -> U -> B -> R.
        foreach (var stackItem in stack) {
          errorMessage.Append("\t").Append(stackItem).Append(" ->\r\n");
        }
        errorMessage.Append("\t").Append(node.ID);
        // The warning is tied to the base node, not to the node that was removed.
        errors.Add(new ErrorMessage(errorMessage.ToString(), new ResourceOrigin(baseNode.ID),
                                    Severity.Warning));
      }

      stack.Push(node.ID);
      // The walk has no visited set, so a node reached by several paths is walked again each time.
      foreach (var reference in node.Users) {
        var referenceNode = reference.Source as IRuntimeResourceNode;
        if (referenceNode != null) {
          VisitAndTrimCyclicReferences(referenceNode);
        }
      }
      stack.Pop();
    }

  }
}
