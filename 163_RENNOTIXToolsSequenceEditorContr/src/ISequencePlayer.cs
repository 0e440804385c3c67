/*
 * Playback contract that binds a player to a sequence and an editor, plays between a start and an
 * end time, and reports time and play-state changes through events.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SequenceEditorControl {
	public interface ISequencePlayer {
		void BindToSequence(ISequence sequence, SequenceEditorControl editor);

		event PlayStateChangedHandler PlayStateChanged;
		void Play(double starttime, double endtime);
		bool IsPlaying { get; }
		void Stop();

		double Time { get; set; }
		event PlayerTimeChangedHandler TimeChanged;

		bool IsLooping { get; set; }
		bool IsPreviewing { get; set; }
	}
}
