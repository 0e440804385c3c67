/*
 * Event data for the timeline view, holding a single settable time value.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
	/// <see cref="EventArgs"/>
	public class TimeLineViewEventArgs : EventArgs
	{
		public Double Time { get; set; }
	}
}
