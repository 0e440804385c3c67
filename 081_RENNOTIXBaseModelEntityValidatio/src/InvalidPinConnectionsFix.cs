using System.Collections.Generic;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Base.Model.EntityValidation
{
    // Subclass of IFix used to remove any invalid pin connections.
    // Owning entity of each Pin Connection is used as a dictionary key.
    internal sealed class InvalidPinConnectionsFix : IFix
    {
        private readonly Dictionary<EntityData, List<PinConnectionData>> pinConnectionsToDelete;
        
        internal InvalidPinConnectionsFix(Dictionary<EntityData, List<PinConnectionData>> pinConnectionsToDelete_)
        {
            this.pinConnectionsToDelete = pinConnectionsToDelete_;
        }

        public bool Apply(IEntityCommands entityCommands, IErrorMessageContext context)
        {
            // Each list holds connections stored on its key entity, so removal runs on that same
            // entity.
            foreach (KeyValuePair<EntityData, List<PinConnectionData>> pair in pinConnectionsToDelete)
            {
                EntityData entity = pair.Key;
                List<PinConnectionData> pinConnectionsInvalid = pair.Value;
                entity.RemovePinConnections(pinConnectionsInvalid);
            }
            
            return true;
        }
    }
}
