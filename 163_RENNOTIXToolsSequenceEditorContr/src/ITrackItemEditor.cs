/*
 * Inline editor drawn inside one item's rectangle, holding NumAreas value areas that each have a
 * value range. TrackLayout reads each area's range with GetValueRange and pushes one shared
 * display range back with SetZoom, using the same area index on every editor of the same type on a
 * track. The other members handle painting, hit testing, handle selection and dragging, and mouse
 * input.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using TelmeVex;

namespace RENNOTIX.Tools.SequenceEditorControl {
  public interface ITrackItemEditor
  {
    ITrackItem Item { get; }
    void Init(SequenceEditorControl editor, NotifyHandler<ITrackItemEditor> repainthandler);

    int NumAreas { get; }

    Size Size { get; set; }

    /// <summary>
    /// TrackLayout merges these ranges across all items on a track whose editors share a type, so
    /// area indexes must mean the same thing for every editor of one type.
    /// </summary>
    void GetValueRange(int area, out double minvalue, out double maxvalue);
    void SetZoom(int area, double mindisplayvalue, double maxdisplayvalue);
    
    void Paint(Graphics g, bool loop);

    ITrackItemHandle HitTest(Point pos);
    int HitTestArea(Point pos);

    IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect);
    void Select(ITrackItemHandle handle);
    void Unselect(ITrackItemHandle handle);
    
    void BeginDragHandles();
    void EndDragHandles();
    
    ITrackItemHandle CreateNewControlPointAt(Point pos);
    void DeleteHandles(IEnumerable<ITrackItemHandle> handles);
    bool HandleMouseDown(MouseEventArgs e, Rectangle itemRect);

    void MouseEnter();
    void MouseLeave();
    
    IEnumerable<ToolStripItem> GetContextCommands(SequenceEditorControl editor);
  }
}
