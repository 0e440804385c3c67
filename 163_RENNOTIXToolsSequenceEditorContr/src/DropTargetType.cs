/*
 * Kinds of row that a drag can target: nothing, a track, or a node header.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
  internal enum DropTargetType
  {
    Nothing,
    Track,
    NodeHeader
  }
}
