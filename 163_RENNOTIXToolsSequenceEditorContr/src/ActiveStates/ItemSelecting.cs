/*
 * Item selection mode: either no selection or a rectangle selection.
 */
namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal enum ItemSelecting
    {
        None,
        Rectangle
    };
}
