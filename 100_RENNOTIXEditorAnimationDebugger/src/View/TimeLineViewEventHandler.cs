using System;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
	/// <see cref="EventHandler"/>
	public delegate void TimeLineViewEventHandler(Object sender, TimeLineViewEventArgs e);
}
