/*
 * Holds four type identifiers as static readonly ResourceID fields. Each is built from its
 * resource id string once, when the class is first initialized, and then shared by every caller.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    /// <summary>
    /// Type identifiers from the base module.
    /// </summary>
    public static class Base
    {
        /// <summary>
        /// These initializers run during type initialization, so an exception thrown by a
        /// ResourceID constructor reaches callers as a TypeInitializationException on first use of
        /// Base.
        /// </summary>
        public static readonly ResourceID HashedStringID = new ResourceID("[modules:/base.moduleinfo?ZHashedStringID.class].pc_typeinfo");
        public static readonly ResourceID CaseInsensitiveHashedStringID = new ResourceID("[modules:/base.moduleinfo?ZCaseInsensitiveHashedStringID.class].pc_typeinfo");
        public static readonly ResourceID HashedStringArrayID = new ResourceID("[modules:/base.moduleinfo?tarray<zhashedstringid >.class]([modules:/base.moduleinfo?zhashedstringid.class].pc_typeinfo).pc_typeinfo");
        public static readonly ResourceID CaseInsensitiveHashedStringArrayID = new ResourceID("[modules:/base.moduleinfo?tarray<zcaseinsensitivehashedstringid >.class]([modules:/base.moduleinfo?zcaseinsensitivehashedstringid.class].pc_typeinfo).pc_typeinfo");
    }
}
