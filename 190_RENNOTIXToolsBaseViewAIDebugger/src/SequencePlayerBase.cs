/*
 * Drives a preview playhead over a bound sequence with a WinForms timer, writing each new position
 * into a sequence editor control and announcing it through TimeChanged. BindToSequence supplies
 * the sequence and editor; until a sequence is bound, Time stays at zero and never reaches the
 * editor. Play sets the range and starts the timer. Each tick adds the real time elapsed since the
 * previous tick, then loops back to the range start or stops at the end. Play-state changes are
 * reported through PlayStateChanged.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
  public sealed class SequencePlayerBase : ISequencePlayer, IDisposable
  {
    public event PlayerTimeChangedHandler TimeChanged;
    public event PlayStateChangedHandler PlayStateChanged;

    private Timer previewTimer = new Timer();
    public SequencePlayerBase()
    {
      // A 50 ms interval gives roughly twenty preview updates per second.
      previewTimer.Interval = 50;
      previewTimer.Tick += OnPreviewTick;
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (sequence != null)
        {
          IsPreviewing = false;
        }
        if (previewTimer != null)
        {
          previewTimer.Tick -= OnPreviewTick;
          previewTimer.Dispose();
          previewTimer = null;
        }
      }
    }
    #endregion


    private ISequence sequence;
    private SequenceEditorControl sequenceEditor;
    public void BindToSequence(ISequence sequence, SequenceEditorControl editor)
    {
      sequenceEditor = editor;
      if (this.sequence != null)
      {
        IsPreviewing = false;
      }
      this.sequence = sequence;
      if (this.sequence != null)
      {
        IsPreviewing = true;
      }
      // With no sequence bound, this only zeroes the field and leaves the editor untouched.
      Time = 0;
      RaisePlayStateChanged();
    }

    public void Play(double startTime, double endTime)
    {
      previewStart = DateTime.Now;
      // Resetting previousTick makes the first tick measure from the start of playback rather than
      // from an earlier tick.
      previousTick = DateTime.Now;
      previewStartPos = startTime;
      previewEndPos = endTime;
      Time = startTime;

      if (!previewTimer.Enabled)
      {
        previewTimer.Start();
      }
      IsPaused = false;
      RaisePlayStateChanged();
    }
    private bool paused = false;
    public bool IsPaused
    {
      get
      {
        return paused;
      }
      set
      {
        if (value)
        {
          previewTimer.Stop();
        }
        else
        {
          // Resetting previousTick on resume keeps the paused interval from being added to Time on
          // the next tick.
          previousTick = DateTime.Now;
          previewTimer.Start();
        }
        paused = value;
        RaisePlayStateChanged();
      }
    }
    public bool IsPlaying
    {
      // Pausing stops the timer, so the paused flag is checked as well for a paused preview to
      // still count as playing.
      get { return previewTimer.Enabled || IsPaused; }
    }
    public void Stop()
    {
      IsPaused = false;
      if (previewTimer.Enabled)
      {
        previewTimer.Stop();
      }
      Time = 0;
      RaisePlayStateChanged();
    }

    private double time = 0.0d;
    public double Time
    {
      get { return time; }
      set
      {
        if (sequence != null)
        {
          // Every assignment restarts the elapsed-time measurement, including the tick's own
          // increment.
          previousTick = DateTime.Now;
          time = sequence.ClamptTimeToPlayTime(value);
          UpdatePreview();
        }
        else
        {
          time = 0.0d;
        }
      }
    }


    private bool loopingPreview = false;
    public bool IsLooping
    {
      get { return loopingPreview; }
      set
      {
        loopingPreview = value;
        RaisePlayStateChanged();
      }
    }

    public bool IsPreviewing
    {
      get { return true; }
      set
      {
        RaisePlayStateChanged();
      }
    }


    DateTime previewStart;
    double previewStartPos = 0.0;
    double previewEndPos = 0.0;
    DateTime previousTick;


    public void UpdatePreview()
    {
      sequenceEditor.CurrentTime = time;
      RaiseTimeChanged();
    }

    void RaisePlayStateChanged()
    {
      if (PlayStateChanged != null)
      {
        PlayStateChanged(this);
      }
    }
    void RaiseTimeChanged()
    {
      if (TimeChanged != null)
      {
        TimeChanged(this, time);
      }
    }

    private void OnPreviewTick(object sender, EventArgs e)
    {
      if (sequence == null)
      {
        Stop();
        return;
      }
      DateTime cur = DateTime.Now;
      TimeSpan span = cur - previousTick;
      // Converts the gap to fractional seconds, for example a 50 ms gap adds 0.05 to Time.
      double seconds = span.Ticks / (double)TimeSpan.TicksPerSecond;
      Time += seconds;
      // Playback ends at whichever comes first, the sequence's own play end or the requested end
      // position.
      if (sequence.IsTimePastPlayEnd(Time) || Time >= previewEndPos)
      {
        if (loopingPreview)
        {
          previewStart = cur;
          Time = previewStartPos;
        }
        else
        {
          Stop();
        }
      }
      UpdatePreview();
    }
  }
}
