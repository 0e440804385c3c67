/*
 * Exposes a StructConverter bound to T by passing typeof(T) to the base constructor.
 */
namespace RENNOTIX.Tools.G2Utility.Design
{
    public class StructConverter<T> : StructConverter
    {
        public StructConverter() : base(typeof(T)) { }
    }
}
