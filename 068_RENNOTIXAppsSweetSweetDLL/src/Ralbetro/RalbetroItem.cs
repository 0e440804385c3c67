/*
 * Gives every item an XML element, a GUID mirrored into that element's ID attribute, and a
 * ParentItem link used to find the owning WorkUnit. Any change inside the element raises Changed,
 * which reaches LocalRootElementChanged and flags the owning WorkUnit as needing to be saved.
 * Items with no WorkUnit at the top of their parent chain flag nothing. Protected helpers find a
 * named child element or create it at a chosen position.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.XPath;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Common base class for all non-internal Ralbetro types.
    /// </summary>
    [DebuggerDisplay("{Id}")]
    public abstract class RalbetroItem
    {
        private XElement localRootElement;
        public XElement LocalRootElement {
            get { return localRootElement; }
            // Detaches from the previous element's Changed event before subscribing to the new
            // one, then runs the change hook once and marks the owner modified, since replacing
            // the whole element raises no Changed event by itself.
            protected set {
                if (localRootElement != null) {
                    localRootElement.Changed -= LocalRootElementChanged;
                }
                localRootElement = value;
                localRootElement.Changed += LocalRootElementChanged;
                LocalRootElementChanged(this, null);
                MarkModified();
            }
        }

        protected void MarkModified()
        {
            var workUnit = FindOwnerWorkUnit();
            if (workUnit != null) {
                workUnit.NeedsToBeSaved = true;
            }
        }

        public RalbetroContainer ParentItem { get; set; }

        private Guid id;
        public Guid Id {
            get { return id; }
            set {
                id = value;
                // Setting Id also rewrites the ID attribute, so LocalRootElement must already be
                // set.
                LocalRootElement.SetAttributeValue("ID", IdString);
            }
        }

        public string IdString {
            get { return IdStringFromGuid(Id); }
        }

        public static string EmptyIdString {
            get { return IdStringFromGuid(Guid.Empty); }
        }

        public static string ArbitraryIdString {
            get { return IdStringFromGuid(Guid.NewGuid()); }
        }

        public static string IdStringFromGuid(Guid guid) {
            // Format "B" gives 32 hex digits in 8-4-4-4-12 groups inside braces, and ToUpper makes
            // the hex letters uppercase.
            return guid.ToString("B").ToUpper();
        }

        public virtual uint ShortId {
            get { return RalbetroOperations.GenerateShortIdFromGuid(Id); }
        }

        public override string ToString() {
            // Uses the default Guid format, which is lowercase and has no braces, so the braces
            // here are added by hand.
            return GetType().Name + ":{" + Id.ToString() + "}";
        }

        protected RalbetroItem ()
        {
        }

        protected RalbetroItem (XElement localRootElement)
        {
            this.LocalRootElement = localRootElement;
            // Re-assigning the parsed ID rewrites the attribute in the uppercase braced form; a
            // missing ID attribute or an unparseable value throws.
            this.Id = Guid.Parse(this.LocalRootElement.Attribute("ID").Value);
        }

        public WorkUnit FindOwnerWorkUnit()
        {
            var thisItem = this as RalbetroItem;
            // Walks ParentItem links up to the topmost item and returns it only if it is a
            // WorkUnit, otherwise null; a WorkUnit with no parent returns itself.
            while (thisItem.ParentItem != null) {
                thisItem = thisItem.ParentItem;
            }
            return thisItem as WorkUnit;
        }

        protected virtual void LocalRootElementChanged(object sender, XObjectChangeEventArgs args) {
            MarkModified();
        }

        protected void CreateLocalRootElement(string element)
        {
            this.LocalRootElement = new XElement(element);
            this.Id = Guid.NewGuid();
        }

        protected static bool HasElement(XElement parentElement, string elementName) {
            XElement element = parentElement.Element(elementName);
            return element != null;
        }

        protected XElement EnsureElement (XElement parentElement, string elementName)
        {
            XElement element = parentElement.Element(elementName);
            if (element == null) {
                element = new XElement(elementName);
                parentElement.Add(element);
            }
            return element;
        }

        protected XElement EnsureFirstElement (XElement parentElement, string elementName)
        {
            XElement element = parentElement.Element(elementName);
            if (element == null) {
                element = new XElement(elementName);
                parentElement.AddFirst(element);
            }
            return element;
        }

        protected XElement EnsureElementAfter(XElement siblingElement, string elementName)
        {
            // Searches all children of the sibling's parent, not just those after the sibling;
            // only when none exists is a new element placed right after it. The sibling must have
            // a parent.
            XElement element = siblingElement.Parent.Element(elementName);
            if (element == null) {
                element = new XElement(elementName);
                siblingElement.AddAfterSelf(element);
            }
            return element;
        }
    }
}
