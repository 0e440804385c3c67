/*
 * Supplies the tooltip text for an element shown in the editor.
 */
namespace RENNOTIX.Tools.SequenceEditorControl {
  public interface IHasToolTip  {
    string Tooltip { get; }
  }

}
