/*
 * A borderless, topmost splash form centered on the screen, with one fixed label. Nothing fades
 * until StartClosing is called; from then a 30 ms timer lowers Opacity by FADE_STEP on each tick
 * and closes the form once Opacity is no longer above that step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Views.SplashScreen
{
    /// <summary>
    /// Shown while the editor starts up; the main window becomes its Owner and calls
    /// StartClosing once it is ready, which fades the splash out and closes it.
    /// </summary>
    public class SplashScreen : Form
    {
        private const double FADE_STEP = 0.1;

        private readonly Timer fadeTimer;

        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(400, 200);
            BackColor = Color.White;
            Controls.Add(new Label
            {
                Text = "Editor\nStarting...",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, 16f),
                Dock = DockStyle.Fill
            });

            fadeTimer = new Timer { Interval = 30 };
            fadeTimer.Tick += OnFadeTimerTick;
        }

        public void StartClosing()
        {
            fadeTimer.Start();
        }

        private void OnFadeTimerTick(object sender, EventArgs e)
        {
            // Starting from full opacity this takes about ten ticks, roughly 300 ms, before Close
            // runs.
            if (Opacity > FADE_STEP)
            {
                Opacity -= FADE_STEP;
                return;
            }
            fadeTimer.Stop();
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is released only on a managed dispose, and the base form is disposed in
            // every case.
            if (disposing)
                fadeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
