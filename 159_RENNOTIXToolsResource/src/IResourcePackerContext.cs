using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
    /// <summary>
    /// A context object that resource packer receive instead of the whole database.
    /// 
    /// Defined here to avoid circular dependencies.
    /// </summary>
    public interface IResourcePackerContext : IThreadSafeErrorContext, IErrorContext
    {
        new void ReportMessage(string sMessage);
        new void ReportError(string sMessage);
    }
}
