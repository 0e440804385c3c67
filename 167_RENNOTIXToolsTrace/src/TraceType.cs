/*
 * Numeric tags that tell ordinary trace messages apart from context messages, plus Unknown.
 */
namespace RENNOTIX.Tools.Trace
{
    public enum TraceType
    {
        Message = 0x00,
        ContextMessage = 0x01,
        Unknown = 0x02
    }
    
}
