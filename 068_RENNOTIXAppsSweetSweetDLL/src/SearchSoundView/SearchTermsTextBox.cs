/*
 * A text box that shows a placeholder while empty and overlays a round clear button at its right
 * edge. Both constructors set the placeholder and add the button as a hidden child control. Each
 * resize repositions the button and redraws its image to fit the box's height, text changes show
 * the button only while there is text, and clicking the button empties the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SearchSoundView
{
    public class SearchTermsTextBox : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Win32 edit-control message that sets the cue banner, the grey hint text drawn while the
        /// control is empty.
        /// </summary>
        private const int EM_SETCUEBANNER = 0x1501;

        PictureBox clearImageBox;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern Int32 SendMessage(IntPtr window, Int32 message,
                                       IntPtr wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam); 


        public SearchTermsTextBox() : base()
        {
            this.InitializeCommon();
        }

        public SearchTermsTextBox(IContainer container)
            : base()
        {
            container.Add(this);

            this.InitializeCommon();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && (clearImageBox != null))
            {
                clearImageBox.Dispose();
                clearImageBox = null;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            clearImageBox.Visible = !string.IsNullOrEmpty(this.Text);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (clearImageBox != null)
            {
                // With the default margin of 3 on each side and a height of 20, size is 20 - 6 + 2
                // = 16, Top is 0, Left is Width - 21, and the drawn image is 14 pixels.
                int size = this.Height - this.Margin.Vertical + 2;
                clearImageBox.Size = new Size(size, size);
                clearImageBox.Top = this.Margin.Top - 3;
                clearImageBox.Left = this.Width - (clearImageBox.Width + this.Margin.Right + 2);

                // A new bitmap is made on every resize, so the previous one is disposed here.
                if (clearImageBox.Image != null)
                {
                    clearImageBox.Image.Dispose();
                }

                clearImageBox.Image = CreateClearImage(size - 2);
            }
        }

        private void InitializeCommon()
        {
            // Reading Handle creates the native window if needed, so the message has a target; a
            // zero wParam hides the hint once the box has focus.
            SendMessage(this.Handle, EM_SETCUEBANNER, IntPtr.Zero, "Select a preset and/or write search terms");

            clearImageBox = new PictureBox();
            clearImageBox.Cursor = Cursors.Hand;
            clearImageBox.Margin = Padding.Empty;
            clearImageBox.SizeMode = PictureBoxSizeMode.StretchImage;
            clearImageBox.Click += clearImageBox_Click;

            this.AllowDrop = true;

            clearImageBox.Visible = false;
            this.Controls.Add(clearImageBox);
        }

        void clearImageBox_Click(object sender, EventArgs e)
        {
            // Setting Text raises OnTextChanged, which hides the button again.
            this.Text = string.Empty;   
        }

        private Bitmap CreateClearImage(int size)
        {
            Bitmap image = new Bitmap(size, size);

            using (Graphics g = Graphics.FromImage(image))
            {
                using (Pen p = new Pen(Color.White, 2.5f))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    g.FillEllipse(Brushes.Gray, 0, 0, size - 1, size - 1);

                    float x1, y1, x2, y2;
                    
                    // For size 14: both start points become 3.75 and both end points 9, so the two
                    // lines form an X inside the grey circle.
                    x1 = y1 = 2.5f;
                    x2 = y2 = size - x1 * 2;

                    x1 += (x1 / 2);
                    y1 += (y1 / 2);

                    g.DrawLine(p, x1, y1, x2, y2);
                    g.DrawLine(p, x1, y2, x2, y1);
                }
            }
            
            return image;
        }
    }
}
