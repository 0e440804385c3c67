/*
 * Container item that RalbetroFactory creates from "Folder" elements, with a constructor for new
 * folders and a conversion from another container.
 */
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [RalbetroXmlItem("Folder")]
    public class VirtualFolder : RalbetroContainer
    {
        public VirtualFolder(string name)
        {
            CreateRootElement(name);
        }

        public VirtualFolder(XElement localRootElement)
            : base(localRootElement)
        {
        }

        public override ContainerType ContainerType
        {
            get
            {
                return ContainerType.VirtualFolder;
            }
        }

        public static VirtualFolder FromContainer(RalbetroContainer container)
        {
            VirtualFolder newContainer = new VirtualFolder(container.Name)
            {
                LocalRootElement = container.LocalRootElement,
                Id = container.Id,
            };
            // As in the other FromContainer methods, the old container's element is reused and
            // renamed in place, stripped of work-unit attributes and all but its children list,
            // and then its children are moved over.
            newContainer.LocalRootElement.Name = newContainer.RootElementName;
            newContainer.RemoveWorkUnitAttributes();
            newContainer.RemoveAllButChildrenListElement();
            newContainer.MoveChildren(container);
            return newContainer;
        }
    }
}
