/*
 * Builds one XML document describing entity data and returns it through Save or Text. The
 * constructor creates the skeleton: an XML declaration, an EntityGraphData root with namespace and
 * schema attributes, a Version element and an empty Content element. Each public Write method
 * appends to Content. WriteEntities turns each entity into an Entity element and records that
 * element per entity, so WriteIncludeReference must run only after the same entity has been
 * written. Property overrides and override deletes go under a single Overrides element, which is
 * created the first time either of them is needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel.ToFromXML
{
    public class EntityDataXMLWriter
    {
        /// <summary>
        /// Both elements are created once by the constructor. Every later write appends under
        /// contentElement.
        /// </summary>
        protected XmlDocument xmlDocument;
        protected XmlElement contentElement;

        /// <summary>
        /// Holds the Entity element written for each entity, so WriteIncludeReference can find it
        /// later. It also lets CreateEntityXmlNode detect an entity that is written twice.
        /// </summary>
        private readonly Dictionary<EntityData, XmlNode> entityToXmlNodeMap = new Dictionary<EntityData,XmlNode>();
        /// <summary>
        /// Starts as null. OverridesXmlNode creates it on first use, so a document with no
        /// overrides has no Overrides element.
        /// </summary>
        protected XmlElement overrideXmlNode;

        private const string XML_SCHEMA_FILE_NAME = "EntitySceneVersion123.xsd";
        private const string XML_NAMESPACE = "http://entityscene.example/" + XML_SCHEMA_FILE_NAME;
        private const string XML_SCHEMA_INSTANCE_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";

        public EntityDataXMLWriter()
        {
            CreateXmlDocument();
        }

        /// <summary>
        /// The output follows the order in which the entities are enumerated. Each entity element
        /// is built completely before it is appended to Content.
        /// </summary>
        public void WriteEntities(IEnumerable<EntityData> entities)
        {
            foreach (EntityData entity in entities)
            {
                XmlNode entityNode = CreateEntityXmlNode(entity);
                contentElement.AppendChild(entityNode);
            }
        }

        /// <summary>
        /// The entity must already have been written by WriteEntities, because its element is taken
        /// from entityToXmlNodeMap. The Include element is added as the last child of that entity's
        /// element.
        /// </summary>
        public void WriteIncludeReference(EntityData entity, ResourceID includeResource)
        {
            XmlNode node;
            entityToXmlNodeMap.TryGetValue(entity, out node);
            AddXmlElementResourceId(node, "Include", includeResource);
        }

        public void WriteBrickReference(ResourceID brickResource)
        {
            AddXmlElementResourceId(contentElement, "Brick", brickResource);
        }

        /// <summary>
        /// Sets an attribute on Content rather than adding an element. A second call replaces the
        /// earlier value, since SetAttribute overwrites an attribute of the same name.
        /// </summary>
        public void WriteInsertedIntoReference(ResourceID insertedIntoResource)
        {
            contentElement.SetAttribute("InsertedInto", insertedIntoResource.ToString());
        }

        public void WritePropertyOverrides(PropertyOverrides overrides)
        {
            // Returning early on an empty set keeps OverridesXmlNode from being touched, so no
            // empty Overrides element is added.
            if (overrides.IsEmpty())
            {
                return;
            }

            // Values are written in the order SortedValues yields them. Each becomes a Property
            // element that also carries an Entity attribute.
            foreach (PropertyOverride propertyOverride in overrides.SortedValues)
            {
                CreatePropertyOverrideXmlNode(OverridesXmlNode, propertyOverride);
            }
        }

        public void WriteOverrideDeletes(OverrideDeletes deletes)
        {
            // Same early return as for property overrides, so an Overrides element exists only if
            // there is something to put in it.
            if (deletes.IsEmpty())
            {
                return;
            }

            foreach (EntityID overrideDelete in deletes.SortedValues)
            {
                CreateOverrideDeleteXmlNode(OverridesXmlNode, overrideDelete);
            }
        }

        public void Save(Stream stream)
        {
            xmlDocument.Save(stream);
        }

        public void Save(TextWriter textWriter)
        {
            xmlDocument.Save(textWriter);
        }

        public string Text
        {
            // InnerXml returns the whole document as one string, including the XML declaration,
            // with no formatting added.
            get { return xmlDocument.InnerXml; }
        }

        /// <summary>
        /// Public and static, so any document element can be given the same default namespace and
        /// schema location. The xsi:schemaLocation value is the namespace URI and the schema file
        /// name separated by one space, which is the pair format that XML Schema instances use.
        /// </summary>
        public static void SetHeader(XmlElement documentElement)
        {
            documentElement.SetAttribute("xmlns", XML_NAMESPACE);
            documentElement.SetAttribute("xmlns:xsi", XML_SCHEMA_INSTANCE_NAMESPACE);
            documentElement.SetAttribute("schemaLocation", XML_SCHEMA_INSTANCE_NAMESPACE,
                                         XML_NAMESPACE + " " + XML_SCHEMA_FILE_NAME);
        }

        private void CreateXmlDocument()
        {
            xmlDocument = new XmlDocument();

            XmlDeclaration xmldecl;
            // Version "1.0" with no encoding or standalone value. When saved to a stream, the
            // encoding comes from the writer that XmlDocument.Save uses.
            xmldecl = xmlDocument.CreateXmlDeclaration("1.0", null, null);
            xmlDocument.AppendChild(xmldecl);

            XmlElement documentElement = xmlDocument.CreateElement("EntityGraphData");
            SetHeader(documentElement);
            xmlDocument.AppendChild(documentElement);

            XmlElement versionElement = xmlDocument.CreateElement("Version");
            // Records FileFormatVersion.version as text, so a reader can tell which format the
            // file uses.
            versionElement.InnerText = FileFormatVersion.version.ToString();
            documentElement.AppendChild(versionElement);

            contentElement = xmlDocument.CreateElement("Content");
            // Content is appended after Version, so Version always comes first under the root
            // element.
            xmlDocument.DocumentElement.AppendChild(contentElement);
        }

        /// <summary>
        /// Creates the Entity element but does not attach it; WriteEntities appends it to Content.
        /// Child blocks appear in the order of the calls below: properties, extra data, attribute
        /// overrides, pin connections, exposed pins, exposed properties, property aliases, exposed
        /// entities and exposed interfaces.
        /// </summary>
        private XmlElement CreateEntityXmlNode(EntityData entity)
        {
            XmlElement entityNode = CreateElement("Entity",
                                                  new Dictionary<string, string>
                                                  {
                                                      {"Name", entity.Name},
                                                      {"Type", entity.TypeResource.ToString()},
                                                      {"ID", entity.ID.ToString()},
                                                      {"Parent", entity.ParentId.ToString()}
                                                  });

            WriteEntityProperties(entity, entityNode);
            WriteEntityExtraData(entity, entityNode);
            WriteEntityAttributeOverrides(entity, entityNode);
            WritePinConnections(entity, entityNode);
            WriteExposedPins(entity, entityNode);
            WriteExposedProperties(entity, entityNode);
            WritePropertyAliases(entity, entityNode);
            WriteExposedEntities(entity, entityNode);
            WriteExposedInterfaces(entity, entityNode);

            // Writing the same entity twice is rejected. Besides the assertion, Dictionary.Add
            // throws ArgumentException on a duplicate key.
            G2Debug.Assert(!entityToXmlNodeMap.ContainsKey(entity), "The same entity was attempted written twice to the same writer. This is not supported.");
            entityToXmlNodeMap.Add(entity, entityNode);

            return entityNode;
        }

        private XmlElement OverridesXmlNode
        {
            // Created lazily and appended to Content when first requested. Its place among
            // Content's children therefore depends on when the first override or delete is
            // written, relative to entities and other references.
            get
            {
                if (overrideXmlNode == null)
                {
                    overrideXmlNode = xmlDocument.CreateElement("Overrides");
                    contentElement.AppendChild(overrideXmlNode);
                }
                return overrideXmlNode;
            }
        }

        #region Private write methods for each data block type

        private void WriteEntityProperties(EntityData entity, XmlElement entityXmlElement)
        {
            foreach (KeyValuePair<string, object> kvp in entity.PropertyValues)
            {
                // Null values are skipped, so they get no Property element. This also avoids the
                // GetType call in CreatePropertyXmlNode, which would fail on null.
                if (kvp.Value != null)
                {
                    CreatePropertyXmlNode(entityXmlElement, kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// The shared form behind plain properties and property overrides: the element gets the
        /// given attributes, and the value is stored as text through SetInnerText.
        /// </summary>
        private XmlElement CreatePropertyXmlNode(XmlElement parentXmlElement, Dictionary<string, string> attributes,
                                                 object propertyValue)
        {
            XmlElement propertyNode = AddElement(parentXmlElement, "Property", attributes);
            SetInnerText(propertyNode, propertyValue);
            return propertyNode;
        }

        /// <summary>
        /// Type holds the runtime type's full name. For example, a boxed int gives "System.Int32"
        /// and a string gives "System.String".
        /// </summary>
        private XmlElement CreatePropertyXmlNode(XmlElement parentXmlElement, string propertyName, object propertyValue)
        {
            return CreatePropertyXmlNode(
                parentXmlElement,
                new Dictionary<string, string>
                            {
                                {"Name", propertyName},
                                {"Type", propertyValue.GetType().ToString()}
                            },
                propertyValue);
        }

        /// <summary>
        /// Like a plain property, but with an extra Entity attribute naming the entity whose
        /// property is overridden. Type comes from the runtime type of the override value.
        /// </summary>
        private XmlElement CreatePropertyOverrideXmlNode(XmlElement parentXmlElement, PropertyOverride propertyOverride)
        {
            return CreatePropertyXmlNode(
                parentXmlElement,
                new Dictionary<string, string>
                            {
                                {"Entity", propertyOverride.EntityId.ToString()},
                                {"Name", propertyOverride.PropertyName},
                                {"Type", propertyOverride.PropertyValue.GetType().ToString()}
                            },
                propertyOverride.PropertyValue);
        }

        /// <summary>
        /// A Delete element carries only the overridden entity's ID as an attribute and has no
        /// text.
        /// </summary>
        private XmlElement CreateOverrideDeleteXmlNode(XmlElement parentXmlElement, EntityID overrideDelete)
        {
            return AddElement(
                parentXmlElement,
                "Delete",
                new Dictionary<string, string>
                            {
                                {"Entity", overrideDelete.ToString()}
                            });
        }

        private void WriteEntityExtraData(EntityData entity, XmlElement entityXmlElement)
        {
            // Each entry becomes an ExtraDataElement with its key and the value's runtime type
            // name. The value itself is stored as text, in the same way as a property.
            foreach (var kvp in entity.ExtraData)
            {
                var element = AddElement(entityXmlElement, "ExtraDataElement",
                    new Dictionary<string, string>
                                    {
                                        {"Key", kvp.Key},
                                        {"Type", kvp.Value.GetType().ToString()}
                                    });
                SetInnerText(element, kvp.Value);
            }
        }

        private void WriteEntityAttributeOverrides(EntityData entity, XmlElement entityXmlElement)
        {
            // Both name and value are already strings, so they are written directly as attributes
            // with no type information.
            foreach (var kvp in entity.AttributeOverrides)
            {
                AddElement(entityXmlElement, "AttributeOverride",
                    new Dictionary<string, string>
                                    {
                                        {"Name", kvp.Key},
                                        {"Value", kvp.Value},
                                    });
            }
        }

        /// <summary>
        /// Each connection is written as attributes only: the source and target entity IDs and the
        /// pin names on each side.
        /// </summary>
        private void WritePinConnections(EntityData entity, XmlElement entityXmlElement)
        {
            foreach (PinConnectionData pin in entity.PinConnections)
            {
                AddElement(
                    entityXmlElement,
                    "PinConnection",
                    new Dictionary<string, string>
                                      {
                                          {"FromEntity", pin.FromEntity.ToString()},
                                          {"ToEntity", pin.ToEntity.ToString()},
                                          {"FromPin", pin.FromPinName},
                                          {"ToPin", pin.ToPinName}
                                      }
                );
            }
        }

        private void WriteExposedPins(EntityData entity, XmlElement entityXmlElement)
        {
            // Input pins are all written before output pins. Only the element name tells the two
            // kinds apart.
            foreach (TypeSystem.PinInfo pinInfo in entity.ExposedInputPins)
            {
                WriteExposedPin(entityXmlElement, pinInfo, true);
            }

            foreach (TypeSystem.PinInfo pinInfo in entity.ExposedOutputPins)
            {
                WriteExposedPin(entityXmlElement, pinInfo, false);
            }
        }

        private void WriteExposedPin(XmlElement entityXmlElement, TypeSystem.PinInfo pinInfo, bool isInput)
        {
            // Both kinds share the same four attributes. Type is the pin's DataTypeID as text.
            string elementName = isInput ? "ExposedInputPin" : "ExposedOutputPin";
            AddElement(
                entityXmlElement,
                elementName,
                new Dictionary<string, string>
                                {
                                    {"Name", pinInfo.Name},
                                    {"DisplayName", pinInfo.DisplayName},
                                    {"Type", pinInfo.DataTypeID.ToString()},
                                    {"HelpText", pinInfo.HelpText}
                                });
        }

        private void WriteExposedProperties(EntityData entity, XmlElement entityXmlElement)
        {
            foreach (ExposedPropertyInfo exposedPropertyInfo in entity.ExposedPropertyInfos)
            {
                AddElement(
                    entityXmlElement,
                    "ExposedProperty",
                    new Dictionary<string, string>
                                {
                                    {"Name", exposedPropertyInfo.Name},
                                    {"DisplayName", exposedPropertyInfo.DisplayName},
                                    {"HelpText", exposedPropertyInfo.HelpText}
                                });
            }
        }

        private void WritePropertyAliases(EntityData entity, XmlElement entityXmlElement)
        {
            // The dictionary key is the exposed name. The value names the inner entity and the
            // property on it that the alias points to.
            foreach (KeyValuePair<string, PropertyReferenceData> kvp in entity.PropertyAliases)
            {
                AddElement(entityXmlElement,
                           "PropertyAlias",
                           new Dictionary<string, string>
                           {
                               { "ExposedPropertyName", kvp.Key },
                               { "EntityID", kvp.Value.entityID.ToString() },
                               { "PropertyName", kvp.Value.propertyName }
                           });
            }
        }

        private void WriteExposedEntities(EntityData entity, XmlElement entityXmlElement)
        {
            foreach (TypeSystem.ExposedEntityInfo exposedInfo in entity.ExposedEntityInfos)
            {
                // The exposed value is looked up by the info's name and stored as text. The Name,
                // DisplayName, UpheldContract and HelpText of the info go into attributes.
                object exposedEntity = entity.GetExposedEntity(exposedInfo.Name);
                XmlElement xmlElt = AddElement(entityXmlElement,
                                               "ExposedEntity",
                                               new Dictionary<String, String>
                                               {
                                                   {"Name", exposedInfo.Name},
                                                   {"DisplayName", exposedInfo.DisplayName},
                                                   {"UpheldContract", exposedInfo.UpheldContract},
                                                   {"HelpText", exposedInfo.HelpText}
                                               });
                SetInnerText(xmlElt, exposedEntity);
            }
        }

        private void WriteExposedInterfaces(EntityData entity, XmlElement entityXmlElement)
        {
            // The key is stored as the Interface attribute. The EntityReference value is converted
            // to text through SetInnerText.
            foreach (KeyValuePair<string, EntityReference> exposedInterface in entity.ExposedInterfaces)
            {
                XmlElement interfaceElt = AddElement(entityXmlElement,
                                                     "ExposedInterface",
                                                     new Dictionary<String, String>
                                                     {
                                                         {"Interface", exposedInterface.Key}
                                                     });
                SetInnerText(interfaceElt, exposedInterface.Value);
            }
        }
        #endregion

        private XmlElement CreateElement(string name, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(name);

            // Attributes are set in the order the collection enumerates them. A repeated key would
            // overwrite the earlier value, since SetAttribute replaces an existing attribute.
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                xmlElement.SetAttribute(attribute.Key, attribute.Value);
            }

            return xmlElement;
        }

        /// <summary>
        /// Returns the new child so callers can still set its text after it has been appended.
        /// </summary>
        private XmlElement AddElement(XmlNode parent, string name, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            XmlElement child = CreateElement(name, attributes);
            parent.AppendChild(child);
            return child;
        }

        /// <summary>
        /// Used for Include and Brick elements. The ResourceID's string form becomes the element
        /// text, and the element has no attributes.
        /// </summary>
        private void AddXmlElementResourceId(XmlNode parent, string elementName, ResourceID value)
        {
            XmlElement child = xmlDocument.CreateElement(elementName);
            child.InnerText = value.ToString();
            parent.AppendChild(child);
        }

        /// <summary>
        /// The converter is chosen from the value itself. Passing Culture.NeutralCulture instead of
        /// the current culture means the text does not change with the machine's locale settings.
        /// </summary>
        private static void SetInnerText(XmlNode xmlNode, object value)
        {
            xmlNode.InnerText = TypeConverters.GetTypeConverter(value)
                                              .ConvertToString(null, Culture.NeutralCulture, value);
        }
    }
}
