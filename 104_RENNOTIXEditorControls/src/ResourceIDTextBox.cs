/*
 * A TextBox that holds a single ResourceID and displays only the file name, without extension, of
 * the ID's CharacteristicName. It accepts the ID by drag and drop, either in the in-program
 * ResourceID format or as Explorer files. OnDragEnter fills draggedIDs, OnDragDrop takes the first
 * entry and OnDragLeave discards them. A child PictureBox drawn as a grey circle with a white
 * cross clears the ID and is visible only while the text is non-empty. Hovering shows the full ID
 * in a tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace RENNOTIX.Editor.Controls
{
    public class ResourceIDTextBox : TextBox
    {
        private ToolTip toolTip;

        private PictureBox clearImageBox;

        /// <summary>
        /// Filled by OnDragEnter and read by OnDragDrop; it holds the candidates of the drag in
        /// progress.
        /// </summary>
        private List<ResourceID> draggedIDs = new List<ResourceID>();

        private string bannerText;

        private ResourceID resourceID;

        public ResourceIDTextBox()
        {
            toolTip = new ToolTip();

            InitializeCommon();
        }

        /// <summary>
        /// Adding the control and its tooltip to the container ties their disposal to it.
        /// </summary>
        public ResourceIDTextBox(IContainer container)
        {
            container.Add(this);

            toolTip = new ToolTip(container);

            InitializeCommon();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && clearImageBox != null)
            {
                clearImageBox.Dispose();
                clearImageBox = null;
            }
        }

        #region Publicly browsable/settable properties

        /// <summary>
        /// Entries are compared, case-sensitively, with the dropped name's extension stripped of
        /// its dot, so write "dds;tga" rather than ".dds; .tga".
        /// </summary>
        [Category(@"Behavior")]
        [Browsable(true)]
        [Description(@"A semicolon (;) separated list of extensions that the control accepts. Leave empty to accept all extensions.")]
        public string AcceptExtensions { get; set; }

        [Browsable(true)]
        [Category(@"Appearance")]
        [Description(@"This text will be displayed when no resource ID is set in the control.")]
        public string BannerText
        {
            get
            {
                return bannerText;
            }
            set
            {
                UpdateBannerText(value);
            }
        }

        #endregion

        [Browsable(false)]
        public ResourceID ResourceID
        {
            get
            {
                return resourceID;
            }
            set
            {
                // Setting the ID rewrites Text, which in turn shows or hides the clear button.
                resourceID = value;
                Text       = FormatResourceID(resourceID);
            }
        }

        #region Hidden, "inherited" properties

        /// <summary>
        /// Each of these overrides only forwards to the base. The Browsable(false) attribute keeps
        /// the property out of the designer's property grid.
        /// </summary>
        [Browsable(false)]
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        [Browsable(false)]
        public override bool Multiline
        {
            get
            {
                return base.Multiline;
            }
            set
            {
                base.Multiline = value;
            }
        }

        [Browsable(false)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text                   = value;
                clearImageBox.Visible       = !string.IsNullOrEmpty(Text);
            }
        }

        #endregion

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            if (string.IsNullOrEmpty(AcceptExtensions))
            {
                if (DragAndDropTools.TryGetResourceIDsFromDragOperation(drgevent, draggedIDs))
                {
                    drgevent.Effect = DragDropEffects.Copy;
                }
            }
            else
            {
                // An empty AcceptExtensions accepts every extension. Otherwise the list is split
                // on ';' and passed as the allowed set.
                var allowedExtensions = AcceptExtensions.Split(';');

                if (DragAndDropTools.TryGetResourceIDsFromDragOperation(drgevent, draggedIDs, allowedExtensions))
                {
                    drgevent.Effect = DragDropEffects.Copy;
                }
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Only the first of several dragged IDs is kept.
            ResourceID = draggedIDs[0];
        }

        protected override void OnDragLeave(EventArgs e)
        {
            draggedIDs.Clear();
       }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (clearImageBox != null)
            {
                // Example with a margin of 3 on every side and Height 20: size = 20 - 6 + 2 = 16,
                // Top = 0, Left = Width - 21, and the drawn image is 14 pixels.
                int size = Height - Margin.Vertical + 2;

                clearImageBox.Size = new Size(size, size);
                clearImageBox.Top  = Margin.Top - 3;
                clearImageBox.Left = Width - (clearImageBox.Width + Margin.Right + 2);

                // A new bitmap is made on every resize, so the previous one is disposed before it
                // is replaced.
                if(clearImageBox.Image != null)
                {
                    clearImageBox.Image.Dispose();
                }
                clearImageBox.Image = CreateClearImage(size - 2);
            }
        }

        /// <summary>
        /// The box shows only the short file name, so hovering reveals the full ID string.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            if (!resourceID.IsNullOrEmpty())
            {
                toolTip.Show(resourceID.ToString(), this);
            }
        }

        #region Private

        private void InitializeCommon()
        {
            // Default cue text; UpdateBannerText falls back to the same string when BannerText is
            // empty.
            this.SetCueBanner(@"Drop ResourceID/File here");

            clearImageBox              = new PictureBox();
            clearImageBox.Cursor       = Cursors.Hand;
            clearImageBox.Margin       = Padding.Empty;
            clearImageBox.SizeMode     = PictureBoxSizeMode.StretchImage;
            clearImageBox.Click       += clearImageBox_Click;

            AllowDrop                  = true;
            clearImageBox.Visible      = false;

            Controls.Add(clearImageBox);
        }

        private void clearImageBox_Click(object sender, EventArgs e)
        {
            ResourceID = null;
        }

        private Bitmap CreateClearImage(int size)
        {
            var result = new Bitmap(size, size);

            using (Graphics g = Graphics.FromImage(result))
            {
                using (Pen p = new Pen(Color.White, 2.5f))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    g.FillEllipse(Brushes.Gray, 0, 0, size - 1, size - 1);

                    // Example for size 14: leftover = 14 - 5 = 9 and padding becomes 3.75. The
                    // cross then runs from (3.75, 3.75) to (9, 9) and from (3.75, 9) to (9, 3.75),
                    // inside the circle.
                    float padding  = 2.5f;
                    float leftover = size - padding * 2;
                    padding       += padding / 2.0f;

                    g.DrawLine(p, padding, padding, leftover, leftover);
                    g.DrawLine(p, padding, leftover, leftover, padding);
                }
            }

            return result;
        }

        private void UpdateBannerText(string value)
        {
            bannerText = value;
            this.SetCueBanner(string.IsNullOrEmpty(BannerText) ? @"Drop ResourceID/File here" : BannerText);
        }

        private string FormatResourceID(ResourceID id)
        {
            // An ID that counts as null or empty under IsNullOrEmpty shows as no text, which also
            // hides the clear button.
            if (id.IsNullOrEmpty())
            {
                return string.Empty;
            }

            return Path.GetFileNameWithoutExtension(id.CharacteristicName);
        }

        #endregion
    }
}
