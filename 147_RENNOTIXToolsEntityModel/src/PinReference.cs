namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Represents a storable reference to an entity pin that can exist outside of validity of
    /// the current entity context. For example, if you wanted to encapsulate a reference to a pin
    /// in a class instanced during a serialization, you would use this class. This is done instead
    /// of holding a refence to the actual object so you'll get real error messages if used after 
    /// the actual pin should no longer exist (entity loaded/unloaded/moved).
    /// </summary>
    public struct PinReference
    {
        public readonly G2Utility.EntityID entityID;
        public readonly string             pinName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PinReference"/> struct.
        /// </summary>
        /// <param name="entityID">The target entity ID.</param>
        /// <param name="pinName">The name of the target pin.</param>
        public PinReference(G2Utility.EntityID entityID, string pinName)
        {
            this.entityID = entityID;
            this.pinName = pinName;
        }

    }
}
