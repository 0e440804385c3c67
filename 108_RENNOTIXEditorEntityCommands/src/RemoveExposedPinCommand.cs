using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using System.Collections.Generic;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// This command leaves the the input unattached after removing an exposed pin on a <see cref="Entity"/>.
    /// </summary>
    internal sealed class RemoveExposedPinCommand : Command
    {
        /// <summary>
        /// The entity the exposed pin is removed from.
        /// </summary>
        private Entity entity;

        /// <summary>
        /// The exposed pin name that is removed.
        /// </summary>
        private string sPinName;

        /// <summary>
        /// Flag that holds whether a pin is an input pin or an output pin.
        /// </summary>
        private bool bIsInputPin;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="entity">The entity the exposed pin is removed from.</param>
        /// <param name="sPinName">The exposed pin name that is removed.</param>
        /// <param name="bIsInputPin">Flag that holds whether a pin is an input pin or an output pin.</param>
        public RemoveExposedPinCommand(string commandName, Entity entity, string sPinName, bool bIsInputPin) : base(commandName)
        {
            this.entity = entity;
            this.sPinName = sPinName;
            this.bIsInputPin = bIsInputPin;
        }

        /// <summary>
        /// Execute the command to remove the exposed pin.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            PinInfo info = (bIsInputPin ? entity.InputPinInfos : entity.OutputPinInfos).GetValue<PinInfo>(p => p.Name == this.sPinName);

            ResourceID pinType = info.DataTypeID;
            string commentText = info.HelpText;
            string displayName = info.DisplayName;

            List<PinConnection> pinConnCollected = new List<PinConnection>();

            //Remove Self Connections
            foreach (PinConnection pinConn in entity.Parent.GetPinConnectionsToFromEntity(entity))
            {
                if (
                  (!bIsInputPin && pinConn.FromEntity == entity.ID && pinConn.FromPinName == this.sPinName) ||
                  (bIsInputPin && pinConn.ToEntity == entity.ID && pinConn.ToPinName == this.sPinName))
                {
                    pinConnCollected.Add(pinConn);
                    entity.Parent.RemovePinConnection(pinConn);
                }
            }

            //Remove Exposed Connections
            foreach (Entity child in entity.Children)
            {
                foreach (PinConnection pinConn in entity.GetPinConnectionsToFromEntity(child))
                {
                    if ((bIsInputPin && pinConn.FromEntity == entity.ID && pinConn.FromPinName == this.sPinName)
                    || (!bIsInputPin && pinConn.ToEntity == entity.ID && pinConn.ToPinName == this.sPinName))
                    {
                        pinConnCollected.Add(pinConn);
                        entity.RemovePinConnection(pinConn);
                    }
                }
            }

            // The pin definition is removed only after all its connections, so none is left
            // pointing at a missing pin.
            if (bIsInputPin)
            {
                this.entity.EntityData.RemoveExposedInputPin(this.sPinName);
            }
            else
            {
                this.entity.EntityData.RemoveExposedOutputPin(this.sPinName);
            }

            // Name, type, display name, help text and both sets of collected connections go to the
            // inverse so the pin can be rebuilt with them.
            return new AddExposedPinCommand(CommandName, this.entity, pinType, this.sPinName, displayName, commentText, bIsInputPin, pinConnCollected);
        }
    }
}
