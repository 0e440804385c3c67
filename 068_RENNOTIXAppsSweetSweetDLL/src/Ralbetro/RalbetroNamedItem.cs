/*
 * Adds a name to an item, stored as the Name attribute on its root element and cached in
 * rootElementNameAttribute. The cache is refreshed on every change to the element, so Name follows
 * edits made directly to the XML. Renames through SetNameInternal raise NameChanged with the old
 * name, and FullPath joins names up the ParentItem chain.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Common base class for all non-internal Ralbetro types with (well, really enforcing) names.
    /// </summary>
    [DebuggerDisplay("{Name}, {Id}")]
    public abstract class RalbetroNamedItem : RalbetroItem
    {
        public event EventHandler<NameChangedEventArgs> NameChanged;

        protected XAttribute rootElementNameAttribute;

        public string Name {
            get {
                // An element without a Name attribute gives a null name.
                if (rootElementNameAttribute == null) {
                    return null;
                }

                return rootElementNameAttribute.Value;
            }
            protected set {
                // Requires an existing Name attribute; NameChanged is raised only when the value
                // actually differs.
                string oldName = rootElementNameAttribute.Value;
                if (oldName != value) {
                    rootElementNameAttribute.Value = value;
                    // Copying the handler to a local keeps a subscriber that leaves between the
                    // check and the call from causing a null call.
                    var eventHandler = NameChanged;
                    if (eventHandler != null) {
                        eventHandler(this, new NameChangedEventArgs() { OldName = oldName });
                    }
                }
            }
        }

        public void SetNameInternal (string newName)
        {
            this.Name = newName;
        }

        public string FullPath {
            get {
                var path = Name;
                var parent = ParentItem;
                if (parent != null) {
                    // Recursive: with parent path "Root/Folder" and name "Play" this gives
                    // "Root/Folder/Play"; an item with no parent has just its name as its path.
                    path = parent.FullPath + "/" + path;
                }
                return path;
            }
        }

        public override string ToString()
        {
            // Pads the name to 10 characters, left-aligned, and follows it with the type and GUID
            // in parentheses.
            return string.Format("{0,-10} ({1})", Name, base.ToString());
        }

        protected RalbetroNamedItem()
        {
        }

        protected RalbetroNamedItem (XElement localRootElement)
            : base (localRootElement)
        {
            this.rootElementNameAttribute = LocalRootElement.Attribute("Name");
        }

        protected override void LocalRootElementChanged(object sender, XObjectChangeEventArgs args)
        {
            base.LocalRootElementChanged(sender, args);
            // Re-reading the attribute on each change keeps the cache valid if the Name attribute
            // is removed or replaced in the XML.
            this.rootElementNameAttribute = LocalRootElement.Attribute("Name");
        }

        protected string RootElementName {
            get {
                // The subclass must carry a RalbetroXmlItem attribute; without one this throws a null
                // reference.
                RalbetroXmlItem attribute = this.GetType().GetCustomAttribute(typeof(RalbetroXmlItem)) as RalbetroXmlItem;
                return attribute.ElementName;
            }
        }

        protected void CreateRootElement(string name)
        {
            // The name parameter becomes the Name attribute value, not the element name; adding
            // the attribute fires Changed, which caches it again.
            CreateLocalRootElement(RootElementName);
            rootElementNameAttribute = new XAttribute("Name", name);
            LocalRootElement.Add(rootElementNameAttribute);
        }
    }
}
