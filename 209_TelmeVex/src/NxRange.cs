namespace TelmeVex
{
    /// <summary>
    /// Represents a range between a start and an end value.
    /// </summary>
    public struct NxRange<T>
    {
        /// <summary>
        /// Nothing orders Start and End, so Start may come after End.
        /// </summary>
        public T Start;
        public T End;
    }
}
