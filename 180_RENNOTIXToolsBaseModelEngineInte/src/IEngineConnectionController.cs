using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Connection;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// The source passed in is the whole IEngineController, not only its connection sub-controller.
	/// </summary>
	public delegate void DetailedConnectionStatusChangedHandler(IEngineController source);

	/// <summary>
	/// Interface for editor controls, which can control all controls but also provided serializable ones.
	/// </summary>
	public interface IEngineConnectionController : IEngineConnectionControllerList
	{
		DetailedConnectionStatus DetailedConnectionStatus { get; }

		PassiveEngineInfo EngineInfo { get; }

		string ProcessName { get; }

		int ProcessID { get; }

		string HostName { get; }

		string SiteName { get; }

		bool IsConnected { get; }

		/// <summary>
		/// Helper function to call a remote function on a remote process.
		/// Will catch exceptions from the remote machine and add it to the error list.
		/// 
		/// You may only call public functions of the editor root.
		/// 
		/// Remote call exceptions, as well as any delegate that attempts to return an EngineConnectionController,
		/// will be turned into error messages which can be viewed with the TargetErrors property.
		/// </summary>
		/// <param name="functionName">Function to call, must implement ISerializable</param>
		/// <param name="args">Args to said function</param>
		/// <returns>Whatever the function returns</returns>
		object CallIgnoreErrors(string functionName, params object[] args);

		/// <summary>
		/// This function allows asynchronous use of CallIgnoreErrors(). The async call occurs and after it completes,
		/// if the async call succeeds, the completeHandler will be invoked with the return value and an empty error string.
		/// If the async call fails, the completeHandler will be invoked with a null return value and the error text.
		/// </summary>
		bool BeginCallIgnoreErrors(string functionName, RemoteCallManager.RemoteCallCompleteHandler completeHandler, params object[] args);

		/// <summary>
		/// Helper function to call a remote function on the target engine.
		/// Note that errors will still be added to the RemoteEngineController
		/// even if this function is called, as errors are often returned while remote calls succeed.
		/// 
		/// You may only call public functions of the EditorRoot.
		/// Args and return values must implement ISerializable
		/// </summary>
		/// <param name="functionName">Function to call, must implement ISerializable</param>
		/// <param name="args">Args to said function, must implement ISerializable</param>
		/// <returns>Whatever the function returns</returns>
		object CallWithErrors(string functionName, params object[] args);

		/// <summary>
		/// This is an async version of the above call. When the remote call returns, it invokes the completeHandler
		/// with the result. The completeHandler will not be invoked until the next Update() call.
		/// </summary>
		void BeginCallWithErrors(string functionName, RemoteCallManager.RemoteCallCompleteHandler completeHandler, params object[] args);

		/// <summary>
		/// Like the above except you don't expect a response.  The call is done asynchronously..
		/// However subsequent calls to the same engine are not
		/// made until the first one finishes.
		/// </summary>
		void CallNoReturn(string functionName, params object[] args);
	}

    public interface IEngineConnectionControllerList
    {
		event TargetErrorsChangedHandler TargetErrorsChanged;
		IEnumerable<ErrorMessage> TargetErrors { get; }
		event TargetActivityHandler TargetActivity;

		event DetailedConnectionStatusChangedHandler DetailedConnectionStatusChanged;

		/// <summary>
		/// Event to query whether to force a claim on a target engine that is being used already.
		/// The engine's remote error will be passed for reference.
		/// </summary>
		event QueryForceClaimTargetHandler QueryForceClaimTarget;

		/// <summary>
		/// Event to query whether to accept an incoming connection.
		/// Provides the origin IP address and the engine information they represent.
		/// If the connection is already in use, will also provide the existing engine information.
		/// </summary>
		event QueryAcceptIncomingConnectionHandler QueryAcceptIncomingConnection;

		/// <summary>
		/// Event handler for when a connection initiated by an external process failed.
		/// If the external process failed at the listening stage, the ExistingEngineInfo will be null.
		/// Otherwise, the ExistingEngineInfo will be non-null and represent the valid engine information.
		/// </summary>
		event IncomingConnectionFailedHandler IncomingConnectionFailed;

		/// <summary>
		/// Disconnect from current connection, if any.
		/// </summary>
		bool Disconnect();
    }
}
