/*
 * Holds a ShouldExist flag and an optional Guid, and raises Modified whenever either one actually
 * changes. Both round-trip through an OptionalRalbetroObject XML element. Deserialize assigns
 * through the property setters, so loading values that differ from the current ones also fires
 * Modified.
 */
using System;
using System.IO;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public class OptionalRalbetroObject
    {
        public event EventHandler<EventArgs> Modified;

        protected virtual void OnModified(EventArgs e)
        {
            // The delegate is copied to a local so that the null check and the invocation use the
            // same handler list.
            var eh = Modified;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private bool shouldExist;
        public bool ShouldExist
        {
            get
            {
                return shouldExist;
            }
            set
            {
                if (value != shouldExist)
                {
                    shouldExist = value;
                    // Handlers receive null rather than an EventArgs instance.
                    OnModified(null);
                }
            }
        }
        
        private Guid? guid;
        public Guid? Guid 
        { 
            get
            {
                return guid;
            }
            set
            {
                if (value != guid)
                {
                    guid = value;
                    OnModified(null);
                }
            }
        }

        public void Deserialize(XElement rootElement)
        {
            // A missing ShouldExist element leaves the current flag unchanged. Text that does not
            // parse as a boolean throws InvalidDataException.
            XElement shouldExistElement = rootElement.Element("ShouldExist");
            if (shouldExistElement != null)
            {
                bool value;
                if (!bool.TryParse(shouldExistElement.Value, out value))
                {
                    throw new InvalidDataException("Unable to parse bool");
                }

                ShouldExist = value;
            }

            Guid = Utilities.ReadNullableGuidFromElement(rootElement.Element("Guid"));
        }

        public XElement Serialize()
        {
            var rootElement = new XElement("OptionalRalbetroObject");
            var shouldExistElement = new XElement("ShouldExist", ShouldExist);
            rootElement.Add(shouldExistElement);
            // The Guid element is written only when there is a value, so a null Guid serializes as
            // its absence.
            if (Guid.HasValue)
            {
                var guidElement = new XElement("Guid", Guid.Value);
                rootElement.Add(guidElement);
            }

            return rootElement;
        }
    }
}
