/*
 * Holds the curve class identifier; within this namespace, System means this class.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class System
    {
        public static readonly ResourceID curveID = new ResourceID("[modules:/system._shared.moduleinfo?ZCurve.class].pc_typeinfo");
    }
}
