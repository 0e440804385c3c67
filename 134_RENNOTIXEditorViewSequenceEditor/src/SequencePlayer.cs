/*
 * Drives an in-game preview of a sequence from the editor. A Windows Forms timer ticking every 50
 * ms advances a time value, which is clamped to the sequence's play range and sent to the
 * connected engine together with the play state and a force-2D-sound flag. BindToSequence attaches
 * a sequence, and until then the engine calls that need its entity ID are skipped. Sound dumping
 * plays the range once with looping off while the engine records a .wav file. Scene reset and
 * synchronize notifications from the engine service re-send time and play state and clear the
 * dumping flag.
 */
using System;
using System.Windows.Forms;
using System.IO;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    public sealed class SequencePlayer : ISequencePlayer, IDisposable
    {
        #region Public Interface to our native player

        /// <summary>
        /// Tears down the old sequence before switching. UpdateForce2DSoundState and Stop act on
        /// the current sequence field, so they must run while it still holds the old sequence.
        /// </summary>
        public void BindToSequence(ISequence newSequence, SequenceEditorControl editor)
        {
            if (sequence != null)
            {
                IsPreviewing = false;
                UpdateForce2DSoundState(false);
            }

            Stop();

            sequenceEditor = editor;
            sequence = newSequence;

            if (sequence != null)
            {
                IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                // Preview is turned on only while the engine is not in play mode; otherwise the
                // new sequence starts with previewing off.
                IsPreviewing = (engineService.PlayMode == EditorPlayMode.Stopped);

                UpdateForce2DSoundState(force2DSounds);
            }
            // Goes through the setter, so with a sequence the clamped start time is sent to the
            // engine and TimeChanged fires.
            Time = 0.0;

            RaisePlayStateChanged();
        }

        /// <summary>
        /// endTime is not read here; the end of playback is decided by IsTimePastPlayEnd in
        /// OnPreviewTick. previousTick is set before the timer starts so the first tick measures
        /// from now.
        /// </summary>
        public void Play(double startTime, double endTime)
        {
            previousTick = DateTime.Now;
            Time = startTime;
            previewTimer.Start();

            playState = PreviewState.PLAYING;
            UpdatePlayStateInEngine();

            RaisePlayStateChanged();
        }

        /// <summary>
        /// Playing means the timer is running; playState is not consulted.
        /// </summary>
        public bool IsPlaying
        {
            get { return previewTimer.Enabled; }
        }

        public void Stop()
        {
            previewTimer.Stop();

            // Stopping playback also ends a recording in progress.
            if (isDumpingSound)
            {
                StopSoundDumping();
            }

            playState = PreviewState.STOPPED;
            UpdatePlayStateInEngine();

            RaisePlayStateChanged();
        }

        public bool IsDumpingSound
        {
            get { return isDumpingSound; }
        }

        public double Time
        {
            get { return time; }
            set
            {
                // Time is passed through the sequence's clamp before being stored and sent. With
                // no sequence it is pinned at 0 and no TimeChanged event fires.
                if (sequence != null)
                {
                    time = sequence.ClamptTimeToPlayTime(value);
                    UpdatePreviewTimeInEngine(false);
                }
                else
                {
                    time = 0;
                }
            }
        }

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
            get { return isPreviewing; }
            set
            {
                isPreviewing = value;

                // Assumes any bound sequence is a SequenceEntityWrapper.
                if (sequence != null)
                {
                    ((SequenceEntityWrapper)sequence).EnablePreview(value);
                }
                // Any change of preview mode cancels a running sound recording.
                if (IsDumpingSound)
                {
                    Stop();
                }

                // When previewing resumes, the stored Force2DSounds choice is reapplied. When it
                // ends, playback stops and the entity is sent false.
                if (isPreviewing)
                {
                    UpdateForce2DSoundState(Force2DSounds);
                }
                else
                {
                    previewTimer.Stop();
                    Stop();
                    UpdateForce2DSoundState(false);
                }

                RaisePlayStateChanged();
            }
        }

        public bool Force2DSounds
        {
            get { return this.force2DSounds; }
            set
            {
                force2DSounds = value;
                UpdateForce2DSoundState(force2DSounds);
            }
        }

        public SequenceEditorControl SequenceEditor
        {
            get { return sequenceEditor; }
        }

        /// <summary>
        /// Sends the given value without changing force2DSounds, so the user's choice survives
        /// being switched off temporarily. Nothing is sent when the engine is disconnected or no
        /// sequence is bound.
        /// </summary>
        public void UpdateForce2DSoundState(bool value)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.IsConnected && sequence != null)
            {
                engineService.SequenceSetForce2DSounds(((SequenceEntityWrapper)sequence).EntityInstance.ID, value);
            }
        }

        // Updates the running game with the current time in the preview timeline
        public void UpdatePreviewTimeInEngine(bool wasLooped)
        {
            // UPDATE SEQUENCE TIME WITHIN THE GAME
            if (sequence != null)
            {
                IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                if (engineService.IsConnected)
                {
                    // wasLooped is true only when OnPreviewTick wrapped time back to 0 during
                    // looping playback.
                    engineService.SequenceSetPreviewTime(((SequenceEntityWrapper)sequence).EntityInstance.ID, new GameTime(time), wasLooped);
                }
            }

            // Fires even when there is no sequence or no connection.
            RaiseTimeChanged();
        }

        public string SoundDumpingDirectory
        {
            get { return soundDumpingDirectory; }
            set
            {
                // Listeners receive both paths, and the event is raised even when the value is
                // unchanged.
                string previousValue = soundDumpingDirectory;
                soundDumpingDirectory = value;
                RaiseSoundDumpingDirectoryChanged(previousValue, value);
            }
        }

        public void StopSoundDumping()
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.IsConnected)
            {
                engineService.StopSoundRecording();
            }
            isDumpingSound = false;
        }

        public void StartSoundDumping(double startTime, double endTime)
        {
            G2Debug.Assert(!isDumpingSound);
            // Expects no recording to be running and a directory to be set. The output file is the
            // directory, "/", the entity name and ".wav"; for example, directory D and name N give
            // D/N.wav.
            G2Debug.AssertHasValue(soundDumpingDirectory);

            if (sequence == null)
                return;

            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();

            string sequenceName = ((SequenceEntityWrapper)sequence).EntityInstance.Name;
            string soundDumpingFilename = soundDumpingDirectory + "/" + sequenceName + ".wav";

            // Make sure the file is not locked for writing by another program (and allow this program to overwrite it)
            FileInfo info = new FileInfo(soundDumpingFilename);
            try
            {
                // FileInfo.Delete does nothing when the file is absent. A file that is locked or
                // not writable shows an error and aborts before anything plays.
                info.Delete();
            }
            catch (IOException)
            {
                ShowDeletionError(soundDumpingFilename);
                return;
            }
            catch (System.Security.SecurityException)
            {
                ShowDeletionError(soundDumpingFilename);
                return;
            }
            catch (System.UnauthorizedAccessException)
            {
                ShowDeletionError(soundDumpingFilename);
                return;
            }

            // With no engine connection the old file is still deleted, but nothing plays or
            // records.
            if (engineService.IsConnected)
            {
                // turn off looping
                IsLooping = false;

                // let's play and record each frame
                Play(startTime, endTime);

                // start recording to a file
                engineService.StartSoundRecording(soundDumpingFilename);

                // Play has already raised its state event with the flag still false, so the event
                // is raised again here for listeners to see IsDumpingSound as true.
                isDumpingSound = true;

                RaisePlayStateChanged();
            }
        }

        private void ShowDeletionError(string soundDumpingFilename)
        {
            Dialog.ShowError("Could not open file '" + soundDumpingFilename + "' for writing. Make sure it is not locked by another application and that you have security permissions to write this file");
        }

        #endregion

        // ISequencePlayer setup...
        #region Events

        public event PlayerTimeChangedHandler TimeChanged;
        public event PlayStateChangedHandler PlayStateChanged;
        public event SoundDumpDirectoryChangedHandler SoundDumpingDirectoryChanged;
        public delegate void SoundDumpDirectoryChangedHandler(string previousDirectory, string newDirectory);

        /// <summary>
        /// Each raiser checks for subscribers first, so raising an event with no handlers does
        /// nothing.
        /// </summary>
        private void RaisePlayStateChanged()
        {
            if (PlayStateChanged != null)
            {
                PlayStateChanged(this);
            }
        }

        private void RaiseTimeChanged()
        {
            if (TimeChanged != null)
            {
                TimeChanged(this, time);
            }
        }

        private void RaiseSoundDumpingDirectoryChanged(string previousValue, string newValue)
        {
            if (SoundDumpingDirectoryChanged != null)
            {
                SoundDumpingDirectoryChanged(previousValue, newValue);
            }
        }
        #endregion

        // Private bits
        #region Private Methods and Data

        private enum PreviewState
        {
            /// <summary>
            /// These values are cast straight to SequencePreviewState when sent to the engine, so
            /// their order must match that enum.
            /// </summary>
            STOPPED,
            PLAYING,
        }

        /// <summary>
        /// A Windows Forms timer, so OnPreviewTick runs on the UI thread.
        /// </summary>
        private Timer previewTimer = new Timer();
        private ISequence sequence;
        private bool loopingPreview;
        /// <summary>
        /// Wall-clock time of the last tick, used to measure how far time advances on the next one.
        /// </summary>
        private DateTime previousTick;
        private bool force2DSounds;
        private bool isPreviewing;
        private double time;
        private PreviewState playState;
        private bool isDumpingSound;
        /// <summary>
        /// Empty until a directory is assigned through SoundDumpingDirectory.
        /// </summary>
        private string soundDumpingDirectory = "";
        private SequenceEditorControl sequenceEditor;

        private void UpdatePlayStateInEngine()
        {
            if (sequence == null)
                return;

            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.IsConnected)
            {
                engineService.SequenceSetPreviewPlayState(((SequenceEntityWrapper)sequence).EntityInstance.ID, (SequencePreviewState)playState);
            }
        }

        /// <summary>
        /// Advances by the real elapsed time rather than the nominal 50 ms. For example, ticks 62
        /// ms apart add 0.062 s, so late ticks do not slow playback.
        /// </summary>
        private void OnPreviewTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            TimeSpan diff = now - previousTick;
            double diffSeconds = (double)diff.Ticks / System.TimeSpan.TicksPerSecond;
            Time += diffSeconds;
            previousTick = now;

            bool wasLooped = false;

            // Passing the end wraps time to 0 in both cases. With looping the timer keeps running
            // and the wrap is flagged; otherwise Stop halts the timer and reports STOPPED.
            if (sequence.IsTimePastPlayEnd(Time))
            {
                Time = 0;
                if (loopingPreview)
                {
                    wasLooped = true;
                }
                else
                {
                    Stop();
                }
            }

            UpdatePreviewTimeInEngine(wasLooped);
        }

        /// <summary>
        /// Re-sends both the time and the play state, used after the engine's scene is reset or
        /// resynchronized.
        /// </summary>
        private void UpdateStateInEngine()
        {
            UpdatePreviewTimeInEngine(false);
            UpdatePlayStateInEngine();
        }

        private void OnSceneResetComplete(IEngineController engine)
        {
            // Reacts only to an active engine controller. The dumping flag is cleared without
            // calling StopSoundRecording.
            if (!(engine is IActiveEngineController))
            {
                return;
            }

            UpdateStateInEngine();

            isDumpingSound = false;
        }

        private void OnSceneSynchronizedCompleted(IEngineController engine)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // Reacts only to the engine the service currently treats as active.
            if (engine == engineService.ActiveEngine)
            {
                UpdateStateInEngine();

                isDumpingSound = false;
            }
        }
        #endregion

        #region IDisposable Interface

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Previewing is switched off while the timer still exists, because the IsPreviewing setter
        /// stops it. The timer is then unhooked and disposed, and the engine events are removed so
        /// the service no longer references this player.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources here...
                if (this.sequence != null)
                {
                    IsPreviewing = false;
                }

                if (previewTimer != null)
                {
                    previewTimer.Tick -= OnPreviewTick;
                    previewTimer.Dispose();
                    previewTimer = null;
                }

                IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                engineService.SceneResetComplete -= OnSceneResetComplete;
                engineService.SceneSynchronizedComplete -= OnSceneSynchronizedCompleted;
            }
        }

        /// <summary>
        /// Runs only when Dispose was skipped, since Dispose suppresses finalization; it reports
        /// that as a debug failure.
        /// </summary>
        ~SequencePlayer()
        {
            G2Debug.Fail("Dispose was not called!");
        }

        #endregion

        public SequencePlayer()
        {
            // The field is set directly rather than through the property, so construction sends
            // nothing to the engine and raises no events.
            isPreviewing = true;
            previewTimer.Interval = 50;
            previewTimer.Tick += OnPreviewTick;

            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // These subscriptions stay in place until Dispose removes them.
            engineService.SceneResetComplete += OnSceneResetComplete;
            engineService.SceneSynchronizedComplete += OnSceneSynchronizedCompleted;
        }
    }
}
