using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  /// <summary>
  /// Repräsentiert ein Element auf einem <see cref="ITrack"/>, das der Benutzer manipulieren kann.
  /// </summary>
  public interface ITrackItem : IDisposable, IHasToolTip, ISelectionItem
  {
    double Start { get; }
    double Length { get; }

    /// <summary>
    /// Behaviour flags for this item.
    /// </summary>
    TrackItemOptions Options { get; }

    /// <summary>
    /// Der Track, zu dem das Item gehört.
    /// </summary>
    ITrack Track { get; }
    /// <summary>
    /// Loops extend the drawn end time beyond Start plus Length.
    /// </summary>
    int LoopCount { get; }


    /// <summary>
    /// Ein Text, der im Editor angezeigt wird.
    /// </summary>
    string DisplayText { get; }


    TrackItemDisplayTextTruncate TruncateEnd { get; }

    TrackItemTextAlignment TextAlignment { get; }


    string Comment { get; set; }
    string Name { get; set; }

    ITrackItemEditor Editor { get; }

    Color CustomBackColor { get; }
    Color CustomForeColor { get; }

    TrackItemRangePaintInfo RangePaintInfo { get; }
    TrackItemBorderPaintInfo BorderPaintInfo { get; }

    bool HasErrors { get; }
    bool AcceptsDraggedObjects { get; }

    IEnumerable<ErrorMessage> ErrorMessages { get; }

    IEnumerable<ToolStripItem> GetContextCommands();

    /// <summary>
    /// May change wantedSize; with suggestSize the item can propose an acceptable size.
    /// </summary>
    bool CanResize(ref double wantedSize, bool suggestSize);
  }
}
