/*
 * Declares the delegate signature for handlers receiving PlayingAnimationsEventArgs about playing
 * animations.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public delegate void PlayingAnimationsEventHandler(Object sender, PlayingAnimationsEventArgs e);
}
