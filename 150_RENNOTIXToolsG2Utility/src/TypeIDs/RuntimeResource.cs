/*
 * Holds the type information identifier for the runtime resource ID class.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeResource
    {
        public static readonly ResourceID RuntimeResourceID = new ResourceID("[modules:/runtime.resource.moduleinfo?ZRuntimeResourceID.class].pc_typeinfo");

    }
}
