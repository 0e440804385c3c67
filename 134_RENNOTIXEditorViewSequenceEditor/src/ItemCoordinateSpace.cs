namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    ///   Which coordinate space the value source uses to produce animation data
    /// </summary>
    ///
    internal enum ItemCoordinateSpace
    {
        /// <summary>
        ///   In sequence origin
        /// </summary>
        ///
        SequenceOrigin,

        /// <summary>
        ///   In object-to-world space
        /// </summary>
        ///
        ObjectToWorld,

        /// <summary>
        ///   In object-to-parent space
        /// </summary>
        ///
        ObjectToParent,

        /// <summary>
        ///   Path motion on the animated character's actor
        /// </summary>
        ///
        CharacterRelative,

        /// <summary>
        ///   This is used for tracks and sets whose ranges cannot be mapped to a space
        /// </summary>
        ///
        Invalid
    }
}
