/*
 * Declares the delegate signature for handlers receiving status changes through
 * StatusChangedEventArgs.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public delegate void StatusChangedEventHandler(Object sender, StatusChangedEventArgs e);
}
