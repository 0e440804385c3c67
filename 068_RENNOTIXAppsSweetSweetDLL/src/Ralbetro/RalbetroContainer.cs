using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// A named audio-project item whose child items sit in its ChildrenList element.
    /// </summary>
    public abstract class RalbetroContainer : RalbetroNamedItem
    {
        protected readonly List<RalbetroItem> children = new List<RalbetroItem>();

        protected RalbetroContainer()
        {
        }

        /// <summary>
        /// Wraps an element read from a work unit, making an item for each element of its ChildrenList.
        /// </summary>
        protected RalbetroContainer(XElement localRootElement)
            : base(localRootElement)
        {
            var childrenList = localRootElement.Element("ChildrenList");
            if (childrenList != null)
            {
                foreach (var childElement in childrenList.Elements())
                {
                    var child = RalbetroFactory.CreateItem(childElement);
                    child.ParentItem = this;
                    children.Add(child);
                }
            }
        }

        public abstract ContainerType ContainerType { get; }

        public IEnumerable<RalbetroItem> Children
        {
            get { return children; }
        }

        /// <summary>The children that have a name.</summary>
        public IEnumerable<RalbetroNamedItem> ChildrenWithNames
        {
            get { return children.OfType<RalbetroNamedItem>(); }
        }

        public RalbetroItem GetChild(Guid id)
        {
            return children.FirstOrDefault(child => child.Id == id);
        }

        public virtual void AddChild(RalbetroItem child)
        {
            EnsureElement(LocalRootElement, "ChildrenList").Add(child.LocalRootElement);
            child.ParentItem = this;
            children.Add(child);
            MarkModified();
        }

        public virtual void RemoveChild(RalbetroItem child)
        {
            child.LocalRootElement.Remove();
            children.Remove(child);
            child.ParentItem = null;
            MarkModified();
        }

        /// <summary>
        /// Moves every child of the other container into this one.
        /// </summary>
        public void MoveChildren(RalbetroContainer other)
        {
            foreach (var child in other.children.ToList())
            {
                other.RemoveChild(child);
                AddChild(child);
            }
        }

        /// <summary>
        /// Routes the output of this object to the master-mixer bus (in the given work unit).
        /// </summary>
        public void SetMasterMixer(Guid masterMixerBusId, Guid masterMixerWorkUnitId)
        {
            var referenceList = EnsureElement(LocalRootElement, "ReferenceList");
            var reference = referenceList.Elements("Reference").FirstOrDefault(e => (string)e.Attribute("Name") == "OutputBus");
            if (reference == null)
            {
                reference = new XElement("Reference", new XAttribute("Name", "OutputBus"));
                referenceList.Add(reference);
            }
            reference.RemoveNodes();
            reference.Add(new XElement("ObjectRef",
                new XAttribute("ID", IdStringFromGuid(masterMixerBusId)),
                new XAttribute("WorkUnitID", IdStringFromGuid(masterMixerWorkUnitId))));
        }

        /// <summary>
        /// Drops the attributes only a work unit carries, for a work unit turned into another container.
        /// </summary>
        public void RemoveWorkUnitAttributes()
        {
            LocalRootElement.SetAttributeValue("PersistMode", null);
            LocalRootElement.SetAttributeValue("OwnerID", null);
        }

        public void RemoveAllButChildrenListElement()
        {
            LocalRootElement.Elements().Where(e => e.Name != "ChildrenList").Remove();
        }
    }
}
