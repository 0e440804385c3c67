namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    ///   Determines where we should insert the new item
    /// </summary>
    ///
    public enum InsertMode
    {
        /// <summary>
        ///   At mouse position
        /// </summary>
        ///
        AT_CURSOR,

        /// <summary>
        ///   At current play position
        /// </summary>
        ///
        AT_PLAYMARKER
    } ;
}
