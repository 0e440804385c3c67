/*
 * Contract for every row in the sequence tree. Nodes link through Parent and SubNodes, and
 * TrackLayout walks them depth-first to build the visible rows. Name and ID feed the layout
 * filters, and the height properties set row sizes. The remaining members carry headers, colours,
 * context commands, drag-and-drop creation and structural edits such as insert, delete, rename and
 * reordering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;
using TelmeVex;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  public interface ISequenceNode : IDisposable, IHasToolTip, ISelectionItem
  {
    string Name { get; }
    string ID { get; }
    bool CanRename { get; }
    bool HasErrors { get; }

    bool CheckNewName(string newname);

    Image Icon { get; }

    string Comment { get; }

    ISequenceNode Parent { get; }

    IEnumerable<ISequenceNode> SubNodes { get; }

    bool CanInsertNode(ISequenceNode node);
    bool CanDeleteChildNode(ISequenceNode node);

    Color CustomBackColor { get; }
    Color CustomForeColor { get; }

    /// <summary>
    /// TrackLayout uses DefaultHeight as the starting row height for non-group nodes and falls back
    /// to 21 when it is zero or negative; EditHeight is the alternate height that SwitchTrackHeight
    /// toggles to.
    /// </summary>
    int DefaultHeight { get; }
    int EditHeight { get; }

    bool FixedHeight { get; }

    void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands);
    bool CanCreateNodesFromDrag(DragEventArgs e, ref string[] nodelabels);
    /// <summary>
    /// Group rows get the fixed height of 23 in TrackLayout, and GetContainer uses this flag to
    /// decide which ancestor a drop goes into.
    /// </summary>
    bool IsTrackGroup { get; }
    ISequenceNode[] CreateNodesFromDrag(DragEventArgs e);
    void InsertNode(ISequenceNode node, ISequenceNode before);
    void DeleteChildNode(ISequenceNode node);
    void Rename(string newName);
    void ChangeComment(string newComment);
    void MoveTrackHeader(ISequenceNode node, ISequenceNode before);
  }
}
