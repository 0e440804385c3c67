namespace memorytrackerinternals
{
    /// <summary>
    /// An interface for the RID64 resolver that the memory tracker can use.
    /// </summary>
    internal interface IRID64Resolver
    {
        /// <summary>
        /// Returns false when the id cannot be resolved; result is then not a name to rely on.
        /// </summary>
        bool TryResolveRID64(ulong rid64, out string result);
    }
}
