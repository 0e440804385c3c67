/*
 * Keeps per-node layout state for one sequence (row height, vertical position, expanded and locked
 * flags, zoom ranges) and builds from it the flat, top-to-bottom list of visible rows. From that
 * list it also derives the screen rectangles the editor paints and hit-tests. Construction
 * subscribes to the sequence's NodesChanged event, and each rebuild syncs the node data map with
 * the tree, recomputes the rows and then calls the editor's OnNodesChanged. BeginUpdate and
 * EndUpdate nest so a batch of changes rebuilds only once, and filter setters do not rebuild by
 * themselves. Dispose must be called to drop the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using TelmeVex;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  internal class TrackLayout
  {
    /// <summary>
    /// Width of the splitter strip carved out of the right end of the header width; with the
    /// default 200 the headers get 195 pixels.
    /// </summary>
    public const int TRACK_HEADER_SIZER_WIDTH = 5;
    public const int TRACKS_MIN_WIDTH = 50;
    public const int TIME_LINE_HEIGHT = 35;
    public const int ACTUAL_TIME_KNOB_TOP_HEIGHT = 4;
    public const int TRACK_GROUP_HEIGHT = 23;
    public const int TRACK_EXPAND_BUTTON_SIZE = 15;
    /// <summary>
    /// Used both as the height fallback for nodes reporting a non-positive default and as the lower
    /// bound SwitchTrackHeight accepts.
    /// </summary>
    public const int TRACK_MIN_HEIGHT = 21;
    public const int TRACK_HEADER_INDENT_WIDTH = 16;

    private static Size mActualTimeKnobSize = new Size(8, 11);

    /// <summary>
    /// NodesChanged runs right away so node data and visible rows exist before any query; this
    /// already calls the editor's OnNodesChanged during construction.
    /// </summary>
    internal TrackLayout(SequenceEditorControl editor, ISequence sequence)
    {
      mEditor = editor;
      mSequence = sequence;
      mSequence.NodesChanged += mSequence_NodesChanged;
      NodesChanged();
    }

    /// <summary>
    /// Without this the sequence keeps a reference to the layout and keeps triggering rebuilds and
    /// editor notifications.
    /// </summary>
    internal void Dispose()
    {
      mSequence.NodesChanged -= mSequence_NodesChanged;
    }

    private void mSequence_NodesChanged(object sender, EventArgs e)
    {
      NodesChanged();
    }


    private readonly SequenceEditorControl mEditor;
    public ISequence Sequence { get { return mSequence; } }
    private readonly ISequence mSequence;
    public SequenceEditorControl Editor { get { return mEditor; } }
    /// <summary>
    /// Running sum of visible row heights, which is also the Y where the next row would start.
    /// </summary>
    private int mVisibleHeight = 0;

    /// <summary>
    /// Nesting depth of BeginUpdate; while it is above zero NodesChanged returns without
    /// rebuilding.
    /// </summary>
    private int mUpdating = 0;

    /// <summary>
    /// Y is in layout coordinates (0 is the top of the first row, no scrolling) and is only
    /// refreshed for rows that are visible, so hidden nodes keep an older value.
    /// </summary>
    private class NodeData {
      public ISequenceNode Node;
      public int Y;
      public int Height;
      public bool Expanded = true;
      public bool Locked = false;

      public Dictionary<Type, List<ZoomInfo>> ZoomInfos;

      /// <summary>
      /// For example, a track with DefaultHeight 0 gets 21, and any group gets 23 regardless of its
      /// own default.
      /// </summary>
      public NodeData(ISequenceNode node) {
        Node = node;
        Height = node.IsTrackGroup ? TRACK_GROUP_HEIGHT : node.DefaultHeight;
        if (Height <= 0)
          Height = TRACK_MIN_HEIGHT;
      }
    }

    /// <summary>
    /// Holds an entry for every node in the tree except the sequence itself, including collapsed or
    /// filtered ones, so their expand, lock and height state survives while hidden.
    /// </summary>
    private readonly Dictionary<ISequenceNode, NodeData> mNodeData = new Dictionary<ISequenceNode, NodeData>();
    /// <summary>
    /// Node filters match node.Name at any depth, track filters match node.ID exactly, and the
    /// search filter is an ordinal, case-sensitive substring of node.ID; an empty search string
    /// disables it.
    /// </summary>
    private readonly Set<string> mNodeFilters = new Set<string>();
    private readonly Set<string> mTrackFilters = new Set<string>();
	private String mSearchFilter = "";
    /// <summary>
    /// Filled depth-first, so list order equals top-to-bottom screen order.
    /// </summary>
    private readonly List<ISequenceNode> mVisibleNodes = new List<ISequenceNode>();


    
    /// <summary>
    /// The sequence itself is never a row; only its subtree is added.
    /// </summary>
    private void RecalcVisibleNodes()
    {
      mVisibleNodes.Clear();
      mVisibleHeight = 0;
      foreach (ISequenceNode node in mSequence.SubNodes)
        AddVisibleNode(node);
    }

    /// <summary>
    /// Forces a rebuild when no outer update is open, and only defers it when called inside a
    /// batch; call it after changing filters.
    /// </summary>
    public void RefreshVisibleNodes()
    {
      BeginUpdate();
      EndUpdate();
    }

    /// <summary>
    /// Top-level nodes are never hidden here. A group whose grandparent is non-null and whose name
    /// is not "Situations", or a non-group whose parent is named "Situations", is hidden when it
    /// fails either active test: its ID is missing from the track filters, or it does not contain
    /// the search text. For example, with filters {"A"} and search "X", ID "A" still fails the
    /// second test. All other nodes pass.
    /// </summary>
    public bool IsTrackFiltered(ISequenceNode node) // Überprüft, ob ein Track wegen Filterbestimmungen unsichtbar sein soll.
    {
      if (node.Parent != null) // Nur wenn der Track bzw. die Trackgroup nicht direkt in der Sequenz hängt (z.B. Trackgroup Camera).
      {
		  // Prüft ob ein Filter eingestellt ist
        if (mTrackFilters.Count > 0 || mSearchFilter.Length > 0)
        { 
			//Jetzt muss überprüft werden ob die Node eine Trackgroup ist und nicht die der Situationen
          if (node.IsTrackGroup && node.Parent.Parent != null && node.Name != "Situations")
          {
			  // Wenn die Node nicht im Filter enthalten ist muss sie nicht angezeigt werden.
            if (mTrackFilters.Count > 0 && !mTrackFilters.Contains(node.ID))
            {
              return true;
            }
			// Wenn die Node nicht im Filterstring enthalten ist muss sie nicht angezeigt werden.
            if (mSearchFilter.Length > 0 && !node.ID.Contains(mSearchFilter)) 
            {
              return true;
            }
          }
          if (!node.IsTrackGroup && node.Parent.Name == "Situations")
		  //Das selbe für Situationen
          {
            if (mTrackFilters.Count > 0 && !mTrackFilters.Contains(node.ID))
            {
              return true;
            }
            if (mSearchFilter.Length > 0 && !node.ID.Contains(mSearchFilter))
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// A node dropped by either filter takes its whole subtree with it, and a collapsed node is
    /// listed without its children. Each row gets the running height as Y, so heights 23 then 40
    /// give Y 0 and 23 and a total of 63. The node must already have data, which NodesChanged
    /// guarantees by running CheckExtraData first.
    /// </summary>
    private void AddVisibleNode(ISequenceNode node)
    {
      if (mNodeFilters.Contains(node.Name)) // Haupptrackfilter wie z.B. "Camera","Director","Sound"
      {
        return;
      }

      if (IsTrackFiltered(node))
      {
        return;
      }

      mVisibleNodes.Add(node);

      NodeData nodedata = mNodeData[node];
      nodedata.Y = mVisibleHeight;
      mVisibleHeight += nodedata.Height;

      if (nodedata.Expanded)
        foreach (ISequenceNode n in node.SubNodes)
          AddVisibleNode(n);
    }

    internal void BeginUpdate()
    {
      mUpdating++;
    }

    /// <summary>
    /// Only the outermost EndUpdate triggers the rebuild; unbalanced calls trip the assert.
    /// </summary>
    internal void EndUpdate()
    {
      G2Debug.Assert(mUpdating > 0);
      
      if (--mUpdating == 0)
        NodesChanged();
    }

    /// <summary>
    /// The order matters: data for new nodes must exist before RecalcVisibleNodes indexes
    /// mNodeData, and stale entries are dropped only after the walk. Nodes removed from the tree
    /// lose their expand, lock, height and zoom state and start fresh if added again.
    /// </summary>
    internal void NodesChanged() {
      if (mUpdating != 0)
        return;

      HashSet<ISequenceNode> allNodes = new HashSet<ISequenceNode>();
      CheckExtraData(mSequence, allNodes);

      RecalcVisibleNodes();

      RemoveDataNotNeeded(allNodes);
      mEditor.OnNodesChanged();
    }

    /// <summary>
    /// Zoom ranges for a track are computed once, when its data entry is first created.
    /// </summary>
    private void CheckExtraData(ISequenceNode node, HashSet<ISequenceNode> allNodes) {
      if (!(node is ISequence)) {
        allNodes.Add(node);
        if (!mNodeData.ContainsKey(node)) {
          mNodeData.Add(node, new NodeData(node));

          //Zoom-Info berechnen
          if (node is ITrack)
            UpdateTrackZoomInfos(node as ITrack, false);
        }
      }

      foreach (ISequenceNode n in node.SubNodes)
        CheckExtraData(n, allNodes);
    }

    private void RemoveDataNotNeeded(HashSet<ISequenceNode> allNodes) {
      // The keys are copied into a list first because removing from a dictionary while enumerating
      // it throws.
      List<ISequenceNode> removeit = new List<ISequenceNode>(mNodeData.Keys.Where(node => !allNodes.Contains(node)));
      foreach (ISequenceNode n in removeit)
        mNodeData.Remove(n);
    }

    public IEnumerable<ISequenceNode> VisibleNodes { get { return mVisibleNodes; } }

    /// <summary>
    /// None of the filter setters rebuild rows; a caller must follow with RefreshVisibleNodes or
    /// another rebuild.
    /// </summary>
    public void AddNodeFilter(string nodeName)
    {
      if (!mNodeFilters.Contains(nodeName))
      {
        mNodeFilters.Add(nodeName);
      }
    }

    public void RemoveNodeFilter(string nodeName)
    {
      if (mNodeFilters.Contains(nodeName))
      {
        mNodeFilters.Remove(nodeName);
      }
    }

	public void ClearSearchFilter()
	{
		mSearchFilter = "";
	}

	/// <summary>
	/// Replaces the single search string rather than adding to a set.
	/// </summary>
	public void AddSearchFilter(string trackName)
	{
		mSearchFilter = trackName;
	}


    public void ClearTrackFilter()
    {
      mTrackFilters.Clear();
    }

    public void AddTrackFilter(string trackName)
    {
      if (!mTrackFilters.Contains(trackName))
      {
        mTrackFilters.Add(trackName);
      }
    }

    public bool NodeExists(ISequenceNode node)
    {
      return mNodeData.ContainsKey(node);
    }

    /// <summary>
    /// Counts ancestors between the node and the sequence, so a top-level node is level 0. The node
    /// must lie under this sequence, since the loop only stops on reaching it.
    /// </summary>
    public int GetLevel(ISequenceNode node)
    {
      int level = 0;
      for (ISequenceNode n = node.Parent; n != mSequence; n = n.Parent)
        level++;
      return level;
    }

    public bool IsVisible(ISequenceNode node)
    {
      return mVisibleNodes.Contains(node);
    }

    public int VisibleHeight { get { return mVisibleHeight; } }

    /// <summary>
    /// For unknown nodes the default is returned without the fallback to TRACK_MIN_HEIGHT that
    /// NodeData applies.
    /// </summary>
    public int GetHeight(ISequenceNode node)
    {
      NodeData hnd;
      if (mNodeData.TryGetValue(node, out hnd))
        return hnd.Height;
      else return node.IsTrackGroup ? TRACK_GROUP_HEIGHT : node.DefaultHeight;
    }

    /// <summary>
    /// Returns -1 for nodes without data; a known but hidden node returns its last stored Y.
    /// </summary>
    internal int GetVisiblePos(ISequenceNode node)
    {
      NodeData hnd;
      if (!mNodeData.TryGetValue(node, out hnd))
        return -1;
      return hnd.Y;
    }

    public bool GetExpanded(ISequenceNode node)
    {
      NodeData hnd;
      return mNodeData.TryGetValue(node, out hnd) && hnd.Expanded;
    }

    public void Expand(ISequenceNode node) { SetExpanded(node, true, false); }
    public void Expand(ISequenceNode node, bool all) { SetExpanded(node, true, all); }

    public void ExpandAll()
    {
      BeginUpdate();
      foreach (ISequenceNode node in mSequence.SubNodes)
        SetExpanded(node, true, true);
      EndUpdate();
    }

    public void Collapse(ISequenceNode node) { SetExpanded(node, false, false); }
    public void Collapse(ISequenceNode node, bool all) { SetExpanded(node, false, all); }

    public void CollapseAll()
    {
      BeginUpdate();
      foreach (ISequenceNode node in mSequence.SubNodes)
        SetExpanded(node, false, true);
      EndUpdate();
    }

    /// <summary>
    /// The rebuild is deferred when called inside a BeginUpdate batch, as in ExpandAll, while
    /// EnsureVisible still runs each time.
    /// </summary>
    internal void SetExpanded(ISequenceNode node, bool value, bool all)
    {
      SetExpandedNoUpdate(node, value, all);
      NodesChanged();
      mEditor.EnsureVisible(node);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a node with no data; with all set, every descendant gets the
    /// same flag.
    /// </summary>
    internal void SetExpandedNoUpdate(ISequenceNode node, bool value, bool all) {
      mNodeData[node].Expanded = value;
      if (all)
        foreach (ISequenceNode subnode in node.SubNodes)
          SetExpandedNoUpdate(subnode, value, true);
    }

    public void SwitchExpanded(ISequenceNode node)
    {
      NodeData hnd = mNodeData[node];
      hnd.Expanded = !hnd.Expanded;
      NodesChanged();
      mEditor.EnsureVisible(node);
    }

    /// <summary>
    /// No clamping happens here; SwitchTrackHeight filters out heights below the minimum.
    /// </summary>
    internal void SetTrackHeight(ITrack track, int height)
    {
      NodeData hnd = mNodeData[track];
      hnd.Height = height;
      NodesChanged();
      mEditor.EnsureVisible(hnd.Node);
    }



    public Rectangle GetNodeRect(ISequenceNode node)
    {
      Rectangle r = TracksRect;
      r.Y = mEditor.HitTester.GetNodeY(node);
      r.Height = GetHeight(node);
      return r;
    }

    /// <summary>
    /// Toggles between the default and edit heights: if the current height differs from a non-zero
    /// default it returns to the default, otherwise it goes to EditHeight. With default 21 and edit
    /// 80, 21 becomes 80 and 80 becomes 21. A zero default always yields EditHeight, and any result
    /// below 21 leaves the height unchanged.
    /// </summary>
    internal void SwitchTrackHeight(ITrack track)
    {
      int height = 0;
      if (GetHeight(track) != track.DefaultHeight && track.DefaultHeight != 0)
        height = track.DefaultHeight;
      else
        height = track.EditHeight;

      if (height >= TrackLayout.TRACK_MIN_HEIGHT)
        SetTrackHeight(track, height);
    }

    /// <summary>
    /// Picks the node with the smallest stored Y; on ties the earlier one wins, and an empty input
    /// returns null.
    /// </summary>
    internal ISequenceNode FirstVisible(IEnumerable<ISequenceNode> nodes)
    {
      ISequenceNode res = null;
      int firstY = int.MaxValue;
      foreach (ISequenceNode n in nodes) {
        int y = GetVisiblePos(n);
        if (y < firstY) {
          firstY = y;
          res = n;
        }
      }
      return res;
    }

    /// <summary>
    /// y is in layout coordinates, and each row covers the half-open range from Y to Y plus Height.
    /// </summary>
    internal ISequenceNode GetNodeAtY(int y)
    {
      foreach (ISequenceNode n in mVisibleNodes)
      {
        NodeData nd = mNodeData[n];
        if (y >= nd.Y && y < nd.Y + nd.Height)
          return n;
      }
      return null;
    }

    /// <summary>
    /// Only the upper half of a row matches: a row at Y 100 with height 40 matches y from 100 to
    /// 119, and the lower half returns null.
    /// </summary>
    internal ISequenceNode GetNodeAtYForInsertAfter(int y) {
      foreach (ISequenceNode n in mVisibleNodes) {
        NodeData nd = mNodeData[n];
        if (y >= nd.Y && y < nd.Y + nd.Height / 2)
          return n;
      }
      return null;
    }

    /// <summary>
    /// Since y &lt;= Y already implies y &lt; Y + Height for positive heights, this returns the
    /// first row starting at or below y; with rows at 0, 23 and 63, y = 30 gives the row at 63.
    /// </summary>
    internal ISequenceNode GetNodeAfterY(int y) {
      foreach (ISequenceNode n in mVisibleNodes) {
        NodeData nd = mNodeData[n];
        if (y <= nd.Y && y < nd.Y + nd.Height)
          return n;
      }
      return null;
    }

    /// <summary>
    /// Returns null for the last row or for a node that is not visible.
    /// </summary>
    internal ISequenceNode NextVisibleNode(ISequenceNode node)
    {
      int index = mVisibleNodes.IndexOf(node);
      if (index >= 0 && index + 1 < mVisibleNodes.Count)
        return mVisibleNodes[index + 1];
      return null;
    }

    /// <summary>
    /// A node that is not visible makes the index 0 and returns null; otherwise the scan skips the
    /// node's visible descendants and any other rows with a different parent.
    /// </summary>
    internal ISequenceNode NextVisibleSibling(ISequenceNode node) {
      int index = mVisibleNodes.IndexOf(node) + 1;
      if (index == 0)
        return null;

      while (index < mVisibleNodes.Count) {
        if (mVisibleNodes[index].Parent == node.Parent)
          return mVisibleNodes[index];
        index++;
      }

      return null;
    }

    internal ISequenceNode PrevVisibleNode(ISequenceNode node)
    {
      int index = mVisibleNodes.IndexOf(node);
      if (index > 0)
        return mVisibleNodes[index - 1];
      return null;
    }

    internal ISequenceNode GetContainer(ISequenceNode node)
    {
      if (node == null)
        // drop at end of sequence
        return mSequence;
      else if (node.Parent == null)
        // drop after sequence
        return null;
      else if (node.Parent.IsTrackGroup)
        // drop after track in group
        return node.Parent.Parent;
      else
        // drop after track group
        return node.Parent;
    }

    /// <summary>
    /// Returns the Y of the insertion line. Under the sequence it is the Y of insertBefore or the
    /// end of all rows. Otherwise it starts below insertUnder's row and adds the heights of
    /// following deeper rows until it reaches insertBefore or leaves the subtree. For a group at Y
    /// 0 (height 23) with two 40-pixel children, inserting before the second child gives 63. An
    /// insertUnder that is not visible returns -1.
    /// </summary>
    internal int GetInsertY(ISequenceNode insertUnder, ISequenceNode insertBefore)
    {
      if (insertUnder == mSequence)
        return insertBefore != null ? GetVisiblePos(insertBefore) : mVisibleHeight;

      int index = mVisibleNodes.IndexOf(insertUnder) + 1;
      if (index <= 0)
        return -1;

      int pos = GetVisiblePos(insertUnder);

      pos += mNodeData[insertUnder].Height;

      int undlevel = GetLevel(insertUnder);
      while (index < mVisibleNodes.Count && GetLevel(mVisibleNodes[index]) > undlevel)
      {
        ISequenceNode n = mVisibleNodes[index];
        if (n == insertBefore)
          break;
        pos += mNodeData[n].Height;
        index++;
      }

      return pos;
    }

    /// <summary>
    /// A node counts as under itself.
    /// </summary>
    internal bool IsUnder(ISequenceNode node, ISequenceNode under)
    {
      while (node != null) {
        if (node == under)
          return true;
        node = node.Parent;
      }
      return false;
    }




    /// <summary>
    /// Throws for a node with no data.
    /// </summary>
    public bool IsNodeLocked(ISequenceNode node)
    {
      return mNodeData[node].Locked;
    }


    /// <summary>
    /// Only tracks can be locked; groups are ignored and the editor is not repainted for them.
    /// </summary>
    public void SetLocked(ISequenceNode node, bool locked)
    {
      if (node is ITrack)
      {
        mNodeData[node].Locked = locked;
        mEditor.Invalidate();
      }
    }

    public void SetLocked(IEnumerable<ISequenceNode> nodes, bool locked)
    {
      foreach (ISequenceNode node in nodes)
        if (node is ITrack)
          mNodeData[node].Locked = locked;

      mEditor.Invalidate();
    }



    /// <summary>
    /// X starts at 1 and Y just below the timeline; the width excludes the splitter strip, so width
    /// 200 gives headers 195 wide and the sizer from x 196.
    /// </summary>
    public Rectangle TrackHeadersRect
    {
      get { return new Rectangle(1, TIME_LINE_HEIGHT + 1, mTrackHeaderWidth - TRACK_HEADER_SIZER_WIDTH, mEditor.DisplayHeight - TIME_LINE_HEIGHT); }
    }

    public Rectangle TrackHeadersSizerRect
    {
      get { return new Rectangle(1 + mTrackHeaderWidth - TRACK_HEADER_SIZER_WIDTH, TIME_LINE_HEIGHT + 1, TRACK_HEADER_SIZER_WIDTH, mEditor.DisplayHeight - TIME_LINE_HEIGHT); }
    }

    public Rectangle TracksRect
    {
      // The vertical scrollbar's width is taken off the right edge so tracks never sit under it.
      get { return new Rectangle(1 + mTrackHeaderWidth, TIME_LINE_HEIGHT + 1, mEditor.DisplayWidth - mTrackHeaderWidth - mEditor.VScrollbar.Width, mEditor.DisplayHeight - TIME_LINE_HEIGHT); }
    }

    /// <summary>
    /// Computes Y by summing visible row heights in order instead of reading stored Y, and shifts
    /// the rect up by the scroll value while the scrollbar is enabled. With doindent a level-2 node
    /// moves 32 pixels right and loses as much width. A node that is not visible gives
    /// Rectangle.Empty.
    /// </summary>
    public Rectangle GetNodeHeaderRect(ISequenceNode node, bool doindent)
    {
      Rectangle rect = TrackHeadersRect;
      if (mEditor.VScrollbar.Enabled)
        rect.Y -= mEditor.VScrollbar.Value;

      foreach (ISequenceNode n in VisibleNodes)
      {
        rect.Height = GetHeight(n);
        if (n == node)
        {
          if (doindent)
          {
            int rectIndent = GetLevel(n) * TRACK_HEADER_INDENT_WIDTH;
            rect.X += rectIndent;
            rect.Width -= rectIndent;
          }
          return rect;
        }
        rect.Y += rect.Height;
      }

      return Rectangle.Empty;
    }


    private Rectangle TopLeftRect
    {
      get { return new Rectangle(1, 1, mTrackHeaderWidth, TIME_LINE_HEIGHT); }
    }

    public Rectangle TimeLineRect
    {
      get { return new Rectangle(1 + mTrackHeaderWidth, 1, mEditor.DisplayWidth - mTrackHeaderWidth, TIME_LINE_HEIGHT); }
    }

    /// <summary>
    /// The setter does not validate or repaint; callers handle both.
    /// </summary>
    private int mTrackHeaderWidth = 200;
    public int TrackHeaderWidth
    {
      get
      {
        return mTrackHeaderWidth;
      }
      set
      {
        mTrackHeaderWidth = value;
      }
    }

    /// <summary>
    /// Narrows the timeline by the scrollbar width plus 1 and moves it down 3 while shrinking it by
    /// 4, so with a 35-pixel timeline it spans y 4 to 35.
    /// </summary>
    public Rectangle TimeLineHitRect
    {
      get {
        Rectangle rect = TimeLineRect;
        rect.Width -= (mEditor.VScrollbar.Width + 1);
        rect.Y += 3;
        rect.Height -= ACTUAL_TIME_KNOB_TOP_HEIGHT;
        return rect;
      }
    }

    /// <summary>
    /// A 5-pixel strip from two pixels left of the play-start pixel to two pixels right of it.
    /// </summary>
    public Rectangle PlayRangeStartRect
    {
      get
      {
        Rectangle rect = TimeLineHitRect;
        rect.X = mEditor.Time.SecondsToClientPixelXFloor(mSequence.PlayStart) - 2;
        rect.Width = 5;
        return rect;
      }
    }

    public Rectangle PlayRangeEndRect
    {
      get
      {
        Rectangle rect = TimeLineHitRect;
        rect.X = mEditor.Time.SecondsToClientPixelXFloor(mSequence.PlayEnd()) - 2;
        rect.Width = 5;
        return rect;
      }
    }

    /// <summary>
    /// The 8x11 knob is centred on the current-time pixel and bottom-aligned with the hit rect, so
    /// with bottom 35 it starts at y 24. Intersecting with the hit rect clips it, and a time fully
    /// outside gives Rectangle.Empty.
    /// </summary>
    public Rectangle ActualTimeKnobRect
    {
      get
      {
        int half = mActualTimeKnobSize.Width / 2;
        Rectangle cliprect = TimeLineHitRect;
        Rectangle result = Rectangle.Empty;
        result.X = mEditor.Time.SecondsToClientPixelXFloor(mEditor.CurrentTime) - half;
        result.Y = cliprect.Bottom - mActualTimeKnobSize.Height;
        result.Size = mActualTimeKnobSize;
        result.Intersect(cliprect);
        return result;
      }
    }

    /// <summary>
    /// Adds the track's layout Y minus the timeline height to the rect from GetItemRect.
    /// </summary>
    public Rectangle GetItemRectAbsolute(ITrackItem item, bool withLoops)
    {
      Rectangle rect = GetItemRect(item, withLoops);
      int total_y = GetVisiblePos(item.Track) - TrackLayout.TIME_LINE_HEIGHT;
      rect.Y += total_y;

      return rect;
    }

    /// <summary>
    /// The right pixel is inclusive, so a start at pixel 100 and an end at 149 give width 50. With
    /// loops, the end time comes from CalcItemEndTime instead of Start plus Length, and the rect is
    /// inset 1 pixel at the top and 2 at the bottom inside the track row.
    /// </summary>
    public Rectangle GetItemRect(ITrackItem item, bool withloops)
    {
      Rectangle rect = GetNodeRect(item.Track);

      rect.X = mEditor.Time.SecondsToClientPixelXFloor(item.Start);

      int right;
      if (withloops)
        right = mEditor.Time.SecondsToClientPixelXFloor(mEditor.TrackItems.CalcItemEndTime(item));
      else
        right = mEditor.Time.SecondsToClientPixelXFloor(item.Start + item.Length);

      rect.Width = right - rect.X + 1;
      rect.Y += 1;
      rect.Height -= 3;

      return rect;
    }

    public Size ActualTimeKnobSize
    {
      get { return mActualTimeKnobSize; }
    }








    /// <summary>
    /// A value type, so changing a stored range means writing a new element back into the list, as
    /// SetDisplayValueRange does.
    /// </summary>
    private struct ZoomInfo
    {
      public double MinDispValue, MaxDispValue;
    }





    /// <summary>
    /// Dropping the stored entry makes UpdateTrackZoomInfos refit this type and push the new ranges
    /// to every matching editor.
    /// </summary>
    public void ResetZoomInfo(ITrack track, Type edtype)
    {
      if (track.CanZoomEditor(edtype))
      {
        NodeData hnd = mNodeData[track];

        //Track-ZoomInfos löschen
        if (hnd.ZoomInfos != null)
          hnd.ZoomInfos.Remove(edtype);

        //Track-ZoomInfos neu berechnen lassen
        UpdateTrackZoomInfos(track, false);
      }
    }

    /// <summary>
    /// For the first item of each zoomable editor type that has no entry, or every type when
    /// forced, each area's range is merged with the same area of all later items of that type. The
    /// result is widened to at least 1 around its midpoint, padded by a tenth of its width on both
    /// sides, stored, and pushed via SetZoom to that item and the later ones. For example, [0,4]
    /// and [2,10] give [0,10], then [-1,11].
    /// </summary>
    public void UpdateTrackZoomInfos(ITrack track, bool forceUpdate)
    {
      NodeData hnd = mNodeData[track];
      if (hnd.ZoomInfos == null)
        hnd.ZoomInfos = new Dictionary<Type,List<ZoomInfo>>();

      List<ITrackItem> leftItems = new List<ITrackItem>(track.Items);
      var updatedTypes = new HashSet<Type>();

      for (int i = 0; i < leftItems.Count; i++)
      {
        ITrackItemEditor leftEditor = leftItems[i].Editor;
        if (leftEditor == null)
          continue;

        Type leftType = leftEditor.GetType();
        if (!track.CanZoomEditor(leftType))
          continue;

        // updatedTypes stops a later item of an already processed type from computing again in the
        // same call, and the short-circuit only records types that actually need an update.
        if ((!hnd.ZoomInfos.ContainsKey(leftType) || forceUpdate) && updatedTypes.Add(leftType))
        {
          List<ZoomInfo> infos = new List<ZoomInfo>();

          // The area count comes from the first item of the type, and later editors of that type
          // are queried with the same area index.
          for (int iDes = 0; iDes < leftItems[i].Editor.NumAreas; iDes++)
          {
            ZoomInfo info = new ZoomInfo();
            leftEditor.GetValueRange(iDes, out info.MinDispValue, out info.MaxDispValue);

            //rechten Editor mit gleichem Typ suchen
            for (int r = i + 1; r < leftItems.Count; r++)
            {
              ITrackItemEditor rightEditor = leftItems[r].Editor;

              double destmin, destmax;
              if (rightEditor == null || rightEditor.GetType() != leftEditor.GetType())
                continue;

              rightEditor.GetValueRange(iDes, out destmin, out destmax);

              if (destmin < info.MinDispValue)
                info.MinDispValue = destmin;
              if (destmax > info.MaxDispValue)
                info.MaxDispValue = destmax;
            }

            // For example, [5, 5.4] has width 0.4 and midpoint 5.2, becomes [4.7, 5.7] with width
            // 1, and after padding ends as [4.6, 5.8].
            double width = info.MaxDispValue - info.MinDispValue;
            if (width < 1)
            {
              //Bei zu geringem Anzeigebereich, Bereich so anpassen, dass mindestens 1 Einheit angezeigt wird.
              double mid = info.MinDispValue + width * 0.5;
              info.MaxDispValue = mid + 0.5;
              info.MinDispValue = mid - 0.5;

              width = 1;
            }

            info.MinDispValue -= width / 10.0;
            info.MaxDispValue += width / 10.0;

            //Info eintragen
            infos.Add(info);

            for (int r = i; r < leftItems.Count; r++)
            {
              ITrackItemEditor rightEditor = leftItems[r].Editor;
              if (rightEditor != null && rightEditor.GetType() == leftEditor.GetType())
                rightEditor.SetZoom(iDes, info.MinDispValue, info.MaxDispValue);
            }
          }

          // On a forced update the existing list is replaced with the new values.
          hnd.ZoomInfos[leftType] = infos;
        }
      }
    }


    /// <summary>
    /// Computes ranges lazily on first request; a forced request refits every zoomable type on the
    /// track, not only editortype. The area must be below the stored count for that type.
    /// </summary>
    public void GetDisplayValueRange(ITrack track, Type editortype, int area, out double mindispvalue, out double maxdispvalue, bool forceZoomInfoUpdate)
    {
      NodeData hnd = mNodeData[track];
      // ZoomInfos is created when a track's data entry first appears, so this holds for any track
      // the layout has seen.
      G2Debug.Assert(hnd.ZoomInfos != null);

      if (!hnd.ZoomInfos.ContainsKey(editortype) || forceZoomInfoUpdate)
        UpdateTrackZoomInfos(track, forceZoomInfoUpdate);
      G2Debug.Assert(hnd.ZoomInfos.ContainsKey(editortype));

      ZoomInfo info = hnd.ZoomInfos[editortype][area];
      mindispvalue = info.MinDispValue;
      maxdispvalue = info.MaxDispValue;
    }

    /// <summary>
    /// Only the stored range changes; editors keep their current zoom until SetZoom is called on
    /// them elsewhere. The type's entry must already exist, with area as a valid index.
    /// </summary>
    public void SetDisplayValueRange(ITrack track, Type editortype, int area, double mindispvalue, double maxdispvalue)
    {
      NodeData hnd = mNodeData[track];
      G2Debug.Assert(hnd.ZoomInfos != null);
      G2Debug.Assert(hnd.ZoomInfos.ContainsKey(editortype));

      ZoomInfo info = new ZoomInfo() { MinDispValue = mindispvalue, MaxDispValue = maxdispvalue };
      
      hnd.ZoomInfos[editortype][area] = info;
    }
  }
}
