using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// In addition to standard ISupportsInitializeNotification, this interface
	/// defines method which will take place before BeginInit is called.
	/// </summary>
	public interface ISupportFullInitializeNotification : ISupportInitializeNotification
	{
		/// <summary>
		/// Call before BeginInit called
		/// </summary>
		event System.EventHandler Initializing;
	}
}
