/*
 * Declares the delegate signature for handlers receiving node state changes through
 * NodeStateChangedEventArgs.
 */
using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public delegate void NodeStateChangedEventHandler(Object sender, NodeStateChangedEventArgs e);
}
