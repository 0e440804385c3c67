/*
 * Text property editor whose text box accepts drops and sends DragOver and DragDrop to virtual
 * methods. By default these call the delegates given to the public constructor, and a subclass may
 * override them instead. Context-menu extension works the same way, through a settable delegate.
 * Exceptions thrown by drag handlers are caught and reported through G2Debug.Fail, so they do not
 * escape into the Windows Forms drag loop.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using PropertyGrid = RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// Base class for derived property editors to implement specific
    /// drag and drop behaviors
    /// </summary>
    public class TextualPropertyEditorWithDragAndDrop : TextualPropertyEditor, PropertyGrid.IPropertyDragDropHandler, PropertyGrid.IPropertyContextMenuExtender
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TextualPropertyEditorWithDragAndDrop(Editing editing, Alignment alignment,
                                               PropertyValueConverter valueToString, PropertyTextConverter stringToValue,
                                               DragOperationHandler onDragOver, DragOperationHandler onDragDrop)
            : base(editing, alignment, valueToString, stringToValue)
        {
            dragOverHandler = onDragOver;
            dragDropHandler = onDragDrop;
        }

        #region IPropertyDragDropHandler Members

        /// <summary>
        /// A null delegate makes this a no-op, so the event's Effect is left as the caller set it.
        /// </summary>
        public virtual void OnDragOver(PropertyGrid.IPropertyWrapper target, System.Windows.Forms.DragEventArgs e)
        {
            if (dragOverHandler != null)
            {
                dragOverHandler(target, e);
            }
        }

        public virtual void OnDragDrop(PropertyGrid.IPropertyWrapper target, System.Windows.Forms.DragEventArgs e)
        {
            if (dragDropHandler != null)
            {
                dragDropHandler(target, e);
            }
        }
        #endregion

        #region IPropertyContextMenuExtender Members

        /// <summary>
        /// Called with the grid's menu. It does nothing unless ContextMenuExtendHandler has been
        /// set.
        /// </summary>
        public virtual void ExtendContextMenu(PropertyGrid.IPropertyWrapper target, System.Windows.Forms.ContextMenuStrip menu)
        {
            if (contextMenuExtendHandler != null)
            {
                contextMenuExtendHandler(target, menu);
            }
        }

        #endregion

        public ContextMenuExtendHandler ContextMenuExtendHandler
        {
            get { return contextMenuExtendHandler; }
            set { contextMenuExtendHandler = value; }
        }

        #region Private section

        /// <summary>
        /// For subclasses that override the drag methods instead of passing delegates.
        /// </summary>
        protected TextualPropertyEditorWithDragAndDrop(Editing editing, Alignment alignment,
            PropertyValueConverter valueToString, PropertyTextConverter stringToValue)
            : base(editing, alignment, valueToString, stringToValue)
        {
            // Null constructor
            dragOverHandler = null;
            dragDropHandler = null;
        }

        protected override void InitTextBox(TextBox textBox)
        {
            // Windows Forms raises DragOver and DragDrop only when AllowDrop is true. The handlers
            // pass Target, not the sender, to the virtual methods.
            textBox.AllowDrop = true;
            textBox.DragOver += new DragEventHandler(textBox_DragOver);
            textBox.DragDrop += new DragEventHandler(textBox_DragDrop);
        }

        private void textBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                // Target is read when the drop happens, so it reflects the editor's current
                // target.
                OnDragDrop(Target, e);
            }
            catch (Exception ex)
            {
                G2Debug.Fail(ex.ToString());
            }
        }

        private void textBox_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                OnDragOver(Target, e);
            }
            catch (Exception ex)
            {
                G2Debug.Fail(ex.ToString());
            }
        }

        private readonly DragOperationHandler dragOverHandler;
        private readonly DragOperationHandler dragDropHandler;

        /// <summary>
        /// Can be replaced at any time, unlike the drag delegates, which are fixed at construction.
        /// </summary>
        private ContextMenuExtendHandler contextMenuExtendHandler;

        #endregion
    }
}
