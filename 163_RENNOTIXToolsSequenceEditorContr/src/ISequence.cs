/*
 * Root node of the sequence tree. It adds a play range, named change scopes, creation of track
 * groups, bulk deletion of nodes and items, and the change events the editor listens to.
 * TrackLayout subscribes to NodesChanged to rebuild its rows.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  public interface ISequence : ISequenceNode, IDisposable, IHasToolTip, ISelectionItem
  {
    double PlayStart { get; set; }
    double PlayLength { get; set; }
    double MaxPlayLength { get; }


    IDisposable BeginChange(string name);
    ISequenceNode CreateTrackGroup(ISequenceNode under, IEnumerable<ITrack> tracks);

    void DeleteNodes(IEnumerable<ISequenceNode> nodes);

    void DeleteItems(IEnumerable<ITrackItem> items);

    event EventHandler NodesChanged;
    event ItemChangedHandler ItemChanged;
    event G2Utility.GenericDelegates.VoidFunc TracksChanged;
  }
}
