using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Fallback type that RalbetroFactory uses for elements with no registered class.
    /// </summary>
    public class UnknownItem : RalbetroItem
    {
        public UnknownItem(XElement localRootElement)
            : base(localRootElement)
        {
        }
    }
}
