/*
 * A vertical popup slider that edits a float multiplier on the engine controllers in tenths. The
 * abstract base maps slider positions to value / 10 and back, and two subclasses bind it to the
 * game-time and exposure multipliers with a maximum of 4. UpdateTrackbar must be called to show
 * the engine's current value, and its updating flag keeps that refresh from writing the value
 * back. The popup hides as soon as it is deactivated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EngineControllerList=RENNOTIX.ToolsBase.Model.Engine.EngineControllerList;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
  /// <summary>
  /// Borderless slider window the engine toolbar drops down under a multiplier box; moving the
  /// slider sets the multiplier on the engines, and the window hides when it loses focus.
  /// </summary>
  internal abstract class MultiplierTrack : Form
  {
    /// <summary>
    /// A maximum of 4.0 becomes Maximum 40, and TickFrequency 10 puts one tick at each whole unit.
    /// </summary>
    private const int STEPS_PER_UNIT = 10;

    private readonly TrackBar trackBar;
    private bool updating;

    protected MultiplierTrack(EngineView engineView, float maximum)
    {
      EngineView = engineView;
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Size = new Size(40, 160);
      trackBar = new TrackBar
      {
        Orientation = Orientation.Vertical,
        Minimum = 0,
        Maximum = (int)(maximum * STEPS_PER_UNIT),
        TickFrequency = STEPS_PER_UNIT,
        Dock = DockStyle.Fill
      };
      trackBar.ValueChanged += OnTrackBarValueChanged;
      Controls.Add(trackBar);
    }

    protected EngineView EngineView { get; private set; }

    protected abstract float Multiplier { get; set; }

    public void UpdateTrackbar()
    {
      updating = true;
      try
      {
        // Example: 1.25 gives 12.5, which Math.Round rounds to even, giving 12. A value of 5.0
        // gives 50, which the clamp on the next line limits to 40.
        int value = (int)Math.Round(Multiplier * STEPS_PER_UNIT);
        trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, value));
      }
      finally
      {
        // Reset in finally, so an exception cannot leave the flag set and block every later slider
        // edit.
        updating = false;
      }
    }

    protected override void OnDeactivate(EventArgs e)
    {
      base.OnDeactivate(e);
      Hide();
    }

    private void OnTrackBarValueChanged(object sender, EventArgs e)
    {
      if (!updating)
        Multiplier = (float)trackBar.Value / STEPS_PER_UNIT;
    }
  }

  internal sealed class GameSpeedMultiplierTrack : MultiplierTrack
  {
    public GameSpeedMultiplierTrack(EngineView engineView) : base(engineView, 4.0f)
    {
    }

    protected override float Multiplier
    {
      get { return EngineView.Engines.EditorGameTimeMultiplier; }
      set { EngineView.Engines.EditorGameTimeMultiplier = value; }
    }
  }

  internal sealed class ExposureMultiplierTrack : MultiplierTrack
  {
    public ExposureMultiplierTrack(EngineView engineView) : base(engineView, 4.0f)
    {
    }

    protected override float Multiplier
    {
      get { return EngineView.Engines.EditorExposureMultiplier; }
      set { EngineView.Engines.EditorExposureMultiplier = value; }
    }
  }
}
