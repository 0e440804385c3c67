/*
 * Manages the connections of one active engine and a set of passive engines held in an
 * EngineControllerList. It offers connect and disconnect calls, and internal Raise methods through
 * which engine events reach this object's subscribers. Sockets arriving from the optional listener
 * are offered to QueryAcceptIncomingConnection handlers. If a handler supplies engine info, any
 * engine already using that info is disconnected and the socket is handed to the active or passive
 * connect path. Target errors reported by individual engines are cached per engine key and merged
 * on demand. Property changes of the active engine's connection are forwarded with this object as
 * sender.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public class EngineConnectionControllerList : DisposableUtil.ManagedStrictDisposable, IEngineConnectionControllerList, INotifyPropertyChanged
    {
        readonly EngineControllerList list;

        EngineConnectionListener connectionListener;

        /// <summary>
        /// Per-engine error cache: UpdateTargetErrors replaces an engine's whole entry and
        /// ClearTargetErrors removes it, so each key holds only that engine's latest list.
        /// </summary>
        readonly Dictionary<PassiveEngineKey, List<ErrorMessage>> targetErrorMessages = new Dictionary<PassiveEngineKey, List<ErrorMessage>>();

        /// <summary>
        /// connectionListener may be null, in which case incoming sockets are never handled here;
        /// list.ActiveEngine must already exist, because its Connection is dereferenced below.
        /// </summary>
        internal EngineConnectionControllerList(EngineControllerList list, EngineConnectionListener connectionListener)
        {
            this.list = list;
            this.connectionListener = connectionListener;

            if (connectionListener != null)
            {
                connectionListener.EngineConnectionIncoming += connectionListener_EngineConnectionIncoming;
            }

            EngineConnectionController c = list.ActiveEngine.Connection;
            // Forwards the connection's own event args unchanged, but with this list as the sender
            // instead of the connection.
            c.PropertyChanged +=
                (sender, e) =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, e);
                    }
                };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers are not stored here; they are attached to and detached from the connection of
        /// whatever ActiveEngine the list holds at that moment.
        /// </summary>
        public event EngineConnectionStateChangedHandler ActiveEngineConnectionChanged
        {
            add
            {
                list.ActiveEngine.Connection.EngineConnectionChanged += value;
            }
            remove
            {
                list.ActiveEngine.Connection.EngineConnectionChanged -= value;
            }
        }

        public event EngineConnectionStateChangedHandler PassiveEngineConnectionChanged;

        public void ConnectActive()
        {
            // Passes no existing socket, unlike the incoming-connection path, which hands over a
            // socket it has already accepted.
            ConnectActive(null);
        }

        public void ConnectPassive(PassiveEngineInfo info)
        {
            ConnectPassive(info, null);
        }

        public event TargetErrorsChangedHandler TargetErrorsChanged;

        public IEnumerable<ErrorMessage> TargetErrors
        {
            get
            {
                // Builds a fresh flattened list on each read, so callers get a snapshot; for
                // example, cached lists of 2 and 1 messages yield 3 messages.
                List<ErrorMessage> result = new List<ErrorMessage>();
                foreach (var x in targetErrorMessages.Values)
                {
                    result.AddRange(x);
                }
                return result;
            }
        }

        public event TargetActivityHandler TargetActivity;

        public event DetailedConnectionStatusChangedHandler DetailedConnectionStatusChanged;

        public event QueryForceClaimTargetHandler QueryForceClaimTarget;

        public event QueryAcceptIncomingConnectionHandler QueryAcceptIncomingConnection;

        public event IncomingConnectionFailedHandler IncomingConnectionFailed;

        public bool Disconnect()
        {
            bool wasConnected = false;
            // Both steps always run because |= does not short-circuit, so the active engine is
            // disconnected even when a passive one already reported true.
            wasConnected |= DisconnectAllPassives();
            wasConnected |= list.ActiveEngine.Connection.Disconnect();
            return wasConnected;
        }

        internal void UpdateTargetErrors(IEngineController source)
        {
            G2Debug.Assert(source.Connection.EngineInfo != null);
            // Reads the source connection's TargetErrors through the interface cast; ToList copies
            // them, so later changes in the source show up only after the next update.
            targetErrorMessages[source.Connection.EngineInfo.Key] = ((IEngineConnectionControllerList)source.Connection).TargetErrors.ToList();
            RaiseTargetErrorsChanged(source);
        }

        internal void ClearTargetErrors(IEngineController source)
        {
            // Unlike UpdateTargetErrors, a missing EngineInfo is tolerated here and simply skips
            // both the removal and the event.
            if (source.Connection.EngineInfo == null)
            {
                return;
            }
            targetErrorMessages.Remove(source.Connection.EngineInfo.Key);
            RaiseTargetErrorsChanged(source);
        }

        bool DisconnectAllPassives()
        {
            bool wasConnected = false;
            // The assert below expects every disconnect to remove its engine from
            // list.PassiveEngines, so iterating a copy keeps enumeration valid while the list
            // shrinks.
            List<EngineController> engineList = new List<EngineController>(list.PassiveEngines);
            foreach (var e in engineList)
            {
                wasConnected |= e.Connection.Disconnect();
            }
            G2Debug.Assert(list.PassiveEngines.Count == 0);
            return wasConnected;
        }

        internal void RaiseTargetActivity(IEngineController source)
        {
            if (TargetActivity != null)
            {
                TargetActivity(source);
            }
        }

        internal void RaiseQueryForceClaimTarget(QueryForceClaimTargetEventArgs args)
        {
            if (QueryForceClaimTarget != null)
            {
                QueryForceClaimTarget(args);
            }
        }

        internal void RaiseDetailedConnectionStatusChanged(IEngineController source)
        {
            if (DetailedConnectionStatusChanged != null)
            {
                DetailedConnectionStatusChanged(source);
            }
        }

        #region IEngineConnectionControllerList Members

        public bool DisconnectPassive(EngineController engine)
        {
            // An engine that is not in the passive list, such as the active engine, yields false
            // and is left untouched.
            if (list.PassiveEngines.Contains(engine))
            {
                this.list.DisconnectPassiveEngine(engine);
                return true;
            }
            return false;
        }
        #endregion

        internal void RaisePassiveEngineConnectionChanged(EngineController engine, EngineConnectionStatus connectionStatus)
        {
            if (PassiveEngineConnectionChanged != null)
            {
                PassiveEngineConnectionChanged(engine, connectionStatus);
            }
        }

        protected override void DisposeManagedResources()
        {
            if (connectionListener != null)
            {
                // Nulling the field after unsubscribing makes a repeated dispose skip this block.
                connectionListener.EngineConnectionIncoming -= connectionListener_EngineConnectionIncoming;
                connectionListener = null;
            }
        }

        void Connect(PassiveEngineInfo info, Socket existingConnectionSocket)
        {
            // Supplied info that matches the active engine's info reconnects the active engine
            // instead of creating a new passive one.
            if (info == list.ActiveEngine.Connection.EngineInfo)
            {
                ConnectActive(existingConnectionSocket);
            }
            else
            {
                ConnectPassive(info, existingConnectionSocket);
            }
        }

        void ConnectActive(Socket existingConnectionSocket)
        {
            list.ActiveEngine.Connection.Connect(existingConnectionSocket);
        }

        void ConnectPassive(PassiveEngineInfo info, Socket existingConnectionSocket)
        {
            // Rejects a second controller for the same info; the EngineConnectionException is
            // caught and reported when this runs for an incoming socket.
            bool thisEngineAlreadyConnected = list.PassiveEngines.Any(e => info == e.Connection.EngineInfo);
            if (thisEngineAlreadyConnected)
            {
                throw new EngineConnectionException(string.Format("{0} is already connecting, connected or disconnecting.", info));
            }

            // If the engine isn't connected, then we attempt to connect.
            var engine = new EngineController(list, info);
            // The engine joins the list before connecting, so it is already visible to list
            // lookups during the attempt.
            list.AddPassiveEngine(engine);
            engine.RegisterFunctions(null);

            // The flag and finally remove the engine again if Connect throws, and the exception
            // still propagates, so a failed attempt leaves no stale passive engine.
            bool connected = false;
            try
            {
                engine.Connection.Connect(existingConnectionSocket);
                connected = true;
            }
            finally
            {
                if (!connected)
                {
                    list.RemovePassiveEngine(engine);
                }
            }
        }

        void connectionListener_EngineConnectionIncoming(EngineConnectionIncomingEventArgs args)
        {
            // Another subscriber has already taken this socket.
            if (args.Handled)
            {
                return;
            }

            // The cast assumes the socket's remote end point is an IP end point.
            var remoteEndPoint = (IPEndPoint)args.Socket.RemoteEndPoint;
            EngineController existingEngine = GetExistingEngineByRemoteEndPoint(remoteEndPoint);
            var existingEngineInfo = existingEngine != null ? existingEngine.Connection.EngineInfo : null;
            PassiveEngineInfo suppliedEngineInfo;
            this.RaiseQueryAcceptIncomingConnection(remoteEndPoint, existingEngineInfo, out suppliedEngineInfo);
            // With no handler, or a handler that leaves the info null, the socket is neither
            // handled nor disposed here.
            if (suppliedEngineInfo != null)
            {
                // If the client supplied an EngineInfo, then attempt to connect.
                Socket socket = args.Socket;
                // Marked handled before the attempt, so the socket counts as taken even if the
                // connection fails.
                args.Handle();
                try
                {
                    try
                    {
                        // All engines are searched, the active one included; disconnecting the
                        // holder first lets ConnectPassive's duplicate check pass for the same
                        // info.
                        EngineController conflictingEngine = list.Engines.FirstOrDefault(engine => engine.Connection.EngineInfo == suppliedEngineInfo);
                        if (conflictingEngine != null)
                        {
                            // Ensure that the existing connection is disconnected, so that we can reconnect with the new one.
                            conflictingEngine.Connection.Disconnect();
                        }
                        // Only EngineConnectionException is caught below; any other exception
                        // propagates after the finally disposes the socket.
                        Connect(suppliedEngineInfo, socket);
                        // If connection was successful, we don't need to dispose the socket.
                        socket = null;
                    }
                    catch (EngineConnectionException engineConnectionException)
                    {
                        this.RaiseIncomingConnectionFailed(remoteEndPoint, suppliedEngineInfo, engineConnectionException);
                    }
                }
                finally
                {
                    // This won't do anything if the socket has already been nulled, e.g. if the connection was successful.
                    DisposableUtil.DisposeAndNull(ref socket);
                }
            }
        }

        /// <summary>
        /// Search for an engine controller attached to an engine at the provided <paramref name="remoteEndPoint"/>.
        /// </summary>
        EngineController GetExistingEngineByRemoteEndPoint(IPEndPoint remoteEndPoint)
        {
            foreach (EngineController engine in list.Engines)
            {
                // Only the first IPv4 address from the engine's addr is compared, so an engine
                // whose addr yields no IPv4 address never matches; every engine's EngineInfo must
                // be non-null here.
                IPAddress ipv4Addr = NetworkUtil.GetIPv4Addresses(engine.Connection.EngineInfo.addr).FirstOrDefault();
                if (ipv4Addr != null && ipv4Addr.Equals(remoteEndPoint.Address))
                {
                    return engine;
                }
            }
            return null;
        }

        void RaiseTargetErrorsChanged(IEngineController source)
        {
            if (TargetErrorsChanged != null)
            {
                TargetErrorsChanged(source);
            }
        }

        void RaiseQueryAcceptIncomingConnection(IPEndPoint remoteEndPoint, PassiveEngineInfo existingEngineInfo, out PassiveEngineInfo suppliedEngineInfo)
        {
            QueryAcceptIncomingConnectionEventArgs queryArgs = new QueryAcceptIncomingConnectionEventArgs(remoteEndPoint, existingEngineInfo);
            if (QueryAcceptIncomingConnection != null)
            {
                QueryAcceptIncomingConnection(queryArgs);
            }
            // Read after all handlers have run on the shared args, so when several handlers set
            // SuppliedEngineInfo the last one to set it wins.
            suppliedEngineInfo = queryArgs.SuppliedEngineInfo;
        }

        void RaiseIncomingConnectionFailed(IPEndPoint remoteEndPoint, PassiveEngineInfo suppliedEngineInfo, EngineConnectionException engineConnectionException)
        {
            if (IncomingConnectionFailed != null)
            {
                // The exception is wrapped with the remote end point and supplied info, so
                // handlers can tell which attempt failed.
                IncomingConnectionFailed(
                    new IncomingConnectionFailedEventArgs(remoteEndPoint, suppliedEngineInfo, engineConnectionException));
            }
        }
    }
}
