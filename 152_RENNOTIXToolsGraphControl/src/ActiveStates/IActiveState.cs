using System;
using System.Windows.Forms;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	/// <summary>
	/// Represents a mouse active state.
	/// </summary>
	/// <remarks>Active state may implement additional interfaces to tell the view control to activate the state in certain ways.</remarks>
	internal interface IActiveState : IDisposable
	{
		/// <summary>
		/// Mouse move notification.
		/// </summary>
		void OnMouseMove(MouseEventArgs e);

		/// <summary>
		/// Notification that the state was aborted.
		/// </summary>
		void EndAction(Boolean isAborting);
	}
}
