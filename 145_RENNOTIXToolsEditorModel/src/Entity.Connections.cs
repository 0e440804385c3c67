/*
 * Pin-connection methods of Entity that forward to the underlying EntityData. Wrapper
 * PinConnection objects are unwrapped to their PinConnectionData before each add or remove.
 * Results from EntityData are wrapped again through Util.Wrap, so callers only ever see wrapper
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Type = RENNOTIX.Tools.TypeSystem.DynamicType;

namespace RENNOTIX.Tools.Editor.Model
{
    partial class Entity
    {
        public void AddPinConnection(PinConnection pinConnection)
        {
            EntityData.AddPinConnection(pinConnection.PinConnectionData);
        }

        public void AddPinConnections(IEnumerable<PinConnection> pinConnections)
        {
            // Collects the data of every connection first so EntityData receives the whole batch
            // in a single call instead of one call per connection.
            var pinConnectionData = new List<EntityModel.PinConnectionData>();

            foreach (var pinConnection in pinConnections)
            {
                pinConnectionData.Add(pinConnection.PinConnectionData);
            }

            EntityData.AddPinConnections(pinConnectionData);
        }

        public void AddPinConnection(EntityID fromEntity, string outputPinName, EntityID toEntity, string inputPinName)
        {
            EntityData.AddPinConnection(fromEntity, outputPinName, toEntity, inputPinName);
        }

        public void RemovePinConnection(PinConnection pinConnection)
        {
            EntityData.RemovePinConnection(pinConnection.PinConnectionData);
        }

        public void RemovePinConnections(IEnumerable<PinConnection> pinConnections)
        {
            // Same batching as AddPinConnections: unwrap all connections, then hand the list to
            // EntityData at once.
            var pinConnectionData = new List<EntityModel.PinConnectionData>();
            foreach (var pinConnection in pinConnections)
            {
                pinConnectionData.Add(pinConnection.PinConnectionData);
            }

            EntityData.RemovePinConnections(pinConnectionData);
        }

        public void RemovePinConnection(EntityID fromEntity, string outputPinName, EntityID toEntity, string inputPinName)
        {
            // Builds a fresh wrapper from the four identifying values, so removal depends on
            // EntityData matching connections by those values rather than by object identity.
            var pinConnection = new PinConnection(fromEntity, outputPinName, toEntity, inputPinName);
            RemovePinConnection(pinConnection);
        }

        /// <summary>
        /// Gets the pin connections from this entity.
        /// </summary>
        /// <param name="entity">Target of the connections to return.</param>
        public IEnumerable<PinConnection> GetPinConnectionsToFromEntity(Entity entity)
        {
            return Util.Wrap(EntityData.GetPinConnectionsToFromEntity(entity.EntityData));
        }

        /// <summary>
        /// Gets the pin connections from this entity from multiple other nodes.
        /// </summary>
        /// <param name="entities">The target entities.</param>
        public IEnumerable<PinConnection> GetPinConnectionsToFromEntity(IEnumerable<Entity> entities)
        {
            // Merges the connections found for each target into one list without repeats; if
            // targets A and B both report connection X, X is kept once.
            List<EntityModel.PinConnectionData> pinConnectionData = new List<PinConnectionData>();
            foreach (var target in entities)
            {
                var newPinConnectionData = EntityData.GetPinConnectionsToFromEntity(target.EntityData);
                foreach (var pinConnection in newPinConnectionData)
                {
                    // Contains uses the equality of PinConnectionData and scans the list linearly,
                    // so the cost grows with the square of the result size.
                    if (!pinConnectionData.Contains(pinConnection))
                    {
                        pinConnectionData.Add(pinConnection);
                    }
                }
            }
            return Util.Wrap(pinConnectionData);
        }

        public bool HasPinConnection(Entity fromEntity, string fromPinName, Entity toEntity, string toPinName)
        {
            // Compares by entity IDs, so the two Entity arguments only need the right IDs, not to
            // be the same proxy objects.
            return entityData.HasPinConnection(fromEntity.ID, fromPinName, toEntity.ID, toPinName);
        }

        public IEnumerable<PinConnection> PinConnections
        {
            // Wraps the current connection data on every access; the result reflects EntityData at
            // the time of the call.
            get { return Util.Wrap(EntityData.PinConnections); }
        }
    }
}
