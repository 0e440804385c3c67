/*
 * Event argument types carrying a status text, a base64 playing-animations string or a full
 * debugger snapshot; their setters are internal, so only this assembly fills them in.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public class StatusChangedEventArgs : EventArgs
	{
		public string Status
		{
			get;
			internal set;
		}
	}
	
	public class PlayingAnimationsEventArgs : EventArgs
	{
		public string PlayingAnimationsBase64
		{
			get;
			internal set;
		}
	}
	
	public class UpdateCompleteEventArgs : EventArgs
	{
		public AnimationDebuggerData AnimationDebuggerData
		{
			get;
			internal set;
		}
	}
}
