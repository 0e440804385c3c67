namespace RENNOTIX.ToolsBase.Controls
{
    /// <summary>
    /// Whether the user may drag a column to a new width.
    /// </summary>
    public enum ColumnWidthMutability
    {
        Resizable,
        Fixed,
    }
}
