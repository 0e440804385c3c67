/*
 * Builds or parses the XML of a work-unit document and keeps its typed properties in step with
 * that XML. Setting ContentType renames the content-type element, and setting ContentItem swaps
 * that element's child for the new item's element. New documents are written at the highest
 * supported schema version. Loaded documents are checked against the supported range, and their
 * content item is built through RalbetroFactory.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Wraps a whole work-unit file: a RalbetroDocument root, one content-type element, and one
    /// content item under it.
    /// </summary>
    public class RalbetroDocument : RalbetroItem
    {
        /// <summary>
        /// Inclusive range accepted on load: 68 and 69 pass, while 67 or 70 throws
        /// XmlSchemaException; new documents are stamped with 69.
        /// </summary>
        const int SCHEMA_VERSION_MIN = 68;
        const int SCHEMA_VERSION_MAX = 69;

        /// <summary>
        /// These are set only when an existing document is loaded; the new-document constructor
        /// leaves them null.
        /// </summary>
        XAttribute rootNodeTypeAttribute;
        XAttribute rootNodeSchemaVersionAttribute;
        XAttribute rootNodeRootDocumentIdAttribute;

        readonly XElement contentRootElement;

        DocumentContentType contentType;
        public DocumentContentType ContentType
        {
            get
            {
                return contentType;
            }

            set
            {
                contentType = value;
                // Keeps the element name equal to the enum name, so for example Events writes an
                // <Events> element.
                contentRootElement.Name = contentType.ToString();
            }
        }

        RalbetroItem contentItem;
        public RalbetroItem ContentItem
        {
            get
            {
                return contentItem;
            }

            set
            {
                contentItem = value;
                // Only the first child is removed before the new one is added, which leaves one
                // content item under the content element when it held at most one.
                var existingContentNode = contentRootElement.Elements().FirstOrDefault();
                if (existingContentNode != null)
                {
                    existingContentNode.Remove();
                }
                contentRootElement.Add(contentItem.LocalRootElement);
            }
        }

        public RalbetroDocument(DocumentContentType contentType)
        {
            CreateLocalRootElement("RalbetroDocument");
            LocalRootElement.SetAttributeValue("Type", "WorkUnit");
            LocalRootElement.SetAttributeValue("ID", IdString);
            LocalRootElement.SetAttributeValue("SchemaVersion", SCHEMA_VERSION_MAX);
            this.contentType = contentType;
            contentRootElement = new XElement(contentType.ToString());
            LocalRootElement.Add(contentRootElement);
        }

        public RalbetroDocument(XElement localRootElement)
            : base(localRootElement)
        {
            rootNodeTypeAttribute = localRootElement.Attribute("Type");
            rootNodeSchemaVersionAttribute = localRootElement.Attribute("SchemaVersion");
            rootNodeRootDocumentIdAttribute = localRootElement.Attribute("RootDocumentID");
            var schemaVersion = int.Parse(rootNodeSchemaVersionAttribute.Value);
            if (schemaVersion < SCHEMA_VERSION_MIN || schemaVersion > SCHEMA_VERSION_MAX)
            {
                throw new XmlSchemaException("Invalid schema version");
            }
            // The first child is taken as the content-type element and its first child as the
            // content item; First throws if either is missing.
            contentRootElement = localRootElement.Elements().First();
            contentItem = RalbetroFactory.CreateItem(contentRootElement.Elements().First());
            // The name match ignores case, and an unrecognised name gives Unknown instead of
            // throwing.
            if (!Enum.TryParse(contentRootElement.Name.LocalName, true, out contentType))
            {
                contentType = DocumentContentType.Unknown;
            }
        }
    }
}
