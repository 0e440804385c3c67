/*
 * Declares the delegate signature for handlers receiving UpdateCompleteEventArgs when an update
 * completes.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public delegate void UpdateCompleteEventHandler(Object sender, UpdateCompleteEventArgs e);
}
