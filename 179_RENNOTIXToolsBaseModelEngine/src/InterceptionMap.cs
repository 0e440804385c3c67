using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Maps a set of pin connections to unique identifiers known as Interception IDs.
    /// </summary>
    /// <remarks>
    /// Each pin connection that is to be intercepted is assigned a unique interception ID
    /// that can subsequently be used to identify the connection when a pin value is
    /// signaled.
    /// </remarks>
    internal sealed class InterceptionMap
    {
        /// <summary>
        /// Reserved interception ID that indicates a not-intercepted pin connection.
        /// </summary>
        private const UInt32 NOT_INTERCEPTED_ID = 0xFFFFFFFF;
        
        /// <summary>
        /// Seed for the next interception ID.
        /// </summary>
        private UInt32 interceptionIDSeed;

        /// <summary>
        /// Registers the set of connections in <paramref name="batch"/> for interception
        /// with unique IDs.
        /// </summary>
        internal bool Set(ConnectionBatch batch, bool intercept, out uint firstInterceptionId)
        {
            // The four batch lists are indexed in parallel, so the other three lists must hold at
            // least this many items.
            int num_connections = batch.SourceEntities.Count;

            // Reported when interception is off or nothing new was registered, so callers can tell
            // that no IDs were handed out.
            firstInterceptionId = NOT_INTERCEPTED_ID;

            if (intercept)
            {
                // Engage the interceptor for a set of IDs.

                // Step 1) Record value of current seed allocation.
                firstInterceptionId = interceptionIDSeed;
                
                // Step 2) Register pin connections with the allocated interception IDs.
                for (int n = 0; n < num_connections; ++n)
                {
                    // IDs are given out in a row from the seed, so a batch of 3 starting at seed
                    // 10 asks for 10, 11 and 12. Connections that are already registered are
                    // skipped; the seed moves past the last ID registered.
                    Register(batch.SourceEntities[n], batch.SourcePinNames[n], batch.DestinationEntities[n], batch.DestinationPinNames[n], firstInterceptionId + (uint)n);
                }

                // Step 3) If the seed has advanced, the connections were registered.

                if (firstInterceptionId != interceptionIDSeed)
                {
                    // Only holds if the last connection was not skipped and the seed did not
                    // wrap.
                    G2Debug.Assert(((interceptionIDSeed - firstInterceptionId) == num_connections));
                    return true;
                }
            }
            else
            {
                // Disengage the interceptor for a set of IDs.

                for (int n = 0; n < num_connections; ++n)
                {
                    Unregister(batch.SourceEntities[n], batch.SourcePinNames[n],
                               batch.DestinationEntities[n], batch.DestinationPinNames[n]);
                }

                // Unregistering always reports success, even when none of the connections were
                // registered.
                return true;
            }

            // Reached when interception was requested but every connection was already registered,
            // so no new IDs were allocated.
            return false;
        }

        /// <summary>
        /// Unregisters an already registered pin connection.
        /// </summary>
        internal void Unregister(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
        {
            // A newly built PinConnection finds the stored entry only if PinConnection compares by
            // value.
            Unregister(GetPinConnection(fromEntity, fromPinName, toEntity, toPinName));
        }
        
        /// <summary>
        /// Unregisters all registered interceptions for an entity.
        /// </summary>
        internal void Unregister(EntityID id)
        {
            // The list is copied because each Unregister call changes the map while the loop runs.
            var connections = entityToConnectionMap[id].ToList();

            foreach (var pinConnection in connections)
            {
                Unregister(pinConnection);
            }
        }

        /// <summary>
        /// Unregisteres an already registered pin connection.
        /// </summary>
        internal void Unregister(PinConnection pinConnection)
        {
            uint interceptionId;

            if (!connectionToInterceptionIDMap.TryGetValue(pinConnection, out interceptionId))
            {
                // Connections that are not registered are ignored, so unregistering twice has no
                // effect.
                return;
            }

            connectionToInterceptionIDMap.Remove(pinConnection);
            entityToConnectionMap.Remove(pinConnection.FromEntity, pinConnection);

            // Only the ID-to-connection map is locked, because Resolve reads it from another
            // thread; the other two maps are used on the caller's thread only.
            lock (interceptionIDToConnectionMapMutex)
            {
                interceptionIDToConnectionMap.Remove(interceptionId);
            }
        }

        /// <summary>
        /// Clears all registrations.
        /// </summary>
        internal void Clear()
        {
            connectionToInterceptionIDMap.Clear();
            entityToConnectionMap.Clear();

            lock (interceptionIDToConnectionMapMutex)
            {
                interceptionIDToConnectionMap.Clear();
            }
        }

        /// <summary>
        /// Resolves the connection ID for a specified interception ID on indication of a pin value.
        /// </summary>
        internal IEnumerable<PinSignaledEventArgs> Resolve(int baseIndex, List<UInt32> interceptionIDs, List<object> args)
        {
            // The interception IDs and the args list are matched by index, so args must be at
            // least as long as the ID list.
            int num_interceptions = interceptionIDs.Count;

            var pinSignaledEventArgs = new List<PinSignaledEventArgs>(num_interceptions);

            lock (interceptionIDToConnectionMapMutex)
            {
                for (int n = 0; n < num_interceptions; ++n)
                {
                    PinConnection pinConnection;

                    // Unknown IDs are dropped, for example a signal that arrives after its
                    // connection was unregistered, so the result can be shorter than the input.
                    if (interceptionIDToConnectionMap.TryGetValue(interceptionIDs[n], out pinConnection))
                    {
                        // The index is the position in the caller's overall sequence, so gaps are
                        // left where IDs were dropped.
                        pinSignaledEventArgs.Add(new PinSignaledEventArgs(baseIndex + n, pinConnection, args[n]));
                    }
                }
            }

            return pinSignaledEventArgs;
        }

        /// <summary>
        /// Internal worker method that registers a single pin connection with a unique interception ID.
        /// </summary>
        private void Register(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName, uint interceptionID)
        {
            PinConnection pinConnection = GetPinConnection(fromEntity, fromPinName, toEntity, toPinName);

            if (connectionToInterceptionIDMap.ContainsKey(pinConnection))
            {
                return;
            }

            // The entry is added to all three maps together, so every registered connection can be
            // found by connection, by source entity and by ID.
            connectionToInterceptionIDMap.Add(pinConnection, interceptionID);
            entityToConnectionMap.Add(pinConnection.FromEntity, pinConnection);

            lock (interceptionIDToConnectionMapMutex)
            {
                interceptionIDToConnectionMap.Add(interceptionID, pinConnection);
            }

            interceptionIDSeed = interceptionID + 1;

            // The reserved not-intercepted ID is never handed out; the seed wraps to 0 instead.
            // After a wrap, an ID still in use would make the Add above throw.
            if (interceptionIDSeed >= NOT_INTERCEPTED_ID)
            {
                interceptionIDSeed = 0;
            }
        }

        /// <summary>
        /// Helper method that constructs an instance of a <see cref="PinConnection"/>.
        /// </summary>
        private static PinConnection GetPinConnection(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
        {
            return new PinConnection(fromEntity, fromPinName, toEntity, toPinName);
        }

        /// <summary>
        /// Object gating accesses to <see cref="interceptionIDToConnectionMap"/>.
        /// </summary>
        private readonly object interceptionIDToConnectionMapMutex = new object();

        /// <summary>
        /// Maps Interception IDs to pin connections.
        /// </summary>
        private readonly Dictionary<uint, PinConnection> interceptionIDToConnectionMap = new Dictionary<uint, PinConnection>();

        /// <summary>
        /// Maps pin connections to Interception IDs.
        /// </summary>
        private readonly Dictionary<PinConnection, uint> connectionToInterceptionIDMap = new Dictionary<PinConnection, uint>();

        /// <summary>
        /// Maps entity IDs to pin connections to efficiently unregister all connections
        /// for an entity.
        /// </summary>
        private readonly MultiMap<EntityID, PinConnection> entityToConnectionMap = new MultiMap<EntityID, PinConnection>();
    }
}
