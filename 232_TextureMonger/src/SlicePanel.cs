using System;
using System.Drawing;
using System.Windows.Forms;

namespace TextureMonger
{
    /// <summary>
    /// This panel indicates how many rows/columns are in the sliced image.
    /// </summary>
    public class SlicePanel : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private int rowSlices = 1;
        private int columnSlices = 1;
        private bool simulateCubeMap = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SlicePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SlicePanel";
            this.Size = new System.Drawing.Size(143, 101);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Gets or sets the quantity of row slices on this panel.
        /// </summary>
        public int RowSlices
        {
            get { return rowSlices; }
            set 
            {
                // Values that Version.IsRowValueOk rejects are dropped silently and the old count
                // is kept.
                if (Version.IsRowValueOk(value))
                {
                    rowSlices = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the quantity of column slices on this panel.
        /// </summary>
        public int ColumnSlices
        {
            get { return columnSlices; }
            set 
            {
                // As with RowSlices, rejected values are ignored without notice.
                if (Version.IsColumnValueOk(value))
                {
                    columnSlices = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to simulate a cube-map.
        /// </summary>
        public bool SimulateCubeMap
        {
            get { return simulateCubeMap; }
            set 
            {
                // Enabling forces 3 rows and 4 columns without the Version checks, and disabling
                // keeps the current counts. Later RowSlices or ColumnSlices changes do not clear
                // this flag, yet the labels assume this layout.
                if (value)
                {
                    rowSlices = 3;
                    columnSlices = 4;
                }

                simulateCubeMap = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public SlicePanel()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Define the starting (x, y) point.
            PointF start = new PointF(0.0f, 0.0f);

            // Define the ending (x, y) point.
            PointF end = new PointF((float)(Size.Width - 1), (float)(Size.Height - 1));

            // Clear the screen to the background color.
            e.Graphics.Clear(BackColor);

            // Draw the default background image.
            base.OnPaint(e);

            // Draw each horizontal line from left to right...
            for (int r = 0; r <= rowSlices; ++r)
            {
                // Lines span 0 to Height - 1 so the last one lands on the last visible pixel, and
                // rowSlices + 1 lines close the grid. E.g. height 101 with 3 rows gives y = 0,
                // 33.3, 66.7 and 100.
                float t = (float)r / (float)rowSlices;
                float rowY = end.Y * t;

                PointF leftPoint = new PointF(start.X, rowY);
                PointF rightPoint = new PointF(end.X, rowY);

                e.Graphics.DrawLine(Pens.Black, leftPoint, rightPoint);
            }

            // Draw each vertical line from top to bottom...
            for (int c = 0; c <= columnSlices; ++c)
            {
                float t = (float)c / (float)columnSlices;
                float columnX = end.X * t;

                PointF topPoint = new PointF(columnX, start.Y);
                PointF bottomPoint = new PointF(columnX, end.Y);

                e.Graphics.DrawLine(Pens.Black, topPoint, bottomPoint);
            }

            // If this SlicePanel needs to simulate a cube-map...
            if (simulateCubeMap)
            {
                // Cells here use the full size, not size - 1 as the lines do. E.g. width 143 over
                // 4 columns gives 35.75 px, which places "Bk" at x = 107.25.
                float cellWidth = (float)Size.Width / (float)columnSlices;
                float cellHeight = (float)Size.Height / (float)rowSlices;

                // One label sits in column 1 of the top and bottom rows and four run across the
                // middle row. The 2 px offset keeps the text off the line above.
                e.Graphics.DrawString("T", Font, Brushes.Black, cellWidth * 1.0f, cellHeight * 0.0f + 2.0f);
                e.Graphics.DrawString("L", Font, Brushes.Black, cellWidth * 0.0f, cellHeight * 1.0f + 2.0f);
                e.Graphics.DrawString("F", Font, Brushes.Black, cellWidth * 1.0f, cellHeight * 1.0f + 2.0f);
                e.Graphics.DrawString("R", Font, Brushes.Black, cellWidth * 2.0f, cellHeight * 1.0f + 2.0f);
                e.Graphics.DrawString("Bk", Font, Brushes.Black, cellWidth * 3.0f, cellHeight * 1.0f + 2.0f);
                e.Graphics.DrawString("B", Font, Brushes.Black, cellWidth * 1.0f, cellHeight * 2.0f + 2.0f);
            }
        }
    }
}
