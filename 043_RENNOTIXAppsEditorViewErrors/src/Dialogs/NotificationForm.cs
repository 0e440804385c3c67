/*
 * A borderless, semi-transparent, topmost popup that stacks up to eight error messages, each with
 * an optional bold headline and a word-wrapped description, and pins itself near the owner's
 * bottom-right corner. AddNotification appends a message, then UpdateSize recomputes the height
 * and moves the form, and OnPaint draws the stack with the same measurements, so the two methods
 * must stay in step. A 100 ms timer drops messages older than five seconds by their CreateTime,
 * raises OnListEmpty when none remain, and resizes. Closing unhooks and stops the timer.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Apps.Editor.View.Errors.Dialogs
{
	internal class NotificationForm : System.Windows.Forms.Form
	{
        #region Private Member

        /// <summary>
        /// Gap in pixels after each message; OnPaint draws the separator line inside this gap.
        /// </summary>
        private const int m_itemSpace = 5;
        private const int m_headSpace = 2;
        private List<ErrorMessage> m_notificationList = new List<ErrorMessage>();
        private Timer m_checkTimer = new Timer();
        /// <summary>
        /// Maximum age in milliseconds, compared against each message's CreateTime on every timer
        /// tick.
        /// </summary>
        private int m_timeOut = 5000;
        private System.ComponentModel.IContainer components;
        private Font m_displayFont;
        private Font m_headlineFont;
        private TextFormatFlags m_textFormat = TextFormatFlags.WordBreak;
        private TextFormatFlags m_headlineFormat = TextFormatFlags.SingleLine | TextFormatFlags.WordEllipsis;

        #endregion Private Member

        #region Constructor / Dispose

        public NotificationForm(IWin32Window owner, ErrorMessage newNotification)
		{
			InitializeComponent();
            m_displayFont = new Font(this.Font.FontFamily, 12, FontStyle.Regular);
            m_headlineFont = new Font(this.Font.FontFamily, 12, FontStyle.Bold);
            // If the handle does not belong to a Form, Owner is null and UpdateSize never
            // repositions the form.
            Owner = Form.FromHandle(owner.Handle) as Form;
            // This must run after the fonts are created, because UpdateSize measures text with
            // them.
            AddNotification(newNotification);

            m_checkTimer.Interval = 100;
            m_checkTimer.Tick += new EventHandler(OnCheckTimer);
            m_checkTimer.Start();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose(disposing);
		}

        #endregion Constructor / Dispose

        #region Interface

        public void AddNotification(ErrorMessage newNotification)
        {
            m_notificationList.Add(newNotification);
            // The list is capped at eight; adding a ninth message drops the oldest one.
            if (m_notificationList.Count > 8)
            {
                m_notificationList.RemoveAt(0);
            }
            UpdateSize();
            Invalidate();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The handler is detached and the timer stopped so that no tick touches the form once
            // closing starts.
            m_checkTimer.Tick -= new EventHandler(OnCheckTimer);
            m_checkTimer.Stop();
            base.OnClosing(e);
        }

        #endregion Interface

        #region Events

        public event System.EventHandler OnListEmpty;

        #endregion Events

        #region Base Overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = this.ClientRectangle;
            bool firstOne = true;
            foreach (ErrorMessage notification in m_notificationList)
            {
                if (!firstOne)
                {
                    // The separator goes above every message but the first, m_headSpace pixels
                    // above its top edge.
                    e.Graphics.DrawLine(System.Drawing.Pens.Gray, rect.Left + m_itemSpace, rect.Y - m_headSpace, rect.Width - (m_itemSpace * 2), rect.Y - m_headSpace);
                }
                // The headline is optional: when present it is drawn first and the remaining
                // rectangle moves down by its height plus m_headSpace.
                if (notification.Subject.Name != string.Empty)
                {
                    TextRenderer.DrawText(e.Graphics, notification.Subject.Name, m_headlineFont, rect, Color.White, m_headlineFormat);
                    Size headSize = TextRenderer.MeasureText(notification.Subject.Name, m_headlineFont, new Size(this.Width, int.MaxValue), m_headlineFormat);
                    rect.Y += (headSize.Height + m_headSpace);
                    rect.Height -= (headSize.Height + m_headSpace);
                }
                TextRenderer.DrawText(e.Graphics, notification.Description, m_displayFont, rect, Color.White, m_textFormat);
                // Measuring against the form width with the same flags gives the same height
                // UpdateSize used, so the content fills the form exactly.
                Size size = TextRenderer.MeasureText(notification.Description, m_displayFont, new Size(this.Width, int.MaxValue), m_textFormat);
                rect.Y += (size.Height + m_itemSpace);
                rect.Height -= (size.Height + m_itemSpace);
                firstOne = false;
            }
        }
        #endregion Base Overrides

        #region Helper Methods

        private void UpdateSize()
        {
            // Total client height needed. For one message with a 20 px headline and a 40 px
            // description this is 20 + 2 + 40 + 5 = 67.
            int sizeM = 0;
            Size size;
            foreach (ErrorMessage notification in m_notificationList)
            {
                size = TextRenderer.MeasureText(notification.Description, m_displayFont, new Size(this.Width, int.MaxValue), m_textFormat);
                if (notification.Subject.Name != string.Empty)
                {
                    Size headSize = TextRenderer.MeasureText(notification.Subject.Name, m_headlineFont, new Size(this.Width, int.MaxValue), m_headlineFormat);
                    size.Height += (headSize.Height + m_headSpace);
                }
                sizeM += size.Height + m_itemSpace;
            }
            // With an empty list the form keeps its last bounds.
            if (sizeM == 0)
            {
                return;
            }
            if (sizeM != this.Height && Owner != null)
            {
                // The form keeps its width and sits 25 pixels in from the owner's right and bottom
                // edges.
                this.Bounds = new Rectangle(Owner.Right - (this.Width + 25), Owner.Bottom - (sizeM + 25), this.Width, sizeM);
            }
        }

        #endregion Helper Methods

        #region Event Handler

        private void OnCheckTimer(object sender, EventArgs e)
        {
            var timeNow = DateTime.Now;
            // Expired items are collected first, because removing from the list inside its own
            // foreach would throw.
            var toRemove = new List<ErrorMessage>();
            foreach (var item in m_notificationList)
            {
                var diff = timeNow - item.CreateTime;
                if (diff.TotalMilliseconds > m_timeOut)
                {
                    toRemove.Add(item);
                }
            }
            foreach (var item in toRemove)
            {
                m_notificationList.Remove(item);
            }
            // This fires on every tick while the list is empty, not just once, and passes null
            // event args.
            if (m_notificationList.Count == 0 && OnListEmpty != null)
            {
                OnListEmpty(this, null);
            }
            // The form is resized only when at least one message expired.
            if (toRemove.Count > 0)
            {
                UpdateSize();
            }
        }

        #endregion Event Handler

        #region Designer Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NotificationForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ClientSize = new System.Drawing.Size(295, 37);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "NotificationForm";
            this.Opacity = 0.6D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "NotificationForm";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion Designer Code
    }
}
