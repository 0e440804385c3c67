namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
  /// <summary>
  /// Base implementation for an algorithm.
  /// </summary>
  public abstract class AlgorithmBase : IAlgorithm
  {
    /// <summary>
    /// Subclasses do the work here; callers always go through Compute.
    /// </summary>
    protected abstract void InternalCompute();

    public void Compute()
    {
      InternalCompute();
    }
  }
}
