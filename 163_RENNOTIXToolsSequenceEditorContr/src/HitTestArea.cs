/*
 * Regions a hit test in the editor can report: the timeline and its markers, the title (header)
 * area parts, group rows, and track-area parts such as items, handles and item ends.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
  public enum HitTestArea
  {
    Nothing,

    Timeline,
    PlayRangeStart,
    PlayRangeEnd,
    ActualTimeKnob,

    GroupTitleArea,

    TrackTitleArea,
    TitleAreaExpandNodeButton,
    TitleAreaIndent,
    TitleAreaEmptySpace,
    TitleAreaTrackBottom,
    TitleAreaSplitter,

    Group,

    TrackBackground,
    TrackBottom,
    TrackItem,
    TrackItemHandle,
    TrackItemEnd
  }
}
