namespace RENNOTIX.Tools.SequenceEditorControl
{
    /// <summary>
    /// Marks what the control's Selection can hold: sequences, nodes, items and item handles.
    /// </summary>
    public interface ISelectionItem
    {
    }
}
