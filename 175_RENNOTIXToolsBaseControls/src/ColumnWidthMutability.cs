namespace RENNOTIX.ToolsBase.Controls
{
    /// <summary>
    /// Whether the user may drag a column to a new width.
    /// </summary>
    public enum ColumnWidthMutability
    {
        Resizable,
        Fixed,
        /// <summary>
        /// Resizable by the user, and also widened to fill the space the other columns leave.
        /// </summary>
        Preferred,
        /// <summary>
        /// Resizable by the user (same as Resizable).
        /// </summary>
        Changeable = Resizable,
    }
}
