/*
 * Declares the delegate signature for handlers notified that the model changed, carrying plain
 * EventArgs.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public delegate void ModelChangedEventHandler(Object sender, EventArgs e);
}
