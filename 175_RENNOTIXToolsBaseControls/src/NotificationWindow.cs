using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace RENNOTIX.ToolsBase.Controls
{
    /// <summary>
    /// Windows notification popup similar to Outlook 2007.
    /// </summary>
    public class NotificationWindow : Form
    {
        /// <summary>
        /// Close-button images are rendered once in the constructor from visual styles, sized to
        /// closePictureBox at that moment.
        /// </summary>
        private readonly Bitmap closeNormal;
        private readonly Bitmap closeHot;
        private readonly Bitmap closePressed;

        private IContainer components;
        private PictureBox logoPictureBox;
        private Label titleLabel;
        private Label messageLabel;
        private PictureBox closePictureBox;

        /// <summary>
        /// HWND_TOPMOST: passed to SetWindowPos to place the window above all non-topmost windows.
        /// </summary>
        private readonly static IntPtr HWND_TOPMOST = new IntPtr(-1);

        #region Win32 API

        #region AppBar

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr SHAppBarMessage(AppBarMessage dwMessage, [In] ref APPBARDATA pData);

        /// <summary>
        /// Field order and types must match the native APPBARDATA layout, because SHAppBarMessage
        /// reads and writes it in place.
        /// </summary>
        private struct APPBARDATA
        {
            public uint cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public AppBarEdge uEdge;
            public RECT rc;
            public int lParam;
        }

        private enum AppBarMessage : uint
        {
            New,
            Remove,
            QueryPos,
            SetPos,
            GetState,
            GetTaskbarPos,
            Activate,
            GetAutoHideBar,
            SetAutoHideBar,
            WindowPosChanged,
            SetState
        }

        private enum AppBarEdge : uint
        {
            Left,
            Top,
            Right,
            Bottom
        }

        private struct RECT
        {
            public int left, top, right, bottom;
        }

        #endregion

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        [Flags()]
        private enum SetWindowPosFlags : uint
        {
            /// <summary>If the calling thread and the thread that owns the window are attached to different input queues, the system posts the request to the thread that owns the window. This prevents the calling thread from blocking its execution while other threads process the request.</summary>
            /// <remarks>SWP_ASYNCWINDOWPOS</remarks>
            SynchronousWindowPosition = 0x4000,
            /// <summary>Prevents generation of the WM_SYNCPAINT message.</summary>
            /// <remarks>SWP_DEFERERASE</remarks>
            DeferErase = 0x2000,
            /// <summary>Draws a frame (defined in the window's class description) around the window.</summary>
            /// <remarks>SWP_DRAWFRAME</remarks>
            DrawFrame = 0x0020,
            /// <summary>Applies new frame styles set using the SetWindowLong function. Sends a WM_NCCALCSIZE message to the window, even if the window's size is not being changed. If this flag is not specified, WM_NCCALCSIZE is sent only when the window's size is being changed.</summary>
            /// <remarks>SWP_FRAMECHANGED</remarks>
            FrameChanged = 0x0020,
            /// <summary>Hides the window.</summary>
            /// <remarks>SWP_HIDEWINDOW</remarks>
            HideWindow = 0x0080,
            /// <summary>Does not activate the window. If this flag is not set, the window is activated and moved to the top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter parameter).</summary>
            /// <remarks>SWP_NOACTIVATE</remarks>
            DoNotActivate = 0x0010,
            /// <summary>Discards the entire contents of the client area. If this flag is not specified, the valid contents of the client area are saved and copied back into the client area after the window is sized or positioned.</summary>
            /// <remarks>SWP_NOCOPYBITS</remarks>
            DoNotCopyBits = 0x0100,
            /// <summary>Retains the current position (ignores X and Y parameters).</summary>
            /// <remarks>SWP_NOMOVE</remarks>
            IgnoreMove = 0x0002,
            /// <summary>Does not change the owner window's position in the Z order.</summary>
            /// <remarks>SWP_NOOWNERZORDER</remarks>
            DoNotChangeOwnerZOrder = 0x0200,
            /// <summary>Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent window uncovered as a result of the window being moved. When this flag is set, the application must explicitly invalidate or redraw any parts of the window and parent window that need redrawing.</summary>
            /// <remarks>SWP_NOREDRAW</remarks>
            DoNotRedraw = 0x0008,
            /// <summary>Same as the SWP_NOOWNERZORDER flag.</summary>
            /// <remarks>SWP_NOREPOSITION</remarks>
            DoNotReposition = 0x0200,
            /// <summary>Prevents the window from receiving the WM_WINDOWPOSCHANGING message.</summary>
            /// <remarks>SWP_NOSENDCHANGING</remarks>
            DoNotSendChangingEvent = 0x0400,
            /// <summary>Retains the current size (ignores the cx and cy parameters).</summary>
            /// <remarks>SWP_NOSIZE</remarks>
            IgnoreResize = 0x0001,
            /// <summary>Retains the current Z order (ignores the hWndInsertAfter parameter).</summary>
            /// <remarks>SWP_NOZORDER</remarks>
            IgnoreZOrder = 0x0004,
            /// <summary>Displays the window.</summary>
            /// <remarks>SWP_SHOWWINDOW</remarks>
            ShowWindow = 0x0040,
        }

        [DllImport("user32.dll")]
        private static extern bool AnimateWindow(IntPtr hwnd, int time, AnimateWindowFlags flags);

        [Flags()]
        private enum AnimateWindowFlags : uint
        {
            /// <summary>Uses slide animation. By default, roll animation is used. This flag is ignored when used with the AW_CENTER flag.</summary>
            /// <remarks>AW_SLIDE</remarks>
            AW_SLIDE = 0x40000,
            /// <summary>Animates the window from left to right. This flag can be used with roll or slide animation.</summary>
            /// <remarks>AW_HOR_POSITIVE</remarks>
            AW_HOR_POSITIVE = 0x00000001,
            /// <summary>Animates the window from right to left. This flag can be used with roll or slide animation.</summary>
            /// <remarks>AW_HOR_NEGATIVE</remarks>
            AW_HOR_NEGATIVE = 0x00000002,
            /// <summary>Animates the window from top to bottom. This flag can be used with roll or slide animation.</summary>
            /// <remarks>AW_VER_POSITIVE</remarks>
            AW_VER_POSITIVE = 0x00000004,
            /// <summary>Animates the window from bottom to top. This flag can be used with roll or slide animation.</summary>
            /// <remarks>AW_VER_NEGATIVE</remarks>
            AW_VER_NEGATIVE = 0x00000008,
            /// <summary>Hides the window. By default, the window is shown.</summary>
            /// <remarks>AW_HIDE</remarks>
            AW_HIDE = 0x00010000,
            /// <summary>Activates the window.</summary>
            /// <remarks>AW_ACTIVATE</remarks>
            AW_ACTIVATE = 0x00020000,

            /// <summary>Uses a fade effect. This flag can be used only if hwnd is a top-level window.</summary>
            /// <remarks>AW_BLEND</remarks>
            AW_BLEND = 0x00080000,

            /// <summary>Uses a collapse or expand effect. By default, roll animation is used. This flag is ignored when used with the AW_SLIDE flag.</summary>
            /// <remarks>AW_CENTER</remarks>
            AW_CENTER = 0x00000010,
        }

        #endregion

        #region Taskbar information

        /// <summary>
        /// Taskbar edge and bounds in screen coordinates, as reported by SHAppBarMessage.
        /// </summary>
        private sealed class TaskbarInfo
        {
            public Rectangle Bounds;
            public AppBarEdge Position;

            public Point Location
            {
                get { return Bounds.Location; }
            }

            public Size Size
            {
                get { return Bounds.Size; }
            }
        }

        #endregion

        private void closePictureBox_MouseEnter(object sender, EventArgs e)
        {
            closePictureBox.Image = closeHot;
        }

        private void closePictureBox_MouseLeave(object sender, EventArgs e)
        {
            closePictureBox.Image = closeNormal;
        }

        private void closePictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            closePictureBox.Image = closeNormal;
        }

        private void closePictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            closePictureBox.Image = closePressed;
        }

        /// <summary>
        /// Duration in milliseconds of both the show and hide slide animations.
        /// </summary>
        private const int animateTime = 150;

        /// <summary>
        /// Asks the shell where the taskbar is docked. Throws InvalidOperationException when the
        /// query returns zero, so callers never see a default edge.
        /// </summary>
        private static TaskbarInfo GetTaskbarInfo()
        {
            IntPtr taskbarHandle = FindWindow("Shell_TrayWnd", null);

            // cbSize must hold the struct size or the shell rejects the call.
            APPBARDATA data = new APPBARDATA
            {
                cbSize = (uint) Marshal.SizeOf(typeof (APPBARDATA)),
                hWnd = taskbarHandle
            };

            if (SHAppBarMessage(AppBarMessage.GetTaskbarPos, ref data) == IntPtr.Zero)
                throw new InvalidOperationException();

            return new TaskbarInfo
                       {
                           Position = data.uEdge,
                           Bounds = Rectangle.FromLTRB(data.rc.left, data.rc.top, data.rc.right, data.rc.bottom)
                       };
        }

        /// <summary>
        /// Renders a visual-style element into a new 32bpp ARGB bitmap the size of the control. The
        /// caller owns the returned bitmap. VisualStyleRenderer throws if the element is not
        /// defined by the current visual style.
        /// </summary>
        private static Bitmap GetVisualStyleImage(VisualStyleElement element, Control destinationControl)
        {
            Bitmap image = new Bitmap(destinationControl.Width, destinationControl.Height,
                                      System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(image))
            {
                VisualStyleRenderer renderer = new VisualStyleRenderer(element);
                renderer.DrawBackground(g, destinationControl.ClientRectangle);
            }
            return image;
        }

        /// <summary>
        /// Create a new window. Call show to show.
        /// </summary>
        /// <param name="title">Notification window title.</param>
        /// <param name="message">Notification window message.</param>
        public NotificationWindow(string title, string message)
        {
            // Must run first: closePictureBox is created and sized to 16x16 here, and the images
            // below take that size.
            InitializeComponent();

            closeNormal = GetVisualStyleImage(VisualStyleElement.Window.CloseButton.Normal, closePictureBox);
            closeHot = GetVisualStyleImage(VisualStyleElement.Window.CloseButton.Hot, closePictureBox);
            closePressed = GetVisualStyleImage(VisualStyleElement.Window.CloseButton.Pressed, closePictureBox);
            closePictureBox.Image = closeNormal;

            // The stream is null if the named resource is not embedded, and Image.FromStream then
            // throws.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RENNOTIX.ToolsBase.Controls.G2Logo.bmp"))
            using (Image image = Image.FromStream(stream))
                logoPictureBox.Image = new Bitmap(image);
            titleLabel.Text = title;
            messageLabel.Text = message;
        }

        /// <summary>
        /// Overrides System.Windows.Forms.Control.OnPaintBackground(PaintEventArgs).
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            // Width - 1 and Height - 1 because a 1-pixel pen covers one pixel past the given size.
            // For example, a width of 378 yields a frame from x=0 to x=377.
            e.Graphics.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
        }

        /// <summary>
        /// Hides the window with a slide animation towards the taskbar.
        /// </summary>
        public new void Hide()
        {
            TaskbarInfo taskbarInfo = GetTaskbarInfo();

            AnimateWindowFlags animateFlags = AnimateWindowFlags.AW_HIDE | AnimateWindowFlags.AW_SLIDE;
            // Each direction slides the window towards the taskbar edge, for example downwards
            // when the taskbar is at the bottom.
            switch (taskbarInfo.Position)
            {
                case AppBarEdge.Bottom:
                    animateFlags |= AnimateWindowFlags.AW_VER_POSITIVE;
                    break;
                case AppBarEdge.Left:
                    animateFlags |= AnimateWindowFlags.AW_HOR_NEGATIVE;
                    break;
                case AppBarEdge.Top:
                    animateFlags |= AnimateWindowFlags.AW_VER_NEGATIVE;
                    break;
                case AppBarEdge.Right:
                    animateFlags |= AnimateWindowFlags.AW_HOR_POSITIVE;
                    break;
            }

            // AW_HIDE makes AnimateWindow hide the window itself. base.Hide() then brings the
            // form's Visible state in line.
            AnimateWindow(Handle, animateTime, animateFlags);
            base.Hide();
        }

        /// <summary>
        /// Runs from Load, so the position is set before the window first appears. The window sits
        /// 3 pixels inside the working-area corner nearest the taskbar and slides away from it.
        /// </summary>
        private void ShowInternal()
        {
            TaskbarInfo taskbarInfo = GetTaskbarInfo();
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;

            AnimateWindowFlags animateFlags = AnimateWindowFlags.AW_SLIDE;
            switch (taskbarInfo.Position)
            {
                case AppBarEdge.Bottom:
                    // For example, with a 1920x1040 working area and a 378x80 window: Top = 1040 -
                    // 80 - 3 = 957 and Left = 1920 - 378 - 3 = 1539.
                    Top = workingArea.Bottom - Height - 3;
                    Left = workingArea.Right - Width - 3;
                    animateFlags |= AnimateWindowFlags.AW_VER_NEGATIVE;
                    break;
                case AppBarEdge.Left:
                    Top = workingArea.Bottom - Height - 3;
                    // With a left taskbar the window goes to the bottom-left corner. All other
                    // edges use the right side.
                    Left = workingArea.Left + 3;
                    animateFlags |= AnimateWindowFlags.AW_HOR_POSITIVE;
                    break;
                case AppBarEdge.Top:
                    Top = workingArea.Top + 3;
                    Left = workingArea.Right - Width - 3;
                    animateFlags |= AnimateWindowFlags.AW_VER_POSITIVE;
                    break;
                case AppBarEdge.Right:
                    Top = workingArea.Bottom - Height - 3;
                    Left = workingArea.Right - Width - 3;
                    animateFlags |= AnimateWindowFlags.AW_HOR_NEGATIVE;
                    break;
            }

            // Makes the window topmost at the computed position without activating it, so showing
            // it does not take focus from the active application.
            SetWindowPos(Handle, HWND_TOPMOST, Left, Top, Width, Height, SetWindowPosFlags.DoNotActivate);
            AnimateWindow(Handle, animateTime, animateFlags);
        }

        private void closePictureBox_Click(object sender, EventArgs e)
        {
            // Calls the base Hide directly, so closing via the button hides at once with no slide
            // animation.
            base.Hide();
        }

        private void NotificationWindow_Load(object sender, EventArgs e)
        {
            ShowInternal();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.logoPictureBox = new PictureBox();
            this.titleLabel = new Label();
            this.messageLabel = new Label();
            this.closePictureBox = new PictureBox();
            ((ISupportInitialize)this.logoPictureBox).BeginInit();
            ((ISupportInitialize)this.closePictureBox).BeginInit();
            this.SuspendLayout();
            //
            // logoPictureBox
            //
            this.logoPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.logoPictureBox.Location = new Point(8, 8);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new Size(64, 64);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            //
            // titleLabel
            //
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new Point(78, 9);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(43, 20);
            this.titleLabel.TabIndex = 1;
            this.titleLabel.Text = "Title";
            //
            // messageLabel
            //
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new Point(79, 33);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(50, 13);
            this.messageLabel.TabIndex = 2;
            this.messageLabel.Text = "Message";
            //
            // closePictureBox
            //
            this.closePictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.closePictureBox.Location = new Point(354, 8);
            this.closePictureBox.Name = "closePictureBox";
            this.closePictureBox.Size = new Size(16, 16);
            this.closePictureBox.TabIndex = 3;
            this.closePictureBox.TabStop = false;
            this.closePictureBox.MouseLeave += new EventHandler(this.closePictureBox_MouseLeave);
            this.closePictureBox.Click += new EventHandler(this.closePictureBox_Click);
            this.closePictureBox.MouseDown += new MouseEventHandler(this.closePictureBox_MouseDown);
            this.closePictureBox.MouseUp += new MouseEventHandler(this.closePictureBox_MouseUp);
            this.closePictureBox.MouseEnter += new EventHandler(this.closePictureBox_MouseEnter);
            //
            // NotificationWindow
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(378, 80);
            this.ControlBox = false;
            this.Controls.Add(this.closePictureBox);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "NotificationWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "NotificationWindow";
            this.TopMost = true;
            this.Load += new EventHandler(this.NotificationWindow_Load);
            ((ISupportInitialize)this.logoPictureBox).EndInit();
            ((ISupportInitialize)this.closePictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
