namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Text box for in-place editing: starts with the edited area's size and widens while the text
    /// grows beyond it, so the whole text stays visible.
    /// </summary>
    internal class AutoResizeTextBox : TextBox
    {
        private Size mStartSize;

        public virtual void StartEdit(string text, Size size)
        {
            mStartSize = size;
            Text = text;
            Size = size;
            SelectAll();
            Focus();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (mStartSize.IsEmpty)
            {
                return;
            }
            // One extra character of room keeps the caret visible at the end of the text.
            int textWidth = TextRenderer.MeasureText(Text + "W", Font).Width;
            Width = Math.Max(mStartSize.Width, textWidth);
        }
    }
}
