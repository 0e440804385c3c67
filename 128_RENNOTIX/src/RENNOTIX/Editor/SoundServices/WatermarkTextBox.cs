/*
 * A TextBox that shows placeholder text in its own colour while empty and swaps it in and out as
 * focus enters and leaves. m_empty records whether the control currently holds the placeholder
 * rather than user text, and each setter and focus handler reads or updates it before touching
 * base.Text and base.ForeColor. Text reports an empty string while the placeholder is shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace RENNOTIX.Editor.SoundServices
{
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// The chosen colour is kept in m_foreColor and applied only while real text is shown, so
        /// setting it during placeholder display leaves the placeholder colour unchanged.
        /// </summary>
        [Browsable(true)]
        public new Color ForeColor
        {
            get { return m_foreColor; }
            set
            {
                m_foreColor = value;
                if (!m_empty)
                    base.ForeColor = value;
            }
        }

        [Browsable(true)]
        public Color WatermarkColor
        {
            get { return m_watermarkColor; }
            set
            {
                m_watermarkColor = value;
                if (m_empty)
                    base.ForeColor = m_watermarkColor;
            }
        }

        /// <summary>
        /// The placeholder is put in only if the underlying text is empty at the moment it is set.
        /// </summary>
        [Browsable(true)]
        public string WatermarkText
        {
            get { return m_watermarkText; }
            set
            {
                m_watermarkText = value;
                if (base.Text.Length == 0)
                {
                    m_empty = true;
                    base.Text = m_watermarkText;
                    base.ForeColor = m_watermarkColor;
                }
                Invalidate();
            }
        }

        public override string Text
        {
            get
            {
                if (m_empty)
                    return string.Empty;
                else
                    return base.Text;
            }
            set
            {
                // Null or empty input switches back to placeholder mode instead of storing an
                // empty string.
                if (string.IsNullOrEmpty(value))
                {
                    m_empty = true;
                    base.ForeColor = m_watermarkColor;
                    base.Text = m_watermarkText;
                }
                else
                {
                    m_empty = false;
                    base.ForeColor = m_foreColor;
                    base.Text = value;
                }
            }
        }

        /// <summary>
        /// Clearing the placeholder before base.OnEnter means Enter handlers already see an empty
        /// box in the normal colour.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            if (m_empty)
            {
                m_empty = false;
                base.ForeColor = m_foreColor;
                base.Text = string.Empty;
            }
            base.OnEnter(e);
        }

        /// <summary>
        /// Leaving with nothing typed restores the placeholder and its colour.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            if (base.Text.Length == 0)
            {
                m_empty = true;
                base.ForeColor = m_watermarkColor;
                base.Text = m_watermarkText;
            }
            else
            {
                m_empty = false;
            }
            base.OnLeave(e);
        }

        private string m_watermarkText;
        private Color m_watermarkColor;
        private Color m_foreColor;
        private bool m_empty;
    }

}
