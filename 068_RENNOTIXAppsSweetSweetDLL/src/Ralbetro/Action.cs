/*
 * Represents a Play or Stop action as an XML element whose first ElementList/Element child holds
 * an ObjectRef pointing at the target. The typed constructor builds the root element through the
 * base classes, adds the list and one Element, then calls UpdateTarget. The XElement constructor
 * instead wraps XML that already exists. UpdateTarget writes the target's name, ID and owning
 * WorkUnit ID, and GetTargetGuid reads that ID back.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [RalbetroXmlItem("Action")]
    public class Action : RalbetroNamedItem
    {
        public enum ActionType {
            Play = 0,
            Stop = 1,
        }

        public Action(XElement localRootElement)
            : base(localRootElement)
        {            
        }

        /// <summary>
        /// The enum name, e.g. "Play", becomes both the Name and Type attributes; the element name
        /// itself comes from the RalbetroXmlItem attribute, so it is "Action".
        /// </summary>
        public Action(ActionType actionType, RalbetroNamedItem target)
        {
            this.CreateRootElement(actionType.ToString());
            LocalRootElement.SetAttributeValue("Type", actionType.ToString());
            LocalRootElement.SetAttributeValue("Scope", "One");
            LocalRootElement.SetAttributeValue("Global", "false");

            CreateElementListAndFirstElement();

            UpdateTarget(target);
        }

        private void CreateElementListAndFirstElement()
        {
            var elementListElement = new XElement("ElementList");
            this.LocalRootElement.Add(elementListElement);

            var elementElement = new XElement("Element");
            // Each new Element gets a fresh random ID in the uppercase braced form.
            elementElement.SetAttributeValue("ID", ArbitraryIdString);
            elementElement.SetAttributeValue("Global", "false");
            elementListElement.Add(elementElement);
        }

        /// <summary>
        /// Return true if an update was actually performed, false otherwise.
        /// </summary>
        public bool UpdateTarget(RalbetroNamedItem target)
        {
            var elementList = from e in ((IEnumerable)LocalRootElement.XPathEvaluate("ElementList/Element")).Cast<XElement>() select e;
            var elementElement = elementList.FirstOrDefault();
            
            // With no Element found, one is created and the recursive call then finds it, so the
            // recursion goes only one level deep.
            if (elementElement == null) {
                CreateElementListAndFirstElement();
                return UpdateTarget(target);
            }

            var objectRefElement = new XElement("ObjectRef");
            objectRefElement.SetAttributeValue("Name", target.Name);
            objectRefElement.SetAttributeValue("ID", target.IdString);
            // The target must sit under a WorkUnit, since the owner's IdString is read with no
            // null check.
            objectRefElement.SetAttributeValue("WorkUnitID", target.FindOwnerWorkUnit().IdString);

            var oldObjectRefElement = elementElement.Element("ObjectRef");
            if (oldObjectRefElement == null) {
                elementElement.Add(objectRefElement);
                return true;
            }

            // An equal ObjectRef (same name, attributes and content) leaves the XML untouched and
            // returns false, so no Changed event or modified flag follows; otherwise the old
            // ObjectRef is swapped for the new one.
            if (!XNode.DeepEquals(oldObjectRefElement, objectRefElement)) {
                oldObjectRefElement.Remove();
                elementElement.Add(objectRefElement);
                return true;
            }

            return false;
        }

        private XElement GetObjectRefElement()
        {
            var elements = from e in ((IEnumerable)LocalRootElement.XPathEvaluate("ElementList/Element/ObjectRef")).Cast<XElement>() select e;
            var anyElements = elements.Any();

            if (anyElements) {
                return elements.FirstOrDefault();
            }

            return null;
        }

        public Guid? GetTargetGuid()
        {
            XElement objectRefElement = GetObjectRefElement();
            Guid guid;
            // Returns null when there is no ObjectRef, or when its ID attribute is missing or not
            // a parseable GUID; the braced IDs written by UpdateTarget do parse.
            if (objectRefElement != null && Guid.TryParse((string)objectRefElement.Attribute("ID"), out guid)) {
                return guid;
            } else {
                return null;
            }
        }
    }
}
