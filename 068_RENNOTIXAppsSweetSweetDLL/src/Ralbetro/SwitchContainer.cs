/*
 * Switch container item that RalbetroFactory creates from "SwitchContainer" elements, or that code
 * builds from scratch or converts from another container. Both the name constructor and
 * FromContainer run EnsureGroupingInfo, so the GroupingInfo block with a blank GroupRef and
 * DefaultSwitchRef exists. AddChild keeps ReferenceList ahead of ChildrenList before it hands off
 * to the base class.
 */
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Registers this class with RalbetroFactory, so a "SwitchContainer" XML element is loaded as a
    /// SwitchContainer.
    /// </summary>
    [RalbetroXmlItem("SwitchContainer")]
    [System.Diagnostics.DebuggerDisplay("{Name}, {Id}")]
    public class SwitchContainer : RalbetroContainer
    {
        public SwitchContainer(XElement sequenceContainerElement)
            : base(sequenceContainerElement)
        {
        }

        /// <summary>
        /// Builds a new element with the given name, attaches the given master-mixer bus and work
        /// unit, then adds blank grouping info.
        /// </summary>
        public SwitchContainer(string name, System.Guid masterMixerBusId, System.Guid masterMixerWorkUnitId)
        {
            CreateRootElement(name);
            SetMasterMixer(masterMixerBusId, masterMixerWorkUnitId);
            EnsureGroupingInfo();
        }

        public override ContainerType ContainerType
        {
            get
            {
                return ContainerType.SwitchContainer;
            }
        }

        public static SwitchContainer FromContainer(RalbetroContainer oldContainer)
        {
            // The initializer swaps in the old container's element and Id, so the renaming and
            // trimming below act on that existing element rather than on the one the constructor
            // built.
            SwitchContainer newContainer = new SwitchContainer(oldContainer.Name, System.Guid.Empty, System.Guid.Empty)
            {
                LocalRootElement = oldContainer.LocalRootElement,
                Id = oldContainer.Id,
            };
            newContainer.LocalRootElement.Name = nameof(SwitchContainer);
            newContainer.RemoveWorkUnitAttributes();
            newContainer.RemoveAllButChildrenListElement();
            // Grouping info is added again after the trim, and children are moved over from the
            // old container last.
            newContainer.EnsureGroupingInfo();
            newContainer.MoveChildren(oldContainer);
            return newContainer;
        }

        public override void AddChild(RalbetroItem child)
        {
            // Ensures ReferenceList is the first element and ChildrenList comes right after it
            // before the base class adds the child.
            var referenceListElement = EnsureFirstElement(LocalRootElement, "ReferenceList");
            var childrenListElement = EnsureElementAfter(referenceListElement, "ChildrenList");
            base.AddChild(child);
        }

        void EnsureGroupingInfo()
        {
            var groupingInfoElement = EnsureElement(LocalRootElement, "GroupingInfo");
            var groupRefElement = EnsureElement(groupingInfoElement, "GroupRef");
            // Name and ID are overwritten on every call, so any group or default switch already
            // set is blanked.
            groupRefElement.SetAttributeValue("Name", string.Empty);
            groupRefElement.SetAttributeValue("ID", EmptyIdString);
            var defaultSwitchRef = EnsureElement(groupingInfoElement, "DefaultSwitchRef");
            defaultSwitchRef.SetAttributeValue("Name", string.Empty);
            defaultSwitchRef.SetAttributeValue("ID", EmptyIdString);
        }
    }
}
