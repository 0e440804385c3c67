/*
 * Work unit container that mirrors its PersistMode and OwnerID XML attributes in typed properties.
 * The setters write the attributes, and the XElement constructor reads them back. It keeps its own
 * save flag and change event, hiding the base class members, and raises the event only when the
 * flag actually changes.
 */
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [RalbetroXmlItem("WorkUnit")]
    [System.Diagnostics.DebuggerDisplay("{Name}, {Id}")]
    public class WorkUnit : RalbetroContainer
    {
        /// <summary>
        /// Reference work units are swapped for their referenced work unit when a RalbetroHierarchy is
        /// built.
        /// </summary>
        public enum WorkUnitPersistMode
        {
            Standalone,
            Nested,
            Reference,
        }

        /// <summary>
        /// Declared with new, so handlers subscribed through a RalbetroContainer reference attach
        /// to the base event and not to this one.
        /// </summary>
        public new event System.EventHandler<Core.NeedsToBeSavedChangedEventArgs> NeedsToBeSavedChanged;
        bool needsToBeSaved;
        public new bool NeedsToBeSaved
        {
            get
            {
                return needsToBeSaved;
            }
            set
            {
                // Setting the value it already holds raises nothing.
                if (value != needsToBeSaved)
                {
                    needsToBeSaved = value;
                    OnNeedsToBeSavedChanged();
                }
            }
        }

        void OnNeedsToBeSavedChanged()
        {
            NeedsToBeSavedChanged?.Invoke(this, new Core.NeedsToBeSavedChangedEventArgs(needsToBeSaved));
        }

        System.Guid ownerId;
        public System.Guid OwnerId
        {
            get
            {
                return ownerId;
            }
            set
            {
                ownerId = value;
                // Guid.Empty removes the OwnerID attribute, since SetAttributeValue with null
                // deletes it; any other id is written as a string.
                LocalRootElement.SetAttributeValue("OwnerID", value == System.Guid.Empty ? null : IdStringFromGuid(ownerId));
            }
        }

        WorkUnitPersistMode persistMode;
        public WorkUnitPersistMode PersistMode
        {
            get
            {
                return persistMode;
            }
            set
            {
                persistMode = value;
                LocalRootElement.SetAttributeValue("PersistMode", value.ToString());
            }
        }

        public WorkUnit(string name)
        {
            CreateRootElement(name);
            // Writes PersistMode="Standalone" and leaves no OwnerID attribute on the new element.
            PersistMode = WorkUnitPersistMode.Standalone;
            OwnerId = System.Guid.Empty;
        }

        public WorkUnit(XElement localRootElement)
            : base(localRootElement)
        {
            // Fields are set directly rather than through the setters, so reading the element does
            // not rewrite its attributes.
            var persistModeAttribute = localRootElement.Attribute("PersistMode");
            // A missing PersistMode attribute or an unparsable value is ignored and
            // leaves the default, Standalone.
            if (persistModeAttribute != null)
                System.Enum.TryParse(persistModeAttribute.Value, true, out persistMode);
            // A missing OwnerID gives Guid.Empty; one that is present but malformed makes
            // Guid.Parse throw FormatException.
            var ownerIdAttribute = localRootElement.Attribute("OwnerID");
            ownerId = ownerIdAttribute != null ? System.Guid.Parse(ownerIdAttribute.Value) : System.Guid.Empty;
        }

        public static WorkUnit FromContainer(RalbetroContainer container)
        {
            WorkUnit newContainer = new WorkUnit(container.Name)
            {
                LocalRootElement = container.LocalRootElement,
                Id = container.Id,
            };
            // Unlike the VirtualFolder and SwitchContainer conversions, this one does not call
            // RemoveWorkUnitAttributes.
            newContainer.LocalRootElement.Name = newContainer.RootElementName;
            newContainer.RemoveAllButChildrenListElement();
            newContainer.MoveChildren(container);
            return newContainer;
        }

        public override ContainerType ContainerType
        {
            get
            {
                return ContainerType.WorkUnit;
            }
        }
    }
}
