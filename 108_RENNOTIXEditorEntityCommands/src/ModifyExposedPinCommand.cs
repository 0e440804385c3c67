using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// This command renames an exposed pin on a <see cref="Entity"/>.
    /// This command also renames the pin in existing connections to this pin when the pin type is unchanged.
    /// </summary>
    internal sealed class ModifyExposedPinCommand : Command
    {
        /// <summary>
        /// <see cref="Entity"/> to modify the exposed pin from.
        /// </summary>
        private Entity entity;

        /// <summary>
        /// Exposed pin name to be removed.
        /// </summary>
        private string sPinName;

        /// <summary>
        /// New exposed pin name to be added.
        /// </summary>
        private string sNewPinName;

        /// <summary>
        /// New exposed display name for the <see cref="PinInfo"/>.
        /// </summary>
        private string newDisplayName;

        /// <summary>
        /// The resource ID of the type of the exposed pin.
        /// </summary>
        private ResourceID newPinType;

        /// <summary>
        /// Comment for exposed pin name.
        /// </summary>
        private string sNewHelpText;

        /// <summary>
        /// Flag that holds whether a pin is an input pin or an output pin.
        /// </summary>
        private bool bIsInputPin;

        /// <summary>
        /// <see cref="PinConnection"/>s that where removed when this command was executed.
        /// </summary>
        private IEnumerable<PinConnection> pinConnectionsToRestore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="entity"><see cref="Entity"/> to modify the exposed pin from.</param>
        /// <param name="sPinName">Exposed pin name to be removed.</param>
        /// <param name="sNewPinName">New exposed pin name to be added.</param>
        /// <param name="newDisplayName">New exposed display name for the <see cref="PinInfo"/>.</param>
        /// <param name="newPinType">The resource ID of the type of the exposed pin.</param>
        /// <param name="sNewHelpText">Comment for exposed pin name.</param>
        /// <param name="bIsInputPin">Flag that holds whether a pin is an input pin or an output pin.</param>
        public ModifyExposedPinCommand(string commandName, Entity entity, string sPinName, string sNewPinName, string newDisplayName, ResourceID newPinType, string sNewHelpText, bool bIsInputPin) : base(commandName)
        {
            this.entity = entity;
            this.sPinName = sPinName;
            this.sNewPinName = sNewPinName;
            this.newDisplayName = newDisplayName;
            this.newPinType = newPinType;
            this.sNewHelpText = sNewHelpText;
            this.bIsInputPin = bIsInputPin;
            pinConnectionsToRestore = null;
        }

        /// <summary>
        /// Private constructor for undo or redo.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="entity"><see cref="Entity"/> to modify the exposed pin from.</param>
        /// <param name="sPinName">Exposed pin name to be removed.</param>
        /// <param name="sNewPinName">New exposed pin name to be added.</param>
        /// <param name="newDisplayName">New exposed display name for the <see cref="PinInfo"/>.</param>
        /// <param name="newPinType">The resource ID of the type of the exposed pin.</param>
        /// <param name="sNewHelpText">Comment for exposed pin name.</param>
        /// <param name="bIsInputPin">Flag that holds whether a pin is an input pin or an output pin.</param>
        /// <param name="pinConnectionsToRestore"><see cref="PinConnection"/>s that where removed when this command was executed.</param>
        private ModifyExposedPinCommand(string commandName, Entity entity, string sPinName, string sNewPinName, string newDisplayName, ResourceID newPinType, string sNewHelpText, bool bIsInputPin, IEnumerable<PinConnection> pinConnectionsToRestore) : base(commandName)
        {
            this.entity = entity;
            this.sPinName = sPinName;
            this.sNewPinName = sNewPinName;
            this.newDisplayName = newDisplayName;
            this.newPinType = newPinType;
            this.sNewHelpText = sNewHelpText;
            this.bIsInputPin = bIsInputPin;
            this.pinConnectionsToRestore = pinConnectionsToRestore;
        }

        /// <summary>
        /// Execute the command to modify the exposed pin name.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            // The old name, type, help text and display name are captured before any change so the
            // inverse command can restore them.
            PinInfo oldInfo = (bIsInputPin ? entity.InputPinInfos : entity.OutputPinInfos).GetValue<PinInfo>(p => p.Name == this.sPinName);
            ResourceID oldPinType = oldInfo.DataTypeID;
            string sHelpText = oldInfo.HelpText;
            string displayName = oldInfo.DisplayName;

            // Connections are read before the pin is removed, since afterwards they can no longer
            // be found by the old pin name.
            var connections = Scene.GetPinConnections(entity, sPinName, bIsInputPin);

            //Remove Connections for inverse to restore
            foreach (PinConnection connection in connections)
            {
                // Each connection is removed from the composite entity that owns it, which need
                // not be this entity.
                var con = connection.GetCompositeEntity(entity.Scene);
                con.RemovePinConnection(connection);
            }

            int nIndex;

            if (bIsInputPin)
            {
                // The old index is kept so the replacement pin takes the same position in the pin
                // list.
                nIndex = entity.EntityData.GetExposedInputPinIndex(sPinName);
                entity.EntityData.RemoveExposedInputPin(sPinName);
                entity.EntityData.InsertExposedInputPin(nIndex, new PinInfo(sNewPinName, newDisplayName, newPinType, sNewHelpText));
            }
            else
            {
                nIndex = entity.EntityData.GetExposedOutputPinIndex(sPinName);
                entity.EntityData.RemoveExposedOutputPin(sPinName);
                entity.EntityData.InsertExposedOutputPin(nIndex, new PinInfo(sNewPinName, newDisplayName, newPinType, sNewHelpText));
            }

            //Add all the connections back in
            List<PinConnection> pinConnsToRestore = new List<PinConnection>();

            // Connections are carried over, renamed, only when the type is unchanged; a type
            // change leaves the pin unconnected.
            if(newPinType == oldPinType)
            {
                foreach (PinConnection pinConn in connections)
                {
                    PinConnection newPinConn = pinConn;

                    // Only the endpoint that refers to this entity and the old pin name is
                    // renamed; the other endpoint is kept as it was.
                    if(pinConn.FromEntity == entity.ID && pinConn.FromPinName == this.sPinName)
                    {
                        newPinConn = new PinConnection(pinConn.FromEntity, this.sNewPinName, pinConn.ToEntity, pinConn.ToPinName);
                    }
                    else if(pinConn.ToEntity == entity.ID && pinConn.ToPinName == this.sPinName)
                    {
                        newPinConn = new PinConnection(pinConn.FromEntity, pinConn.FromPinName, pinConn.ToEntity, this.sNewPinName);
                    }

                    var con = pinConn.GetCompositeEntity(entity.Scene);
                    con.AddPinConnection(newPinConn);
                    pinConnsToRestore.Add(newPinConn);
                }
            }
            // Only an undo or redo instance carries connections here; a first execution starts
            // with null and skips this block.
            if (pinConnectionsToRestore != null)
            {
                foreach (PinConnection pinConn in pinConnectionsToRestore)
                {
                    //Make sure they didn't get added by the connections check
                    if (!pinConnsToRestore.Contains(pinConn))
                    {
                        var con = pinConn.GetCompositeEntity(entity.Scene);
                        con.AddPinConnection(pinConn);
                    }
                }
            }

            // The inverse swaps the names and restores the old type, help text and display name,
            // and passes the connections removed here so it can add them back.
            return new ModifyExposedPinCommand(CommandName, entity, sNewPinName, sPinName, displayName, oldPinType, sHelpText, bIsInputPin, connections);
        }
    }
}
