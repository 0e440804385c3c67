namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Represents a storable reference to an entity property that can exist outside of validity of
    /// the current entity context. For example, if you wanted to encapsulate a reference to a property
    /// on an entity in a class instanced during a serialization, you would use this class. This is done
    /// instead of holding a refence to the actual object so you'll get real error messages if used after 
    /// the actual property should no longer exist (entity loaded/unloaded/moved).
    /// </summary>
    public struct PropertyReferenceData
    {
        public readonly G2Utility.EntityID entityID;
        public readonly string             propertyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyReferenceData"/> struct.
        /// </summary>
        /// <param name="entityID">The target entity ID.</param>
        /// <param name="propertyName">The name of the target property.</param>
        public PropertyReferenceData(G2Utility.EntityID entityID, string propertyName)
        {
            this.entityID = entityID;
            this.propertyName = propertyName;
        }

    }
}
