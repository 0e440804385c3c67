namespace TelmeVex.TreeList
{
    /// <summary>
    /// Represents the data acess layer (DAL) for an NxTreeList.
    /// </summary>
    public interface ITreeListDataProvider
    {
        /// <summary>
        /// Returns the value for the named column, matching INxTreeListColumn.Name.
        /// </summary>
        object GetData( string columnName );
    } // interface ITreeListDataProvider
}
