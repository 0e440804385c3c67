/*
 * Adds an exposed input or output pin to an entity's data, with bIsInputPin choosing which. When
 * given restore connections, it then re-adds each one on the entity that
 * CommandHelpers.GetCompositeEntity says owns it. Execute returns a RemoveExposedPinCommand for
 * the same pin name and direction, so undo removes the pin from the same list it was added to.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.EntityCommands
{
    internal sealed class AddExposedPinCommand : Command
    {
        private Entity entity;
        private ResourceID pinType;
        private string sPinName;
        private string sDisplayName;
        private string sHelpText;
        private bool bIsInputPin;        
        /// <summary>
        /// Null when the shorter constructor is used, in which case the pin is added without any
        /// connections.
        /// </summary>
        private IEnumerable<PinConnection> restorePinConnections;
        
        public AddExposedPinCommand( string commandName, Entity entity, ResourceID pinType,
                                     string sPinName, string sDisplayName, string sHelpText, bool bIsInputPin)
            : base(commandName)
        {
            this.entity = entity;
            this.pinType = pinType;
            this.sPinName = sPinName;
            this.sDisplayName = sDisplayName;
            this.sHelpText = sHelpText;
            this.bIsInputPin = bIsInputPin;            
        }

        public AddExposedPinCommand(string commandName, Entity entity, ResourceID pinType,
                                     string sPinName, string sDisplayName, string sHelpText, bool bIsInputPin,
                                     IEnumerable<PinConnection> restorePinConnections)
            : base(commandName)
        {
            this.entity = entity;
            this.pinType = pinType;
            this.sPinName = sPinName;
            this.sDisplayName = sDisplayName;
            this.sHelpText = sHelpText;
            this.bIsInputPin = bIsInputPin;
            this.restorePinConnections = restorePinConnections;
        }
        
        public override Command Execute()
        {
          
            // Both branches build the same PinInfo from the stored fields. The only difference is
            // which exposed pin list receives it.
            if (bIsInputPin)
            {
                entity.EntityData.AddExposedInputPin(new PinInfo(sPinName, sDisplayName, pinType, sHelpText));
            }
            else
            {
                entity.EntityData.AddExposedOutputPin(new PinInfo(sPinName, sDisplayName, pinType, sHelpText));
            }

            // This runs after the pin is added, so connections that name the new pin are added
            // only once it exists.
            if (restorePinConnections != null)
            {
                foreach (PinConnection restorePinConnection in restorePinConnections)
                {
                    // The owner depends on the connection's direction: the From entity for a
                    // forwarded input, the To entity for a forwarded output, and otherwise the
                    // From entity's parent.
                    Entity entityToAddConnectionTo = CommandHelpers.GetCompositeEntity(restorePinConnection, entity.Scene);
                    entityToAddConnectionTo.AddPinConnection(restorePinConnection);
                }
            }

            // The direction flag is passed along so the undo looks in the matching input or output
            // list.
            return new RemoveExposedPinCommand(CommandName, entity, sPinName, bIsInputPin);
        }
    }

}
