/*
 * Shared base for selection-rectangle active states. Subclasses supply mouse handling and the
 * command name, and they write the protected rectangle fields. The base only exposes those fields
 * through getters, and ItemSelecting is the one settable property. The rectangle holds double T
 * values and a double length alongside int Y values and an int height.
 */
using RENNOTIX.Tools.Base;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal abstract class SelectingStateBase : IActiveState
    {
        protected double selRectLength;
        protected ItemSelecting itemSelecting;
        protected int selRectHeight;
        protected double selRectDragT;
        protected int selRectDragY;
        protected double selRectT1;
        protected int selRectY1;

        public abstract void OnMouseMove(MouseEventArgs e);
        public abstract void OnMouseUp();
        public abstract string CommandName { get; }

        /// <summary>
        /// Starts with no selection mode and an empty rectangle; the remaining fields keep their
        /// default zero.
        /// </summary>
        public SelectingStateBase()
        {
            itemSelecting = ItemSelecting.None;
            selRectHeight = 0;
            selRectLength = 0;
        }

        public ItemSelecting ItemSelecting
        {
            get { return itemSelecting; }
            set { itemSelecting = value; }
        }

        public int SelRectHeight
        {
            get { return selRectHeight; }
        }

        public double SelRectLength
        {
            get { return selRectLength; }
        }

        public double SelRectDragT
        {
            get { return selRectDragT; }
        }

        public double SelRectT1
        {
            get { return selRectT1; }
        }

        public int SelRectY1
        {
            get { return selRectY1; }
        }

        /// <summary>
        /// Virtual so subclasses can release their own resources. Dispose() suppresses
        /// finalization, so the finalizer below runs, and reports through G2Debug.Fail, only when a
        /// state was dropped without Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~SelectingStateBase()
        {
            G2Debug.Fail("Dispose() was not called on this object");
        }
    }
}
