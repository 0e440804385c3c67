/*
 * Runs a remote procedure call layer over message connections. A site is bound to a connection by
 * a handshake: the connecting side posts a Register message and the other side answers with a
 * RegisterAck. Each message is a type byte, then a binary header or a serialized payload. Incoming
 * calls are looked up by function name and site, and handed to that function's dispatcher, which
 * picks the thread that runs it. Outgoing calls wait on or are called back from PendingCall
 * entries that are keyed by call id. Sites, functions and pending calls live in maps that are
 * shared across threads, each guarded by its own lock.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace RENNOTIX.Tools.Connection
{
	/// <summary>
	/// One instance is reached through Instance. The static helpers such as SetMainDispatcher go
	/// through it, so the instance is created by the first use of any of them.
	/// </summary>
	public sealed class RemoteCallManager : Singleton<RemoteCallManager>
	{
		/// <summary>
		/// A span of -1 milliseconds, which WaitHandle.WaitOne reads as "wait forever". It is the
		/// default timeout for registration and for synchronous calls.
		/// </summary>
		private static readonly TimeSpan InfiniteTimeSpan = new TimeSpan(0, 0, 0, 0, -1);

		/// <summary>
		/// Shared counter for outgoing call ids, used by both CallInternal and the private
		/// CallNoReturn. Interlocked.Increment makes each id distinct across threads, and the first
		/// id is 1. After int.MaxValue it wraps to int.MinValue, which the uint cast turns into
		/// 2147483648.
		/// </summary>
		private int currentCallId;

		/// <summary>
		/// Set only through SetMainDispatcher. It is asserted non-null by RaiseEvent and by the
		/// MainThread policy in GetDispatcher.
		/// </summary>
		private IDispatcher mainThreadDispatcher;
		private readonly IDispatcher threadPoolDispatcher;
		private readonly IDispatcher newThreadDispatcher;
		/// <summary>
		/// Runs an action at once on the calling thread. For an incoming call, that is the
		/// connection's receive thread. DispatchResult checks for this type to move its Post onto
		/// the thread pool.
		/// </summary>
		private readonly IDispatcher inlineDispatcher = new InlineDispatcher();
		/// <summary>
		/// Created lazily by GetDispatcher under functionsLockObj, and then shared by every SERIAL
		/// function.
		/// </summary>
		private IDispatcher serialDispatcher;

		/// <summary>
		/// The remote site of the current incoming call.
		/// </summary>
		[ThreadStatic]
		private static RemoteCallManager.RemoteSite callingSite;

		/// <summary>
		/// Sum of serialized call payload lengths built by GenerateCallMessage. The one-byte
		/// message type is not counted.
		/// </summary>
		private ulong totalMessageBytes;

		/// <summary>
		/// Receives the name of the site whose registration state changed.
		/// </summary>
		public delegate void SiteRegistrationHandler(string siteName);

		/// <summary>
		/// The add and remove accessors replace the delegate without a lock. Each one builds a new
		/// combined delegate from the value last seen and swaps it in with CompareExchange.
		/// </summary>
		public event RemoteCallManager.SiteRegistrationHandler SiteRegistered
		{
			add
			{
				RemoteCallManager.SiteRegistrationHandler observed = this.siteRegistered;
				RemoteCallManager.SiteRegistrationHandler expected;
				do
				{
					expected = observed;
					RemoteCallManager.SiteRegistrationHandler updated = (RemoteCallManager.SiteRegistrationHandler)Delegate.Combine(expected, value);
					// CompareExchange returns the value that was in the field before the call. If
					// that differs from expected, another thread changed the field in between, so
					// the loop retries starting from the newer value.
					observed = Interlocked.CompareExchange<RemoteCallManager.SiteRegistrationHandler>(ref this.siteRegistered, updated, expected);
				}
				while (observed != expected);
			}
			remove
			{
				// Same compare-and-swap loop as add, but with Delegate.Remove. Removing a handler
				// that was never added leaves the delegate unchanged.
				RemoteCallManager.SiteRegistrationHandler observed = this.siteRegistered;
				RemoteCallManager.SiteRegistrationHandler expected;
				do
				{
					expected = observed;
					RemoteCallManager.SiteRegistrationHandler updated = (RemoteCallManager.SiteRegistrationHandler)Delegate.Remove(expected, value);
					observed = Interlocked.CompareExchange<RemoteCallManager.SiteRegistrationHandler>(ref this.siteRegistered, updated, expected);
				}
				while (observed != expected);
			}
		}

		/// <summary>
		/// Raised through RaiseEvent by UnregisterRemoteSite, before the site is deleted and before
		/// its pending calls are failed.
		/// </summary>
		public event RemoteCallManager.SiteRegistrationHandler SiteUnregistered
		{
			add
			{
				RemoteCallManager.SiteRegistrationHandler observed = this.siteUnregistered;
				RemoteCallManager.SiteRegistrationHandler expected;
				do
				{
					expected = observed;
					RemoteCallManager.SiteRegistrationHandler updated = (RemoteCallManager.SiteRegistrationHandler)Delegate.Combine(expected, value);
					observed = Interlocked.CompareExchange<RemoteCallManager.SiteRegistrationHandler>(ref this.siteUnregistered, updated, expected);
				}
				while (observed != expected);
			}
			remove
			{
				RemoteCallManager.SiteRegistrationHandler observed = this.siteUnregistered;
				RemoteCallManager.SiteRegistrationHandler expected;
				do
				{
					expected = observed;
					RemoteCallManager.SiteRegistrationHandler updated = (RemoteCallManager.SiteRegistrationHandler)Delegate.Remove(expected, value);
					observed = Interlocked.CompareExchange<RemoteCallManager.SiteRegistrationHandler>(ref this.siteUnregistered, updated, expected);
				}
				while (observed != expected);
			}
		}

		/// <summary>
		/// Called on a thread-pool thread by InvokePendingCallReturnHandler. On the failure paths
		/// shown, returnValue is null, because a failed result is stored as null or never stored.
		/// </summary>
		public delegate void RemoteCallCompleteHandler(object returnValue, bool failed);

		/// <summary>
		/// An incoming call as seen by the function that handles it. It carries the caller's call
		/// id and site, so the function or handler can send the result back with DispatchResult.
		/// </summary>
		public sealed class RemoteCall
		{
			private readonly uint callID;
			internal readonly RemoteCallManager.RemoteSite site;
			private readonly string functionName;
			internal readonly RemoteCallManager.Function function;
			private readonly List<object> args;
			private readonly bool expectResult;
			/// <summary>
			/// Number of DispatchResult calls made for this call. InvokeFunction reads it so that
			/// it posts a failure result only when no result has been dispatched yet.
			/// </summary>
			internal int dispatchCount;

			internal RemoteCall(uint callID, RemoteCallManager.RemoteSite site, string functionName, RemoteCallManager.Function function, List<object> args, bool expectResult)
			{
				this.callID = callID;
				this.site = site;
				this.functionName = functionName;
				this.function = function;
				this.args = args;
				this.expectResult = expectResult;
			}

			/// <summary>
			/// Returns the call arguments as an array.
			/// </summary>
			internal object[] GetArgArray()
			{
				// The array is passed straight to Delegate.DynamicInvoke, so its length and
				// element types must match the target's parameters.
				return this.args.ToArray();
			}

			#region PUBLIC PROPERTIES

			public string SiteName
			{
				get { return this.site.name; }
			}

			/// <summary>
			/// Indexes the received argument list, so an index out of range throws as List&lt;T&gt;
			/// does.
			/// </summary>
			public object GetArg(int index)
			{
				return this.args[index];
			}

			/// <summary>
			/// The process id on the remote end.
			/// </summary>
			public uint ProcessId
			{
				// Zero until the remote site's Register message has been received.
				get { return this.site.remoteProcessID; }
			}

			/// <summary>
			/// The name of the process at the remote end of the call.
			/// </summary>
			public string ProcessName
			{
				// Looked up among the processes on this machine, so the name is only meaningful
				// when the remote process runs on the same host.
				get { return this.site.RemoteProcessName; }
			}

			public string FunctionName
			{
				get { return this.functionName; }
			}
			#endregion

			/// <summary>
			/// Dispatch the result at the remote end.
			/// </summary>
			public void DispatchResult(object result)
			{
				// The increment is atomic, so each of two concurrent dispatches sees its own
				// count. The assertion flags every dispatch after the first.
				int dispatchCount = Interlocked.Increment(ref this.dispatchCount);
				G2Debug.Assert(dispatchCount == 1);

				// Calls sent through CallNoReturn carry expectResult false, so their caller waits
				// for nothing and no Result message is sent.
				if (!this.expectResult)
				{
					return;
				}

				// An INLINE function runs on the connection's receive thread, where Post may not be
				// called; its result is posted from the thread pool, as the register ack is.
				if (this.function.dispatcher is InlineDispatcher)
				{
					// The lambda captures result and the site, and the message is built and posted
					// later on a pool thread.
					ThreadPoolHelper.QueueUserWorkItem(() => PostResult(this.site, this.callID, result));
				}
				else
				{
					PostResult(this.site, this.callID, result);
				}

				// Logged after the result has been posted or queued, so the log line comes after
				// the send has been started.
				if (RemoteCallManager.Instance.settings.loggingEnabled)
				{
					TraceSink.TraceInfo("RPC Log", "{0} SEND RESULT [{1}] ({2})", new object[]
					{
						this.callID,
						this.site.name,
						ObjectToString(result)
					});
				}
			}
		}

		public delegate void DispatchDelegate();

		/// <summary>
		/// GetDispatcher maps each policy to a dispatcher. The aliases share underlying values, for
		/// example Off equals MainThread and On equals ThreadPool, so code cannot tell an alias
		/// from the name it stands for.
		/// </summary>
		public enum CallThreadPolicy
		{
			MainThread,
			NewThread,
			ThreadPool,
			/// <summary>Runs on the connection's receiving thread.</summary>
			INLINE,
			/// <summary>Runs one call at a time, in arrival order, on one worker thread.</summary>
			SERIAL,
			UIThread = MainThread,
			CallOnBackgroundThread = NewThread,
			PARALLEL = ThreadPool,
			AnyThread = ThreadPool,
			AnyOther = ThreadPool,
			ConcurrentOnLocalThread = INLINE,
			Queue = SERIAL,
			Off = MainThread,
			On = ThreadPool
		}

		/// <summary>
		/// Must be called before a MainThread function is registered and before any site registers.
		/// RaiseEvent and the MainThread policy both assert that this dispatcher is set.
		/// </summary>
		public static void SetMainDispatcher(IDispatcher dispatcher)
		{
			Instance.mainThreadDispatcher = dispatcher;
		}

		public static IDispatcher GetMainDispatcher()
		{
			return Instance.mainThreadDispatcher;
		}
		#region PRIVATE CLASSES
		/// <summary>
		/// Payload of a Call message, stored after the type byte. expectResult tells the callee
		/// whether the caller waits for a Result message.
		/// </summary>
		[Serializable]
		[G2Type("SCallData")]
		private class CallData
		{
			// callID needs to be in the envelope so that it is available in the case of deserialization error.
			public uint callID;
			public string functionName;
			public List<object> arguments;
			public bool expectResult;
		}

		/// <summary>
		/// Payload of a Result message. callID selects the PendingCall it completes, and a
		/// RemoteCallException as result marks a failed call.
		/// </summary>
		[Serializable]
		[G2Type("SResultData")]
		private class ResultData
		{
			public uint callID;
			public object result;
		}

		/// <summary>
		/// General message types.
		/// </summary>
		private enum MessageType : byte
		{
			/// <summary>
			/// Register this site.
			/// </summary>
			Register = 1,
			/// <summary>
			/// Acknowledge registration.
			/// </summary>
			RegisterAck,
			/// <summary>
			/// Call message.
			/// </summary>
			Call,
			/// <summary>
			/// Result message.
			/// </summary>
			Result,
		}

		/// <summary>
		/// Sent as the second byte of both Register and RegisterAck. Undefined, which is 0, means
		/// that no handshake message has set it yet, and ReceiveMessage then rejects Call and
		/// Result messages. The type also selects the settings of RPCBinarySerializer. Each named
		/// value other than Undefined is a single bit.
		/// </summary>
		internal enum EndpointType : byte
		{
			Undefined   = 0x00,
			PCnative    = 0x01,
			PCmanaged   = 0x02,
			XBox360     = 0x04,
			PS3         = 0x08,
			Durango		= 0x10,
			Orbis		= 0x20,
		}

		private sealed class Settings
		{
			/// <summary>
			/// SPINNING_MILLISECONDS_WHEN_WAITING_FOR_ACK is 0,
			/// MILLISECONDS_BETWEEN_LOGGING_WHEN_WAITING_FOR_ACK is 10000, and
			/// ENDPOINT_LOGGING_ENABLED is false.
			/// </summary>
			public const int SPINNING_MILLISECONDS_WHEN_WAITING_FOR_ACK = 0;
			public const int MILLISECONDS_BETWEEN_LOGGING_WHEN_WAITING_FOR_ACK = 10000;
			public const bool ENDPOINT_LOGGING_ENABLED = false;

			/// <summary>
			/// Turned on in the constructor from the RPCLogging application option. It gates every
			/// "RPC Log" trace line.
			/// </summary>
			public bool loggingEnabled;
			public readonly TimeSpan defaultTimeoutForRemoteSites = RemoteCallManager.InfiniteTimeSpan;
		}

		/// <summary>
		/// A registered handler paired with the dispatcher that decides which thread runs Invoke.
		/// The constructor asserts a dispatcher, so an invalid policy is caught when the function
		/// is registered.
		/// </summary>
		internal abstract class Function
		{
			public readonly IDispatcher dispatcher;
			public readonly string name;

			/// <summary>
			/// Runs the call. Unless the call was sent with expectResult false, it must lead to one
			/// DispatchResult, or the synchronous caller waits until its timeout.
			/// </summary>
			public abstract void Invoke(RemoteCallManager.RemoteCall call);

			protected Function(string name, IDispatcher dispatcher)
			{
				this.name = name;
				G2Debug.Assert(dispatcher != null);
				this.dispatcher = dispatcher;
			}
		}

		/// <summary>
		/// Wraps any delegate, which is invoked by reflection with the received arguments. Its
		/// return value becomes the result, and a void delegate sends null.
		/// </summary>
		private sealed class DelegateFunction : RemoteCallManager.Function
		{
			private readonly Delegate function;

			public DelegateFunction(string name, Delegate function, IDispatcher dispatcher)
				: base(name, dispatcher)
			{
				this.function = function;
			}

			public override void Invoke(RemoteCallManager.RemoteCall call)
			{
				try
				{
					// If the target throws, DynamicInvoke wraps the exception in a
					// TargetInvocationException, and DispatchResult is skipped. InvokeFunction
					// then reports the failure.
					object returnValue = this.function.DynamicInvoke(call.GetArgArray());
					call.DispatchResult(returnValue);
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					DumpException(ex);
					// Rethrowing keeps the exception chain, so InvokeFunction can take the
					// innermost message with GetBaseException.
					throw;
				}
			}

			/// <summary>
			/// Logs the exception, then recurses into each InnerException, so a chain of three
			/// exceptions gives three entries.
			/// </summary>
			private static void DumpException(Exception exception)
			{
				TraceSink.TraceError("RemoteCallManager", exception.ToString());

				if (exception.InnerException != null)
				{
					TraceSink.TraceError("RemoteCallManager", "InnerException:");
					DumpException(exception.InnerException);
				}
			}
		}

		/// <summary>
		/// Hands the RemoteCall itself to the handler. The handler reads the arguments with GetArg
		/// and must call DispatchResult itself when the caller expects a result.
		/// </summary>
		private sealed class DirectHandlerFunction : RemoteCallManager.Function
		{
			private readonly RemoteCallHandler handler;

			public DirectHandlerFunction(string name, RemoteCallHandler handler, IDispatcher dispatcher)
				: base(name, dispatcher)
			{
				this.handler = handler;
			}

			public override void Invoke(RemoteCallManager.RemoteCall call)
			{
				this.handler(call);
			}
		}

		/// <summary>
		/// Per-connection state created by CreateSite. It is reachable by both site name and
		/// connection until DeleteSite removes it.
		/// </summary>
		internal sealed class RemoteSite
		{
			public readonly string name;
			public readonly Connection connection;
			public uint remoteProcessID;
			private string remoteProcessName;
			/// <summary>
			/// Set once a Register message from the remote side has been answered.
			/// </summary>
			public bool ackSent;
			/// <summary>
			/// Set by a received RegisterAck, after this side's ack has been posted, or by the
			/// Disconnected callback. It is manual-reset, so it stays set for any later wait.
			/// </summary>
			public ManualResetEvent registeredEvent = new ManualResetEvent(false);
			internal EndpointType endpointType;
			private ISerializer binarySerializer;

			/// <summary>
			/// XML serializer used for every Call and Result message that ReceiveMessage decodes
			/// and that CallInternal and PostResult send.
			/// </summary>
			internal readonly ISerializer serializer = new RemoteCallManager.RPCDotNetSerializer();

			public RemoteSite(string name, Connection connection)
			{
				this.name = name;
				this.connection = connection;
				this.remoteProcessID = 0;
			}

			public string RemoteProcessName
			{
				get
				{
					// Cached after the first lookup, including the "Unknown process" fallback, so
					// a process that starts later under the same id is not picked up.
					if(this.remoteProcessName == null)
					{
						try
						{
							// GetProcessById throws ArgumentException when no such process runs.
							// An id above int.MaxValue becomes negative through the cast and also
							// lands in that catch.
							Process p = Process.GetProcessById((int) remoteProcessID);
							try
							{
								// ProcessName throws InvalidOperationException when the process
								// has exited after it was found.
								this.remoteProcessName = p.ProcessName;
							}
							catch(System.InvalidOperationException)
							{
								this.remoteProcessName = "Unknown process";
							}

						}
						catch(ArgumentException)
						{
							this.remoteProcessName = "Unknown process";
						}
					}
					return this.remoteProcessName;
				}
			}

			/// <summary>
			/// Needs the endpoint type from the handshake, because RPCBinarySerializer picks its
			/// settings from it. It is built once per site on first use.
			/// </summary>
			internal ISerializer BinarySerializer
			{
				get
				{
					if(this.binarySerializer == null)
					{
						G2Debug.Assert(this.endpointType != EndpointType.Undefined);
						this.binarySerializer = new RemoteCallManager.RPCBinarySerializer(this.endpointType);
					}
					return this.binarySerializer;
				}
			}
		}

		/// <summary>
		/// One entry for each outgoing call sent by CallInternal. A result, unregistration, a Post
		/// failure or a timeout can complete it, and only the path that removes it from
		/// pendingCalls under the lock fills in its outcome.
		/// </summary>
		private sealed class PendingCall
		{
			private uint callID;
			public readonly RemoteSite site;
			/// <summary>
			/// Volatile, so the thread waiting in CallInternal reads the values written by the
			/// receive or unregister thread.
			/// </summary>
			public volatile bool pending;
			public volatile bool failed;
			public string failReason;
			public object result;
			public readonly RemoteCallManager.RemoteCallCompleteHandler returnHandler;
			/// <summary>
			/// Set when a result arrives or the site is unregistered, which wakes the thread
			/// waiting in CallInternal.
			/// </summary>
			public readonly AutoResetEvent completedEvent;

			public PendingCall(uint callID, RemoteSite site, RemoteCallManager.RemoteCallCompleteHandler returnHandler)
			{
				this.callID = callID;
				this.site = site;
				this.failed = false;
				this.pending = true;
				this.result = null;
				this.returnHandler = returnHandler;
				this.completedEvent = new AutoResetEvent(false);
			}
		}

		#endregion

		/// <summary>
		/// Runs the handler on the main dispatcher. If the caller is not on that thread,
		/// BeginInvoke queues the handler and returns at once. The handler is the delegate as it
		/// was when passed in, so subscribers added later are not called.
		/// </summary>
		private void RaiseEvent(SiteRegistrationHandler handler, string siteName)
		{
			G2Debug.Assert
			(
				mainThreadDispatcher != null,
				"RemoteCallManager.SetMainDispatcher() was not called before RemoteCallManager.RaiseEvent()"
			);
			if (mainThreadDispatcher.InvokeRequired)
			{
				this.mainThreadDispatcher.BeginInvoke(
					() =>
						{
							handler(siteName);
						}
					);
			}
			else
			{
				handler(siteName);
			}
		}

		/// <summary>
		/// True from the moment CreateSite adds the name, so it can be true before the handshake
		/// completes. It is false for a null or empty name.
		/// </summary>
		public bool IsSiteRegistered(string siteName)
		{
			return FindSite(siteName) != null;
		}

		/// <summary>
		/// The site must be in both maps before Start, because ReceiveMessage asserts that every
		/// message comes from a known connection.
		/// </summary>
		private RemoteSite CommonRegisterRemoteSite(Connection connection, string siteName)
		{
			RemoteSite site = CreateSite(siteName, connection);
			// Need a callback when the connection dies ...
			connection.Disconnected +=
				() =>
					{
						// In order to avoid deadlocks, we don't implement any waits or blocking calls in this thread.
						// Hence the registration function we're deadlocked to is informed that the disconnection is taking
						// place
						site.registeredEvent.Set();

						// Removes the site and fails its pending calls, but only if it is still
						// registered.
						UnregisterRemoteSite(connection);
						// Queued to the pool so that the Disconnected callback does not block on
						// Disconnect.
						ThreadPoolHelper.QueueUserWorkItem(new Action(connection.Disconnect));
					};

			connection.Start();

			return site;
		}

		public void RegisterIncomingRemoteSite(Connection connection, string siteName)
		{
			RegisterIncomingRemoteSite(connection, siteName, RemoteCallManager.InfiniteTimeSpan);
		}

		/// <summary>
		/// Sends no Register message. The wait ends when PostRegistrationAck has answered the
		/// remote side's Register, when a RegisterAck arrives, when the connection drops, or when
		/// the timeout expires.
		/// </summary>
		public void RegisterIncomingRemoteSite(Connection connection, string siteName, TimeSpan timeOut)
		{
			RemoteSite site = CommonRegisterRemoteSite(connection, siteName);

			// On timeout the site is disconnected and deleted before the exception is thrown. With
			// the default infinite timeout this wait ends only through the event.
			if (!site.registeredEvent.WaitOne(timeOut))
			{
				connection.Disconnect();
				DeleteSite(site);
				throw new RemoteCallException("Registration timeout");
			}

			// The event may have been set by the Disconnected callback, which has already removed
			// the site.
			if (!connection.Connected)
			{
				throw new RemoteCallException("Site disconnected while registering");
			}
			// Registration events are raised only on success, and on the main dispatcher.
			RaiseEvent(this.siteRegistered, siteName);
		}

		public void RegisterOutgoingRemoteSite(Connection connection, string siteName)
		{
			RegisterOutgoingRemoteSite(connection, siteName, RemoteCallManager.InfiniteTimeSpan);
		}

		/// <summary>
		/// Sends Register and waits for the remote side's RegisterAck, or for its Register, which
		/// PostRegistrationAck answers by also setting the event.
		/// </summary>
		public void RegisterOutgoingRemoteSite(Connection connection, string siteName, TimeSpan timeOut)
		{
			RemoteSite site = CommonRegisterRemoteSite(connection, siteName);

			// Posted after Start. A Post failure is only logged, so the wait below then ends by
			// timeout or by disconnection.
			this.PostRegistration(site);

			if (!site.registeredEvent.WaitOne(timeOut))
			{
				connection.Disconnect();
				DeleteSite(site);
				throw new RemoteCallException("Registration timeout");
			}

			if (!connection.Connected)
			{
				throw new RemoteCallException("Site disconnected while registering");
			}
			RaiseEvent(this.siteRegistered, siteName);
		}

		/// <summary>
		/// Removes the site from both maps and fails every call still pending on it. Callers
		/// blocked in CallInternal then throw with "Site unregistered".
		/// </summary>
		private void UnregisterRemoteSite(RemoteSite remoteSite)
		{
			RaiseEvent(this.siteUnregistered, remoteSite.name);

			DeleteSite(remoteSite);

			// Matching entries are collected first and removed in a second loop, because a
			// Dictionary cannot be changed while it is being enumerated.
			List<KeyValuePair<uint, PendingCall>> calls = new List<KeyValuePair<uint, PendingCall>>();
			lock (this.pendingCallsLockObj)
			{
				foreach (KeyValuePair<uint, PendingCall> call in this.pendingCalls)
				{
					if (call.Value.site == remoteSite)
					{
						calls.Add(call);
					}
				}
				foreach (KeyValuePair<uint, PendingCall> call in calls)
				{
					this.pendingCalls.Remove(call.Key);
				}
			}

			// Completion runs after the lock is released. Each return handler is queued to the
			// thread pool by InvokePendingCallReturnHandler.
			foreach (KeyValuePair<uint, PendingCall> keyValue in calls)
			{
				// The reason and the failed flag are written before completedEvent is set, so the
				// woken waiter reads them.
				keyValue.Value.pending = false;
				keyValue.Value.failReason = "Site unregistered";
				keyValue.Value.failed = true;
				keyValue.Value.completedEvent.Set();
				InvokePendingCallReturnHandler(keyValue.Value);
			}
		}

		private void UnregisterRemoteSite(Connection connection)
		{
			// Finds nothing if DeleteSite already ran, for example after a registration timeout.
			// The call then does nothing.
			RemoteSite site = FindSite(connection);
			if (site != null)
			{
				UnregisterRemoteSite(site);
			}
		}

		/// <summary>
		/// Maps a policy to its dispatcher. MainThread needs SetMainDispatcher first, and SERIAL
		/// builds its worker on first use.
		/// </summary>
		private IDispatcher GetDispatcher(CallThreadPolicy policy)
		{
			return policy switch
			{
				CallThreadPolicy.MainThread => Get_MainDispatcher(),
				CallThreadPolicy.NewThread => this.newThreadDispatcher,
				CallThreadPolicy.ThreadPool => this.threadPoolDispatcher,
				CallThreadPolicy.INLINE => this.inlineDispatcher,
				CallThreadPolicy.SERIAL => Get_SerialDispatcher(),
				_ => Get_InvalidDispatcher(),
			};

			IDispatcher Get_SerialDispatcher()
			{
				// Takes functionsLockObj, so two threads asking for SERIAL at once still create
				// one worker.
				lock (this.functionsLockObj)
				{
					if (this.serialDispatcher == null)
					{
						var dispatcher = new WorkerThreadDispatcher();
						dispatcher.Start();
						// Nothing stops this dispatcher: its worker, made a background thread by
						// its first action, does not keep the process alive once the program ends.
						dispatcher.BeginInvoke(() => Thread.CurrentThread.IsBackground = true);
						this.serialDispatcher = dispatcher;
					}
					return this.serialDispatcher;
				}
			}

			// Local Functions
			IDispatcher Get_MainDispatcher()
			{
				G2Debug.Assert(this.mainThreadDispatcher != null, "No main dispatcher registered");
				return this.mainThreadDispatcher;
			}

			IDispatcher Get_InvalidDispatcher()
			{
				// Returns null, which the Function constructor's assertion then reports.
				G2Debug.Fail("Invalid dispatcher");
				return null;
			}
		}

		private void RegisterFunction(string functionName, Delegate function, string siteName, IDispatcher dispatcher)
		{
			Function tmp = new DelegateFunction(functionName, function, dispatcher);
			RegisterFunction(functionName, siteName, tmp);
		}

		/// <summary>
		/// A siteName of "" registers the function for every site that has no function of its own
		/// under this name.
		/// </summary>
		public void RegisterFunction(string functionName, Delegate function, string siteName, CallThreadPolicy policy)
		{
			RegisterFunction(functionName, function, siteName, GetDispatcher(policy));
		}

		/// <summary>Registers the function for any site (empty site name), run on the main thread.</summary>
		public void RegisterFunction(string functionName, Delegate function)
		{
			RegisterFunction(functionName, function, "", CallThreadPolicy.MainThread);
		}

		/// <summary>
		/// Always registers under the empty site name, so the handler serves every site that has no
		/// function of its own under this name.
		/// </summary>
		private void RegisterDirectHandler(string functionName, RemoteCallHandler handler, IDispatcher dispatcher)
		{
			Function tmp = new DirectHandlerFunction(functionName, handler, dispatcher);
			RegisterFunction(functionName, "", tmp);
		}

		public void RegisterDirectHandler(string functionName, RemoteCallHandler handler, CallThreadPolicy policy)
		{
			RegisterDirectHandler(functionName, handler, GetDispatcher(policy));
		}

		/// <summary>
		/// Remove the function from this site.
		///
		/// After this function, the function cannot be called by RPC, if the remote site
		/// reconnects.
		/// </summary>
		public void UnregisterFunction(string functionName, string siteName)
		{
			lock (this.functionsLockObj)
			{
				// Unknown function or site names are ignored. Removing the last site leaves an
				// empty inner map behind, which FindFunction treats as not found.
				if (this.functions.TryGetValue(functionName, out Dictionary<string, Function> functionsBySite))
				{
					functionsBySite.Remove(siteName);
				}
			}
		}

		/// <summary>
		/// Adds the function under its name and site, creating the inner map on first use. A
		/// duplicate pair is asserted, and Dictionary.Add then throws ArgumentException.
		/// </summary>
		private void RegisterFunction(string functionName, string siteName, Function function)
		{
			lock (this.functionsLockObj)
			{
				if (!this.functions.TryGetValue(functionName, out var functionsBySite))
				{
					functionsBySite = new Dictionary<string, Function>();
					this.functions.Add(functionName, functionsBySite);
				}
				G2Debug.Assert(!functionsBySite.ContainsKey(siteName), string.Format(
					"Function {0} is already registered for site {1}!", functionName, siteName));
				functionsBySite.Add(siteName, function);
			}
		}

		/// <summary>
		/// Prefers the exact site, then falls back to the empty site name. Example: with "Ping"
		/// registered for "" and for "Editor", a call from "Editor" gets the Editor entry, a call
		/// from "Game" gets the "" entry, and an unknown name returns null.
		/// </summary>
		private Function FindFunction(string functionName, string siteName)
		{
			G2Debug.Assert(functionName != null);
			G2Debug.Assert(siteName != null);
			lock (this.functionsLockObj)
			{
				if (this.functions.TryGetValue(functionName, out var functionsBySite))
				{
					if (functionsBySite.TryGetValue(siteName, out var function)
						|| functionsBySite.TryGetValue("", out function)) // no site specific function?
					{
						return function;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The name of the site handling the current incoming RPC call
		/// </summary>
		public static string GetCallingSiteName()
		{
			// Valid only on a thread that is running InvokeFunction, because callingSite is
			// thread-static and set only there.
			G2Debug.Assert(RemoteCallManager.callingSite != null);
			return RemoteCallManager.callingSite.name;
		}

		/// <summary>
		/// The process id on the remote end of the current incoming RPC call.
		/// </summary>
		public static uint GetCallingProcessID()
		{
			// Returns 0 outside an incoming call instead of asserting.
			if (RemoteCallManager.callingSite == null)
			{
				return 0;
			}

			return RemoteCallManager.callingSite.remoteProcessID;
		}

		/// <summary>
		/// The connection used by the current incoming RPC call.
		/// </summary>
		public Connection GetCallingConnection()
		{
			// Like GetCallingSiteName, this is valid only inside a call run by InvokeFunction.
			G2Debug.Assert(RemoteCallManager.callingSite != null);
			return RemoteCallManager.callingSite.connection;
		}

		#region MESSAGE RECEPTION

		/// <summary>
		/// Main entry point when low-level messages have been received from a connection.
		/// We emit calls to the remote functions.
		/// </summary>
		public void ReceiveMessage(Connection connection, byte[] message, int length)
		{
			// Messages can arrive only after CreateSite has mapped the connection, because the
			// connection is started after that.
			RemoteSite site = FindSite(connection);
			G2Debug.Assert(site != null);

			// length is the count of valid bytes, and the buffer may be longer. At least the type
			// byte is required.
			if (message == null || length < 1 || length > message.Length)
			{
				TraceSink.TraceError("RemoteCallManager", "Malformed message of {0} bytes received on connection: {1}", new object[]
				{
					length,
					connection.RemoteHostName
				});
				connection.Disconnect();
				return;
			}

			// The type byte decides the layout. Register and RegisterAck are handled before the
			// check that the site has completed its handshake.
			MessageType msgType = (MessageType)message[0];
			switch (msgType)
			{
				case MessageType.Register:
					{
						// Register is type, endpoint and a 4-byte process id, so it needs at least
						// 6 bytes. A 5-byte message is rejected and the connection dropped.
						if (length < 2 + sizeof(uint))
						{
							TraceSink.TraceError("RemoteCallManager", "Malformed message of {0} bytes received on connection: {1}", new object[]
							{
								length,
								connection.RemoteHostName
							});
							connection.Disconnect();
							return;
						}
						site.endpointType = (EndpointType)message[1];
						// BitConverter reads in this machine's byte order, as
						// GenerateRegisterMessage writes it with BitConverter.GetBytes.
						uint remoteProcessID = BitConverter.ToUInt32(message, 2);
						if (this.settings.loggingEnabled)
						{
							TraceSink.TraceInfo("RPC Log", "RECV REGISTER ({0}) endpoint type: {1}", new object[]
							{
								remoteProcessID,
								site.endpointType
							});
						}
						site.remoteProcessID = remoteProcessID;
						// The ack is posted from the thread pool, and registeredEvent is set there
						// after the post.
						PostRegistrationAck(site);
						site.ackSent = true;
					}
					return;
				case MessageType.RegisterAck:
					// RegisterAck is type and endpoint, so it needs 2 bytes.
					if (length < 2)
					{
						TraceSink.TraceError("RemoteCallManager", "Malformed message of {0} bytes received on connection: {1}", new object[]
						{
							length,
							connection.RemoteHostName
						});
						connection.Disconnect();
						return;
					}
					// The type may already be known from a Register received on this connection. A
					// second value is then only asserted to match.
					if (site.endpointType == EndpointType.Undefined)
					{
						site.endpointType = (EndpointType)message[1];
					}
					else
					{
						G2Debug.Assert(site.endpointType == (EndpointType)message[1]);
					}
					// Wakes RegisterOutgoingRemoteSite, or an incoming registration that also
					// receives an ack.
					site.registeredEvent.Set();
					if (this.settings.loggingEnabled)
					{
						TraceSink.TraceInfo("RPC Log", "RECV REGISTER ACK endpoint type: {0}", new object[]
						{
							site.endpointType
						});
					}
					return;
			}

			// Make sure the remote site has been registered.
			if (site.endpointType == EndpointType.Undefined)
			{
				TraceSink.TraceError("RemoteCallManager", "Unexpected message type {0} received on connection: {1}", new object[]
				{
					message[0],
					connection.RemoteHostName
				});
				// A Call or Result, or any unknown type byte, arriving before the handshake drops
				// the connection.
				connection.Disconnect();
				return;
			}

			// Dumps the whole buffer as ASCII, including the type byte and any bytes past length.
			Action<string> UnsafeObject__LogDeserializationError = (string additionalInfo) =>
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("failed to deserialize data");
				sb.Append("Host name: ").AppendLine(connection.RemoteHostName);
				sb.AppendLine("RPC Message:");
				sb.AppendLine(Encoding.ASCII.GetString(message));
				sb.Append("additional info: ").AppendLine(additionalInfo);

				TraceSink.TraceError("RemoteCallManager", "{0}", new object[] { sb });
				G2Debug.Fail(sb.ToString());
			};

			switch (msgType)
			{
				case MessageType.Call:
					{
						CallData data;
						try
						{
							// Offset 1 skips the type byte, and the serializer reads length minus
							// offset bytes. For example, a 100-byte message yields 99 payload
							// bytes starting at index 1.
							data = site.serializer.Deserialize<CallData>
							(
								message,
								1,
								length
							);
							// RPCDotNetSerializer returns null instead of throwing on an
							// XmlException.
							if (data == null)
							{
								UnsafeObject__LogDeserializationError("serializer returned null");
								break;
							}
						}
						catch (Exception ex)
						{
							UnsafeObject__LogDeserializationError(ex.ToString());
							break;
						}

						if (this.settings.loggingEnabled)
						{
							TraceSink.TraceInfo("RPC Log", "{0} RECV CALL{1} {2}({3})", new object[]
							{
								data.callID,
								(data.expectResult) ? "R" : "",
								data.functionName,
								ListToString(data.arguments)
							});
						}

						// Looks up an exact-site match first, then a function registered for every
						// site.
						Function function = FindFunction(data.functionName, site.name);
						if (function != null)
						{
							RemoteCall call = new RemoteCall(data.callID, site, function.name, function, data.arguments, data.expectResult);
							// The dispatcher picks the thread. For INLINE the function runs right
							// here on the receive thread, before the next message is read.
							function.dispatcher.BeginInvoke(
								() =>
									{
										InvokeFunction(call);
									}
								);
						}
						else
						{
							TraceSink.TraceWarning("RemoteCallManager", string.Format("Call to unregistered function {0}", data.functionName));
							// A caller waiting for a result gets the failure as its result, posted from
							// the thread pool as this is the receive thread.
							if (data.expectResult)
							{
								ThreadPoolHelper.QueueUserWorkItem(() => PostResult(site, data.callID, new RemoteCallException(string.Format("Call to unregistered function {0}", data.functionName))));
							}
						}
					}
					break;
				case MessageType.Result:
					{
						ResultData result;
						try
						{
							result = site.serializer.Deserialize<ResultData>
							(
								message,
								1,
								length
							);
							if (result == null)
							{
								UnsafeObject__LogDeserializationError("serializer returned null");
								break;
							}
						}
						catch (Exception ex)
						{
							UnsafeObject__LogDeserializationError(ex.ToString());
							break;
						}

						if (this.settings.loggingEnabled)
						{
							TraceSink.TraceInfo("RPC Log", "{0} RECV RESULT ({1})", new object[]
							{
								result.callID,
								ObjectToString(result.result)
							});
						}

						// Removing the entry under the lock makes this the only path that
						// completes the call. A timeout or unregistration that comes later finds
						// nothing to remove.
						PendingCall pending;
						lock (this.pendingCallsLockObj)
						{
							if (this.pendingCalls.TryGetValue(result.callID, out pending))
							{
								this.pendingCalls.Remove(result.callID);
							}
						}

						G2Debug.Assert(pending != null, "No pending call for result");
						// A result whose id is no longer pending is dropped, for example one that
						// arrives after its caller timed out.
						if (pending == null)
						{
							break;
						}

						// The result is stored before completedEvent is set, so the waiting thread
						// in CallInternal sees it once it wakes. A RemoteCallException is the
						// callee's report that the function failed; the call then has no result, as
						// on the other failures.
						pending.failReason = (result.result as RemoteCallException)?.Message;
						pending.failed = pending.failReason != null;
						pending.result = pending.failed ? null : result.result;
						pending.pending = false;
						pending.completedEvent.Set();

						// Call the return handler if any
						InvokePendingCallReturnHandler(pending);
					}
					break;
				default:
					// An unknown type byte after the handshake is only logged, and the connection
					// stays open.
					TraceSink.TraceWarning("RemoteCallManager", "unknown message received: {0}",
						new object[] { Encoding.ASCII.GetString(message) });
					break;
			}
		}

		/// <summary>
		/// Joins the items with ", ", and nested lists go in braces. Example: 1, "a" and a list of
		/// 2 and 3 give 1, "a", {2, 3}.
		/// </summary>
		private static string ListToString(IList args)
		{
			StringBuilder sb = new StringBuilder(64);
			for (int i = 0; i < args.Count; i++)
			{
				sb.Append(ObjectToString(args[i]));
				if (i < args.Count - 1)
				{
					sb.Append(", ");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Strings and ResourceIDs are quoted, null prints as null, lists recurse, and anything
		/// else uses ToString.
		/// </summary>
		private static string ObjectToString(object arg)
		{
			if (arg == null)
			{
				return "null";
			}
			if (arg is string || arg is ResourceID)
			{
				return string.Format("\"{0}\"", arg);
			}
			if (arg is IList list)
			{
				return "{" + ListToString(list) + "}";
			}
			return arg.ToString();
		}

		/// <summary>
		/// The handler always runs on a pool thread, never on the receive or calling thread. It
		/// reads result and failed after they have been set.
		/// </summary>
		private static void InvokePendingCallReturnHandler(PendingCall call)
		{
			if(call.returnHandler != null)
			{
				ThreadPoolHelper.QueueUserWorkItem(() =>
				{
					call.returnHandler(call.result, call.failed);
				});
			}
		}
		#endregion

		#region CALLING
		/// <summary>
		/// Every message built here asks for a result, even for BeginCall, because the Result
		/// message is what drives the return handler. Synchronous callers block until completion or
		/// the timeout. Asynchronous callers return at once.
		/// </summary>
		private object CallInternal(RemoteSite site, string functionName, RemoteCallCompleteHandler returnHandler, bool waitForReturnValue, TimeSpan timeout, params object[] args)
		{
			uint callId = (uint)Interlocked.Increment(ref this.currentCallId);

			PendingCall call = new PendingCall(callId, site, returnHandler);

			List<object> pargs = new List<object>(args.Length);
			foreach (object arg in args)
			{
				pargs.Add(arg);
			}

			// Calls that expect a result always use the site's XML serializer.
			byte[] callMessage = GenerateCallMessage(callId, functionName, pargs, true, site.serializer);

			Connection connection = site.connection;
			// Registered before posting, so a result that arrives before Post returns still finds
			// its pending call.
			lock (this.pendingCallsLockObj)
			{
				this.pendingCalls.Add(callId, call);
			}

			// Must post from outside the lock since there may be a thread write-locking inside post 
			// and waiting for invokation of this function on another thread.
			try
			{
				connection.Post(callMessage);
			}
			catch (ConnectionException ex)
			{
				// Make sure that the pending call (if any) is cleared.
				lock (this.pendingCallsLockObj)
				{
					// Remove returns false if unregistration has already completed the call. The
					// handler then runs only once.
					if (this.pendingCalls.Remove(callId))
					{
						call.failReason = ex.Message;
						call.failed = true;
						InvokePendingCallReturnHandler(call);
					}
				}
				// Asynchronous callers learn of the failure only through returnHandler.
				if (waitForReturnValue)
				{
					throw new RemoteCallException(string.Format("Synchronous call {0} to {1} failed, {2}",
						functionName, site.name, call.failReason), ex);
				}
			}

			if (this.settings.loggingEnabled)
			{
				TraceSink.TraceInfo("RPC Log", "{0} SEND CALLR [{1}] {2}({3})", new object[]
				{
					callId,
					site.name,
					functionName,
					ListToString(pargs)
				});
			}

			if (!waitForReturnValue)
			{
				return null;
			}

			// On timeout the waiter removes the call itself. If Remove fails, a result or an
			// unregistration took the call first, and its outcome stands.
			if (!call.completedEvent.WaitOne(timeout))
			{
				lock (this.pendingCallsLockObj)
				{
					if (this.pendingCalls.Remove(callId))
					{
						call.failReason = "Call times out";
						call.failed = true;
					}
				}
			}

			// Read after the wait, so it reflects whichever path completed the call.
			if (call.failed)
			{
				throw new RemoteCallException(string.Format("Synchronous call {0} to {1} failed, {2}",
					functionName, site.name, call.failReason));
			}

			return call.result;
		}


		/// <summary>
		/// Finds the site by connection and waits without a time limit.
		/// </summary>
		public object Call(Connection connection, string functionName, params object[] args)
		{
			return CallWithTimeout(connection, functionName, RemoteCallManager.InfiniteTimeSpan, args);
		}

		public object CallWithTimeout(Connection connection, string functionName, TimeSpan timeout, params object[] args)
		{
			RemoteSite site = FindSite(connection);
			if (site == null)
			{
				throw new RemoteCallException(string.Format("Unknown connection {0} for call to {1}",
					connection.RemoteHostName, functionName));
			}
			return CallInternal(site, functionName, null, true, timeout, args);
		}

		/// <summary>
		/// Throws at once for an unknown connection. Otherwise the outcome arrives only through
		/// returnHandler.
		/// </summary>
		public void BeginCall(Connection connection, string functionName, RemoteCallCompleteHandler returnHandler, params object[] args)
		{
			RemoteSite site = FindSite(connection);
			if (site == null)
			{
				throw new RemoteCallException(string.Format("Unknown connection {0} for call to {1}",
					connection.RemoteHostName, functionName));
			}
			CallInternal(site, functionName, returnHandler, false, RemoteCallManager.InfiniteTimeSpan, args);
		}

		public void CallNoReturn(Connection connection, string functionName, params object[] args)
		{
			CallNoReturn(connection, false, functionName, args);
		}

		/// <summary>
		/// Unlike Call and BeginCall, an unknown connection only logs a warning.
		/// </summary>
		public void CallNoReturn(Connection connection, bool useBinarySerializer, string functionName, params object[] args)
		{
			RemoteSite site = FindSite(connection);
			if (site == null)
			{
				TraceSink.TraceWarning("RemoteCallManager", "Unable to call {0} on connection {1} : {2}",
					new object[] { functionName, connection.RemoteHostName, "Site not found" });
				return;
			}

			CallNoReturn(site, useBinarySerializer, functionName, args);
		}


		public object Call(string siteName, string functionName, params object[] args)
		{
			return CallWithTimeout(siteName, functionName, RemoteCallManager.InfiniteTimeSpan, args);
		}

		/// <summary>
		/// Completes the task from the return handler on a pool thread. The failure reason is not
		/// passed on, so a failed call gives a generic message. An unknown site throws from
		/// BeginCall synchronously instead of faulting the task.
		/// </summary>
		public Task<object> CallAsync(string siteName, string functionName, params object[] args)
		{
			var tcs = new TaskCompletionSource<object>();
			var returnHandler = new RemoteCallCompleteHandler((returnValue, failed) =>
			{
				if (failed)
				{
					tcs.SetException(new RemoteCallException("Async call failed"));
				}
				else
				{
					tcs.SetResult(returnValue);
				}
			});

			this.BeginCall(siteName, functionName, returnHandler, args);

			return tcs.Task;
		}

		/// <summary>
		/// A null or empty site name finds no site and throws here.
		/// </summary>
		public object CallWithTimeout(string siteName, string functionName, TimeSpan timeout, params object[] args)
		{
			RemoteSite site = FindSite(siteName);
			if (site == null)
			{
				throw new RemoteCallException(string.Format("Unknown remote site {0} for call to {1}", siteName, functionName));
			}
			return CallInternal(site, functionName, null, true, timeout, args);
		}

		public void BeginCall(string siteName, string functionName, RemoteCallCompleteHandler returnHandler, params object[] args)
		{
			RemoteSite site = FindSite(siteName);
			if (site == null)
			{
				throw new RemoteCallException(string.Format("Unknown remote site {0} for call to {1}", siteName, functionName));
			}
			CallInternal(site, functionName, returnHandler, false, RemoteCallManager.InfiniteTimeSpan, args);
		}

		public void CallNoReturn(string siteName, string functionName, params object[] args)
		{
			CallNoReturn(siteName, false, functionName, args);
		}

		public void CallNoReturn(string siteName, bool useBinarySerializer, string functionName, params object[] args)
		{
			RemoteSite site = FindSite(siteName);
			if (site == null)
			{
				TraceSink.TraceWarning("RemoteCallManager", "Unable to call {0} on {1} : {2}",
					new object[] { functionName, siteName, "Site not found" });
				return;
			}

			this.CallNoReturn(site, useBinarySerializer, functionName, args);
		}

		/// <summary>
		/// Uses up a call id but adds no pending entry. The message carries expectResult false, so
		/// the remote side sends no result.
		/// </summary>
		private void CallNoReturn(RemoteSite site, bool useBinarySerializer, string functionName, params object[] args)
		{
			uint callId = (uint)Interlocked.Increment(ref this.currentCallId);

			List<object> pargs = new List<object>(args.Length);
			foreach (object arg in args)
			{
				pargs.Add(arg);
			}

			// The binary serializer needs the endpoint type from the handshake.
			ISerializer serializer = useBinarySerializer ? site.BinarySerializer : site.serializer;

			byte[] callMessage = GenerateCallMessage(callId, functionName, pargs, false, serializer);
			try
			{
				site.connection.Post(callMessage);
			}
			catch (ConnectionException ex)
			{
				TraceSink.TraceWarning("RemoteCallManager", "Unable to call {0} on {1} : {2}",
					new object[] { functionName, site.name, ex });
				return;
			}

			if (this.settings.loggingEnabled)
			{
				TraceSink.TraceInfo("RPC Log", "{0} SEND CALL [{1}] {2}({3})", new object[]
				{
					callId,
					site.name,
					functionName,
					ListToString(pargs)
				});
			}
		}

		/// <summary>
		/// Executes the actual function that handles the call that just came in.
		/// </summary>
		private static void InvokeFunction(RemoteCall call)
		{
			// Saved and restored in finally, so a thread already inside one incoming call, such as
			// a receive thread running an INLINE call, gets its earlier site back afterwards.
			RemoteSite savedSite = RemoteCallManager.callingSite;
			RemoteCallManager.callingSite = call.site;
			try
			{
				call.function.Invoke(call);
			}
			catch (Exception ex)
			{
				TraceSink.TraceWarning(
					"RemoteCallManager",
					"Invoking remote-method {0} failed with error {1}, received from {2}",
					new object[]
					{
						call.FunctionName,
						ex.Message,
						call.SiteName
					});
				// A caller waiting for a result gets the failure as its result, and its call fails
				// with this message.
				if (call.dispatchCount == 0)
				{
					// For a DelegateFunction this unwraps the TargetInvocationException to the
					// target's own message. The caller's CallInternal then uses it as failReason.
					call.DispatchResult(new RemoteCallException(ex.GetBaseException().Message));
				}
			}
			finally
			{
				RemoteCallManager.callingSite = savedSite;
			}
		}

		#endregion

		#region MESSAGE POSTING

		/// <summary>
		/// Sends this process's Register. A Post failure is only logged, and the caller's wait ends
		/// by timeout or disconnection.
		/// </summary>
		private void PostRegistration(RemoteSite site)
		{
			if (this.settings.loggingEnabled)
			{
				TraceSink.TraceInfo("RPC Log", "SEND REGISTER (pid:{0}) to {1}", new object[]
				{
					Process.GetCurrentProcess().Id,
					site.name
				});
			}

			byte[] registerMessage = GenerateRegisterMessage();
			try
			{
				site.connection.Post(registerMessage);
			}
			catch (ConnectionException ex)
			{
				TraceSink.TraceWarning("RemoteCallManager", "PostRegistration failed: {0}",
					new object[] { ex.Message });
			}
		}

		/// <summary>
		/// The message is built now and posted later on a pool thread. registeredEvent is set even
		/// when the post fails, so a waiting RegisterIncomingRemoteSite still returns.
		/// </summary>
		private void PostRegistrationAck(RemoteSite site)
		{
			byte[] ackMessage = GenerateRegisterAckMessage();
			ThreadPoolHelper.QueueUserWorkItem(() =>
			{
				if (this.settings.loggingEnabled)
				{
					TraceSink.TraceInfo("RPC Log", "SEND REGISTER ACK to {0}", new object[]
					{
						site.name
					});
				}

				try
				{
					site.connection.Post(ackMessage);
				}
				catch (ConnectionException ex)
				{
					TraceSink.TraceWarning("RemoteCallManager", "PostRegistrationAck failed: {0}",
						new object[] { ex.Message });
				}

				site.registeredEvent.Set();
			});
		}

		/// <summary>
		/// Always uses the site's XML serializer. A failed post is logged, and the remote caller
		/// keeps waiting up to its own timeout.
		/// </summary>
		private static void PostResult(RemoteSite site, uint callID, object result)
		{
			byte[] resultMessage = GenerateResultMessage(callID, result, site.serializer);
			try
			{
				site.connection.Post(resultMessage);
			}
			catch (ConnectionException ex)
			{
				TraceSink.TraceWarning("RemoteCallManager", "Unable to post RPC result to {0} : {1}",
					new object[] { site.name, ex.Message });
			}
		}

		#endregion

		#region MESSAGE CREATION

		/// <summary>
		/// Six bytes: type 1, endpoint PCmanaged (2), then the 4-byte process id in this machine's
		/// byte order.
		/// </summary>
		private static byte[] GenerateRegisterMessage()
		{
			MemoryStream ms = new MemoryStream();
			ms.WriteByte((byte)MessageType.Register);		// message type
			ms.WriteByte((byte)EndpointType.PCmanaged);		// endpoint type (.NET)
			int processID = Process.GetCurrentProcess().Id;
			ms.Write(BitConverter.GetBytes(processID), 0, 4);

			return ms.ToArray();
		}

		/// <summary>
		/// Two bytes: type 2, then endpoint PCmanaged (2).
		/// </summary>
		private static byte[] GenerateRegisterAckMessage()
		{
			MemoryStream ms = new MemoryStream();
			ms.WriteByte((byte)MessageType.RegisterAck);	// message type
			ms.WriteByte((byte)EndpointType.PCmanaged);		// endpoint type (.NET)
			return ms.ToArray();
		}

		/// <summary>
		/// Type byte 3 followed by the serialized CallData. Both the caller and the ReceiveMessage
		/// side use the same serializer choice.
		/// </summary>
		private byte[] GenerateCallMessage(uint callID, string functionName, List<Object> arguments, bool expectResult, ISerializer serializer)
		{
			G2Debug.Assert(functionName != null);

			CallData data = new CallData
			{
				callID = callID,
				functionName = functionName,
				arguments = arguments,
				expectResult = expectResult
			};


			byte[] serializedData = serializer.Serialize(data);

			// Capacity is exact: one type byte plus the payload.
			MemoryStream ms = new MemoryStream(1 + serializedData.Length);
			ms.WriteByte((byte)MessageType.Call);			// Message type
			ms.Write(serializedData, 0, serializedData.Length);		// data
			this.totalMessageBytes += (UInt64) serializedData.Length;

			return ms.ToArray();
		}

		/// <summary>
		/// Type byte 4 followed by the serialized ResultData.
		/// </summary>
		private static byte[] GenerateResultMessage(uint callID, object result, ISerializer serializer)
		{
			MemoryStream ms = null;
			try
			{
				ResultData data = new ResultData
				{
					callID = callID,
					result = result
				};

				byte[] serializedData = serializer.Serialize(data);

				ms = new MemoryStream(1 + serializedData.Length);
				ms.WriteByte((byte)MessageType.Result);			// Message type
				ms.Write(serializedData, 0, serializedData.Length);		// data
			}
			catch (SerializationException ex)
			{
				G2Debug.Fail("Unable so serialize RPC result: " + ex.Message);
			}

			return ms.ToArray();
		}
		#endregion

		#region SERIALIZERS

		/// <summary>
		/// In Deserialize, length is the end position in bytes, not a count, so the bytes read are
		/// length minus offset.
		/// </summary>
		internal interface ISerializer
		{
			byte[] Serialize<T>(T data);
			T Deserialize<T>(byte[] bytes, int offset, int length);
		}

		/// <summary>
		/// XML text encoded as UTF-8, through the shared G2XmlSerializer instance.
		/// </summary>
		private sealed class RPCDotNetSerializer : ISerializer
		{
			public byte[] Serialize<T>(T data)
			{
				string serializedData = G2XmlSerializer.DefaultInstance.SerializeToString<T>(data);

				byte[] bytes = Encoding.UTF8.GetBytes(serializedData);
				return bytes;
			}

			public T Deserialize<T>(byte[] bytes, int offset, int length)
			{
				try
				{
					// Decodes length minus offset bytes starting at offset, which matches the
					// arguments ReceiveMessage passes.
					return (T)G2XmlSerializer.DefaultInstance.DeserializeFromString<T>(Encoding.UTF8.GetString(bytes, offset, length - offset));
				}
				catch (XmlException ex)
				{
					TraceSink.TraceError("RemoteCallManager", "exception while deserializing data: {0}", new object[] { ex.ToString() });
					return default(T); // Some deserialization problems do not throw.
				}
			}
		}
		#endregion

		#region BINARY SERIALIZER

		/// <summary>
		/// Binary format whose settings and custom serializers depend on the remote endpoint type.
		/// It is used only for CallNoReturn with useBinarySerializer.
		/// </summary>
		private sealed class RPCBinarySerializer : ISerializer
		{
			private BinarySerializer serializer = new BinarySerializer();

			public RPCBinarySerializer(EndpointType endpointType)
			{
				switch (endpointType)
				{
					// Native and console endpoints get rebasing info and a wider set of type
					// converters than managed peers.
					case EndpointType.PCnative:
					case EndpointType.Durango:
					case EndpointType.Orbis:
						this.serializer.ChangeSettings(
							new BinarySerializer.Settings
							{
								targetCharset = System.Runtime.InteropServices.CharSet.Ansi,
								targetEndianness = G2Utility.Endianness.Big,
								includeRebasingInfo = true,
								includeObjectIdentities = false
							});

						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ListToTArrayCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.StringToZStringCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ObjectToZVariantCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.TypenameToTypeIDCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ResourceIDToStringCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.FailOnTypeCustomSerializer<SerializedValue>());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.DictionaryToTwoArraysCustomSerializer());
						break;
					// Managed peers get the same charset and endianness without rebasing info, and
					// a smaller set of converters.
					case EndpointType.PCmanaged:
						this.serializer.ChangeSettings(
							new BinarySerializer.Settings
							{
								targetCharset = System.Runtime.InteropServices.CharSet.Ansi,
								targetEndianness = G2Utility.Endianness.Big,
								includeRebasingInfo = false,
								includeObjectIdentities = false
							});
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ListToTArrayCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ObjectToZVariantCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ResourceIDToStringCustomSerializer());
						this.serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.DictionaryToTwoArraysCustomSerializer());
						break;
					// These endpoint types keep the BinarySerializer defaults.
					case EndpointType.XBox360:
					case EndpointType.PS3:
					default:
						// Undefined, or
						// Deprecated platforms.
						break;
				}
			}

			public byte[] Serialize<T>(T data)
			{
				return this.serializer.Serialize(data);
			}

			public T Deserialize<T>(byte[] bytes, int offset, int length)
			{
				// Reads length minus offset bytes from offset, as RPCDotNetSerializer does.
				MemoryStream memoryStream = new MemoryStream(bytes, offset, length - offset);					 
				// It's ok to use Object as the expected type since we will always deserialize the second serialization pass.
				return (T)this.serializer.Deserialize(typeof(object), memoryStream);
			}
		}
		#endregion
		#region STATISTICS
		public void ClearStatistics()
		{

		}

		public void DumpStatistics()
		{

		}
		#endregion        

		/// <summary>
		/// Falls back to "UNKNOWN" outside an incoming call.
		/// </summary>
		public string GetCallingSiteHostName()
		{
			return (RemoteCallManager.callingSite != null) ? RemoteCallManager.callingSite.connection.RemoteHostName : "UNKNOWN";
		}

		#region SITES
		/// <summary>
		/// A null or empty name returns null without taking the lock.
		/// </summary>
		private RemoteSite FindSite(string siteName)
		{
			if (string.IsNullOrEmpty(siteName))
			{
				return null;
			}

			RemoteSite site;
			// Read lock, so lookups from many threads run together and block only while CreateSite
			// or DeleteSite holds the write lock.
			using(this.sitesSlimLock.ReadLock())
			{
				this.siteNameToRemoteSiteMap.TryGetValue(siteName, out site);
			}
			return site;
		}

		private RemoteSite FindSite(Connection connection)
		{
			RemoteSite site;
			using(this.sitesSlimLock.ReadLock())
			{
				// A connection that is not mapped leaves site null.
				this.connectionToRemoteSiteMap.TryGetValue(connection, out site);
			}
			return site;
		}

		/// <summary>
		/// Adds the site under both keys in one write-lock section, so readers never see it under
		/// one key only.
		/// </summary>
		private RemoteSite CreateSite(string siteName, Connection connection)
		{
			RemoteSite site = new RemoteSite(siteName, connection);
			using(this.sitesSlimLock.WriteLock())
			{
				G2Debug.Assert(!this.siteNameToRemoteSiteMap.ContainsKey(siteName), string.Format(
					"A site is already registered for the connection or the name {0}!",
					siteName));
				// Dictionary.Add throws ArgumentException on a duplicate key, after the assertion
				// has reported it.
				this.siteNameToRemoteSiteMap.Add(siteName, site);
				G2Debug.Assert(!this.connectionToRemoteSiteMap.ContainsKey(connection), string.Format(
					"The connection is already registered for site: {0}!",
					siteName));
				this.connectionToRemoteSiteMap.Add(connection, site);
			}

			return site;
		}

		/// <summary>
		/// Removing keys that are already gone is harmless. The site can be deleted by a
		/// registration timeout and then again through the Disconnected callback.
		/// </summary>
		private void DeleteSite(RemoteSite remoteSite)
		{
			using (this.sitesSlimLock.WriteLock())
			{
				this.siteNameToRemoteSiteMap.Remove(remoteSite.name);
				this.connectionToRemoteSiteMap.Remove(remoteSite.connection);
			}
		}
		#endregion

		#region PRIVATE FIELDS
		private readonly Settings settings = new Settings();

		/// <summary>
		/// Locks both the functions map and each function within.
		/// </summary>
		private readonly object functionsLockObj = new object();
		/// <summary>
		/// Per function map between a remote site and the function.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, Function>> functions = new Dictionary<string, Dictionary<string, Function>>();


		/// <summary>
		/// Lock for the pending calls map.
		/// </summary>
		private readonly object pendingCallsLockObj = new object();
		/// <summary>
		/// Map between call ids and calls pending
		/// </summary>
		private readonly Dictionary<uint, PendingCall> pendingCalls = new Dictionary<uint, PendingCall>();


		/// <summary>
		/// Lock for the remote sites map.
		/// </summary>
		private readonly ReaderWriterLockSlim sitesSlimLock = new ReaderWriterLockSlim();
		/// <summary>
		/// connection name to remote site
		/// </summary>
		private readonly Dictionary<string, RemoteSite> siteNameToRemoteSiteMap = new Dictionary<string, RemoteSite>();
		/// <summary>
		/// connection to remote site
		/// </summary>
		private readonly Dictionary<Connection, RemoteSite> connectionToRemoteSiteMap = new Dictionary<Connection, RemoteSite>();
		#endregion


		
		/// <summary>
		/// Starts as an empty delegate that callers cannot name for removal, so RaiseEvent is
		/// always handed a non-null handler.
		/// </summary>
		private SiteRegistrationHandler siteRegistered = new SiteRegistrationHandler(delegate(string siteName)
																								{
																								});
		
		private SiteRegistrationHandler siteUnregistered = new SiteRegistrationHandler(delegate(string siteName)
																									  {
																									  });
		
		private readonly object statisticsLockObj = new object();
		
		/// <summary>
		/// Private, so the instance comes only from Singleton. Logging can be switched on only when
		/// an application instance supplies the RPCLogging option.
		/// </summary>
		private RemoteCallManager()
		{
			this.threadPoolDispatcher = new ThreadPoolDispatcher();

			this.newThreadDispatcher = new NewThreadDispatcher();

			if (G2Application.Instance != null)
			{
				this.settings.loggingEnabled = this.settings.loggingEnabled ||
					G2Application.Instance.GetApplicationOptionBool("RPCLogging", false);
			}
			else
			{
				TraceSink.TraceWarning("RemoteCallManager", "This application is not handling application options and so it's not possible to enable RPC logging through options.");
			}
		}
	}
}
