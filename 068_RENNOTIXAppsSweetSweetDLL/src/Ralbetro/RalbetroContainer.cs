using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// A named audio-project item holding child items in its ChildrenList element.
    /// </summary>
    public abstract class RalbetroContainer : RalbetroNamedItem
    {
        protected RalbetroContainer() { }
        protected RalbetroContainer(XElement localRootElement) : base(localRootElement) { }
        public abstract ContainerType ContainerType { get; }
    }
}
