namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    ///   What state did we want the selection to be.
    /// </summary>
    ///
    /// <remarks>
    ///   We don't always manage to set the state as requested because
    ///   some things in the sequencer cannot be selected (for example
    ///   it's not possible to select an item on a locked track).
    ///   <para/>
    ///   By passing the desired state to this event handler we can
    ///   store the desired state even when that state can't be applied.
    /// </remarks>
    ///
    public enum DesiredSelectionState
    {
        /// <summary>
        ///   We asked for something to be selected.
        /// </summary>
        ///
        SELECTED,

        /// <summary>
        ///   We asked for something to be unselected.
        /// </summary>
        ///
        NOT_SELECTED
    }
}
