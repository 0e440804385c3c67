using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityModel.ToFromXML
{
    /// <summary>
    /// Entity data storage serialization.  Used by editor and game engine.
    /// </summary>
    public class EntityDataXMLReader
    {
        #region Constructors

        /// <summary>
        /// EntityDataXMLReader constructor.
        /// </summary>
        /// <param name="stream">Entity data as an in-memory stream.  The caller is resposible for providing the stream and ultimately doing whatever storage is needed.</param>
        /// <param name="resourceID">Resource identifier - used to form error messages.</param>
        public EntityDataXMLReader(Stream stream, ResourceID resourceID)
        {
            var xmlDocument = ReadXmlDocument(stream);
            Initialize(xmlDocument, resourceID);
        }

        #endregion

        #region Deserialization and Other Readers

        /// <summary>
        /// Read all the entities in the current file/stream.
        /// </summary>
        /// <returns>Entities in the scene.</returns>
        public IEnumerable<EntityData> ReadAllEntities()
        {
            // NOTE: it's actually ok not to find any entities for the scene.  Examples of scenes with no
            //       entities are sub-scenes.  Therefore it's not ok to bail here if m_contentElement.SelectNodes()
            //       returns null.

            var entities = (XmlNodeList)m_contentElement.SelectNodes(SELECT_ENTITIES, m_namespaceManager);
            if (entities != null)
            {
                foreach (XmlNode exposedEntity in entities)
                {
                    var entity = ReadEntity(exposedEntity);
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Read/find all of the include reference markers in the IO scene-file.
        /// </summary>
        /// <returns>All of the include references.</returns>
        public IEnumerable<IncludeReference> ReadAllIncludeReferences()
        {
            var includes = (XmlNodeList)m_contentElement.SelectNodes(SELECT_INCLUDES, m_namespaceManager);
            if (includes != null)
            {
                return (from XmlNode includeNote in includes select CreateIncludeReference(includeNote)).ToList();
            }
            return new IncludeReference[] { };
        }

        /// <summary>
        /// Read the parent reference that tells us this scene is "inserted into" another one.
        /// </summary>
        /// <returns>The resource that we are embedded into.</returns>
        public ResourceID ReadInsertedIntoReference()
        {
            var insertedInto = (XmlNode)m_contentElement.Attributes.GetNamedItem("InsertedInto");
            if (insertedInto == null) return null;
            return new ResourceID(insertedInto.Value);
        }

        /// <summary>
        /// Read/find all of the bricks that are distributed with the IO scene-file.
        /// </summary>
        /// <returns>All bricks.</returns>
        public IEnumerable<ResourceID> ReadAllBrickReferences()
        {
            var bricks = (XmlNodeList)m_contentElement.SelectNodes(SELECT_BRICKS, m_namespaceManager);
            if (bricks != null)
            {
                return (from XmlNode node in bricks select new ResourceID(node.InnerText)).ToList();
            }
            return new ResourceID[] { };
        }

        /// <summary>
        /// Read/find all of the property overrides that are distributed with the IO scene-file.
        /// </summary>
        /// <returns>All of the overrides.</returns>
        public PropertyOverrides ReadAllPropertyOverrides()
        {
            var propertyOverrides = (XmlNodeList)m_contentElement.SelectNodes(SELECT_PROPERTYOVERRIDES, m_namespaceManager);

            if (propertyOverrides != null)
            {
                return new PropertyOverrides((from XmlNode node in propertyOverrides select CreatePropertyOverride(node)));
            }
            return new PropertyOverrides();
        }

        /// <summary>
        /// Read/find all of the overridden deletions of entities that are distributed with the IO scene-file.
        /// </summary>
        /// <returns>All of the overrides.</returns>
        public OverrideDeletes ReadAllOverrideDeletes()
        {
            var overrideDeletes = (XmlNodeList)m_contentElement.SelectNodes(SELECT_OVERRIDEDELETES, m_namespaceManager);

            if (overrideDeletes != null)
            {
                return new OverrideDeletes((from XmlNode node in overrideDeletes select CreateOverrideDelete(node)));
            }
            return new OverrideDeletes();
        }

        #endregion

        #region Static Helper Methods

        /// <summary>
        /// Read the xml-document from the stream.
        /// </summary>
        /// <param name="stream">stream to be read.</param>
        /// <returns>XmlDocument representing the stream.</returns>
        public static XmlDocument ReadXmlDocument(Stream stream)
        {
            var validating = CreateXmlReaderSettings();
            string baseUri = CreateBaseUri();
            var reader = XmlReader.Create(stream, validating, baseUri);

            // NOTE: the file is validated through the XmlReaderSettings while XmlDocument.Load() reads it, in the
            //       same manner as the game-engine opens it.

            return CreateXmlDocument(reader);
        }

        /// <summary>
        /// Read the xml-document from the stream.
        /// </summary>
        /// <param name="text">stream to be read.</param>
        /// <returns>XmlDocument representing the stream.</returns>
        public static XmlDocument ReadXmlDocument(string text)
        {
            var validating = CreateXmlReaderSettings();
            string baseUri = CreateBaseUri();
            using (var reader = new StringReader(text))
            {
                var xmlReader = XmlReader.Create(reader, validating, baseUri);
                return CreateXmlDocument(xmlReader);
            }
        }

        /// <summary>
        /// Create an XML namespace for the scene file.
        /// </summary>
        /// <param name="xmlDocument">xml document that will be used to extract the tag</param>
        /// <returns>XmlNamespaceManager populated with the namespace from the file</returns>
        public static XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("default", xmlDocument.DocumentElement.Attributes["xmlns"].Value);
            return namespaceManager;
        }

        /// <summary>
        /// Helper function to create an XML document from a reader
        /// </summary>
        /// <param name="reader">Reader of an XML document (e.g. xstr file of previous contents).</param>
        /// <returns>XML document.</returns>
        private static XmlDocument CreateXmlDocument(XmlReader reader)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(reader);
            return xmlDocument;
        }

        /// <summary>
        /// Create a base URI for loading a file.  The path for this is the "G2Dist" folder of the current project.
        /// </summary>
        private static string CreateBaseUri()
        {
            string projectPath = ProjectPath.Path;
            if (projectPath == null)
            {
                throw new SerializationException("No project active. Entity data cannot be validated.");
            }

            // NOTE: the xsi:sch stuff in the file contains a relative URI to the XSD file.  this function will also be
            //       able to handle it as absolute so long as it has the proper header.
            string baseUri = new Uri(projectPath.Replace('\\', '/') + @"/G2Dist/").AbsoluteUri;

            return baseUri;
        }

        /// <summary>
        /// Create the XML reader settings.  Used to validate the file using the XSD file that expressed the file format.
        /// </summary>
        /// <returns>Xml reader settings.</returns>
        private static XmlReaderSettings CreateXmlReaderSettings()
        {
            var validating = new XmlReaderSettings();
            validating.ValidationType = ValidationType.Schema;
            validating.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            validating.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            validating.ValidationEventHandler += XmlValidationErrorHandler;
            return validating;
        }

        /// <summary>
        /// Provide file format version number for the current XML document.
        /// </summary>
        /// <returns>XML document version.</returns>
        public static uint GetFileFormatVersion(XmlDocument xmlDocument)
        {
            var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("default", xmlDocument.DocumentElement.Attributes["xmlns"].Value);
            var versionElement = xmlDocument.DocumentElement.SelectSingleNode("default:Version", namespaceManager);
            G2Debug.Assert(versionElement != null && versionElement.Name == "Version");
            return uint.Parse(versionElement.InnerText);
        }

        /// <summary>
        /// This event handler represents the handling of any validation errors while parsing a
        /// document.  If there is a validation problem we need to abort and throw an exception
        /// to make sure garbage doesn't end up loading into our game application.
        /// </summary>
        /// <param name="sender"> sender of the event, used internally.</param>
        /// <param name="e">causal event arguments.</param>
        private static void XmlValidationErrorHandler(object sender, ValidationEventArgs e)
        {
            XmlSchemaException xse = e.Exception;
            int lineNumber = e.Exception.LineNumber;
            int linePosition = e.Exception.LinePosition;
            var innerSchemaException = e.Exception.InnerException as XmlSchemaException;
            if (innerSchemaException != null)
            {
                // NOTE: the outer exception emitted by the XML reader does not contain line info or other useful data about the error.
                //       however the inner exception does have a lot more precise information about exactly what line/column/error
                //       happened in the XML file.
                xse = innerSchemaException;
                lineNumber = innerSchemaException.LineNumber;
                linePosition = innerSchemaException.LinePosition;
            }

            throw new SerializationException(string.Format("Error validating file (line: {0},  position: {1})", lineNumber, linePosition), xse);
        }

        #endregion

        #region Private Variables

        private const string SELECT_ENTITIES = "default:Entity";
        private const string SELECT_PROPERTYOVERRIDES = "default:Overrides/default:Property";
        private const string SELECT_OVERRIDEDELETES = "default:Overrides/default:Delete";
        private const string SELECT_INCLUDES = "//default:Include";
        private const string SELECT_BRICKS = "default:Brick";
        private const string SELECT_PROPERTIES = "default:Property";
        private const string SELECT_PROPERTY_EDITOR_TYPES = "default:PropertyEditorType";
        private const string SCENE_ID = "SCENE";

        private XmlNamespaceManager m_namespaceManager;
        private XmlElement m_contentElement;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the entity data storage unit from input.
        /// </summary>
        /// <param name="xmlDocument">open xml document.  Already parsed.</param>
        /// <param name="resourceID">resource-identifier for the file being read.</param>
        private void Initialize(XmlDocument xmlDocument, ResourceID resourceID)
        {
            m_namespaceManager = CreateXmlNamespaceManager(xmlDocument);
            
            // NOTE: we always try to convert the file to the latest version.  It is much better to do this at edit time
            //       when we have the symbols available and the user can be informed about errors with conversion.
            SceneVersionManager.Upgrade(xmlDocument);

            CheckFileFormatVersion(xmlDocument, resourceID);
            FindContentElement(xmlDocument);
        }

        /// <summary>
        /// Checks the XML for the current file-format version of the stream/file.
        /// If the current file version is wrong throws an exception with the error.
        /// </summary>
        /// <param name="xmlDocument">xmldocument representing the file/stream being read.</param>
        private void CheckFileFormatVersion(XmlDocument xmlDocument, ResourceID resourceID)
        {
            var currentVersion = (XmlNode)xmlDocument.DocumentElement.SelectSingleNode("default:Version", m_namespaceManager);
            G2Debug.Assert(currentVersion != null && currentVersion.Name == "Version");
            uint version = uint.Parse(currentVersion.InnerText);
            if (version != FileFormatVersion.version)
            {
                throw new SerializationException(string.Format("Incompatible file format (version {0}) (resource:{1})", version, (resourceID != null ? resourceID.ToString() : "in-memory resource")));
            }
        }

        /// <summary>
        /// Find the element in the xml file that represents the actual page content for the file.
        /// </summary>
        /// <param name="xmlDocument">document object of the file/resource.</param>
        private void FindContentElement(XmlDocument xmlDocument)
        {
            var content =(XmlNode)xmlDocument.DocumentElement.SelectSingleNode("default:Content", m_namespaceManager);
            G2Debug.Assert(content is XmlElement && content.Name == "Content");
            m_contentElement = (XmlElement) content;
        }

        #endregion

        #region Entity Read Helpers

        /// <summary>
        /// Read in an entity from the given XML node.
        /// </summary>
        /// <param name="entityXMLNode">Node representing the entity.</param>
        /// <returns>Entity read from the node.</returns>
        private EntityData ReadEntity(XmlNode entityXMLNode)
        {
            G2Debug.Assert(entityXMLNode.Name == "Entity");

            var name =   entityXMLNode.Attributes.GetNamedItem("Name").Value;
            var typeId = entityXMLNode.Attributes.GetNamedItem("Type").Value;
            var idname = entityXMLNode.Attributes.GetNamedItem("ID").Value;
            var parent = entityXMLNode.Attributes.GetNamedItem("Parent").Value;

            var entityData = EntityData.CreateEntity(new ResourceID(typeId), name);
            if (entityData is EntitySceneData && string.IsNullOrEmpty(idname))
            {
                // HACK: the subscenes reference actually refers to "entities".  However it doesn't have
                //       a unique ID.  In fact there are many included scene content references to other scenes
                //       not just one.  This is overloading the ID of the scene entity type object -- but nothing else
                //       has an ID declared here.  Therefore we create an empty ID.  To differentiate this entity
                //       from the original (single) scene entity we mark it with SCENE_ID.
                idname = SCENE_ID;
            }
            entityData.ID = new EntityID(idname);
            entityData.ParentId = new EntityID(parent);

            DeserializeExposedInputPins(entityXMLNode, entityData);
            DeserializeExposedOutputPins(entityXMLNode, entityData);
            DeserializeConnections(entityXMLNode, entityData);
            DeserializeExposedProperties(entityXMLNode, entityData);
            DeserializePropertyAliases(entityXMLNode, entityData);
            DeserializeExposedEntities(entityXMLNode, entityData);
            DeserializeExposedInterfaces(entityXMLNode, entityData);
            DeserializePropertyValues(entityXMLNode, entityData);
            DeserializeExtraData(entityXMLNode, entityData);
            DeserializeAttributeOverrides(entityXMLNode, entityData);
            return entityData;
        }

        /// <summary>
        /// Deserializes all the included-entity references inside of the file.
        /// </summary>
        /// <param name="includeReferenceNode"> xml node that represents the part of the file defining the include references.</param>
        /// <returns>all of the includes in the file.</returns>
        private static IncludeReference CreateIncludeReference(XmlNode includeReferenceNode)
        {
            var path = includeReferenceNode.InnerText;
            var entity = includeReferenceNode.ParentNode;
            var id = entity.Attributes.GetNamedItem("ID").Value;
            if (string.IsNullOrEmpty(id))
            {
                id = SCENE_ID;
            }

            var scene = new ResourceID(path);
            var entityId = new EntityID(id);
            var include = new IncludeReference(entityId, scene);
            return include;
        }

        #region Exposed Pin Deserialization

        /// <summary>
        /// Deserializes all the exposed pin data in the node, and adds them to the Entity.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">Entity that will have exposed pin data attached to it.</param>
        private void DeserializeExposedInputPins(XmlNode entityNode, EntityData entity)
        {
            var exposedInputPins = (XmlNodeList) entityNode.SelectNodes("default:ExposedInputPin", m_namespaceManager);
            foreach (XmlNode exposedInputPinNode in exposedInputPins)
            {
                entity.AddExposedInputPin(DeserializeExposedPin(exposedInputPinNode));
            }
        }

        /// <summary>
        /// Deserializes all the exposed pin data in the node, and adds them to the Entity.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">Entity that will have exposed pin data attached to it.</param>
        private void DeserializeExposedOutputPins(XmlNode entityNode, EntityData entity)
        {
            var exposedOutputPins = (XmlNodeList) entityNode.SelectNodes("default:ExposedOutputPin", m_namespaceManager);
            foreach (XmlNode exposedOutputPinNode in exposedOutputPins)
            {
                entity.AddExposedOutputPin(DeserializeExposedPin(exposedOutputPinNode));
            }
        }

        /// <summary>
        /// Deserializes an exposed pin node into an expose pin object.
        /// </summary>
        /// <param name="exposedPinNode">Node representing an exposed pin.</param>
        /// <returns>Exposed pin information.</returns>
        private PinInfo DeserializeExposedPin(XmlNode exposedPinNode)
        {
            G2Debug.Assert(exposedPinNode.Name == "ExposedInputPin" || exposedPinNode.Name == "ExposedOutputPin");
            string name = exposedPinNode.Attributes.GetNamedItem("Name").Value;
            string displayName = name;
            if (exposedPinNode.Attributes.GetNamedItem("DisplayName") != null)
            {
                displayName = exposedPinNode.Attributes.GetNamedItem("DisplayName").Value;
            }

            ResourceID type = new ResourceID(exposedPinNode.Attributes.GetNamedItem("Type").Value);
            string helpText = exposedPinNode.Attributes.GetNamedItem("HelpText").Value;
            return new PinInfo(name, displayName, type, helpText);
        }

        #endregion

        #region Exposed Property Deserialization

        private void DeserializeExposedProperties(XmlNode entityNode, EntityData entity)
        {
            var exposedPropertyNodes = (XmlNodeList) entityNode.SelectNodes("default:ExposedProperty", m_namespaceManager);
            foreach (XmlNode exposedPropertyNode in exposedPropertyNodes)
            {
                DeserializeExposedProperty(exposedPropertyNode, entity);
            }
        }

        /// <summary>
        /// Deserializes an expose property node and attaches to the specified entity.
        /// </summary>
        /// <param name="exposedPropertyNode">The exposed property node containing the exposed property data.</param>
        /// <param name="entity">The EntityData to attach the exposed property to.</param>
        private void DeserializeExposedProperty(XmlNode exposedPropertyNode, EntityData entity)
        {
            G2Debug.Assert(exposedPropertyNode.Name == "ExposedProperty");
            string name = exposedPropertyNode.Attributes.GetNamedItem("Name").Value;
            string displayName = exposedPropertyNode.Attributes.GetNamedItem("DisplayName").Value;
            string helpText = exposedPropertyNode.Attributes.GetNamedItem("HelpText").Value;
            entity.AddExposedProperty(new ExposedPropertyInfo(name, displayName, helpText));
        }

        #endregion

        #region Property Alias Deserialization

        private void DeserializePropertyAliases(XmlNode EntityNode, EntityData EntityData)
        {
            var propertyAliasNodes = (XmlNodeList) EntityNode.SelectNodes("default:PropertyAlias", m_namespaceManager);
            foreach (XmlNode propertyAliasNode in propertyAliasNodes)
            {
                DeserializePropertyAlias(propertyAliasNode, EntityData);
            }
        }

        /// <summary>
        /// Deserializes an property alias node and attaches to the specified entity.
        /// </summary>
        /// <param name="propertiesAliasNode">The property alias node containing the alias.</param>
        /// <param name="entity">The EntityData to attach the property alias to.</param>
        private void DeserializePropertyAlias(XmlNode propertiesAliasNode, EntityData entity)
        {
            G2Debug.Assert(propertiesAliasNode.Name == "PropertyAlias");
            var exposedPropertyName = propertiesAliasNode.Attributes.GetNamedItem("ExposedPropertyName").Value;
            var aliasEntityId = propertiesAliasNode.Attributes.GetNamedItem("EntityID").Value;
            var aliasPropertyName = propertiesAliasNode.Attributes.GetNamedItem("PropertyName").Value;
            entity.AddPropertyAlias(exposedPropertyName, new PropertyReferenceData(new EntityID(aliasEntityId), aliasPropertyName));
        }
        #endregion

        #region Exposed Entity Deserialization

        private void DeserializeExposedEntities(XmlNode entityNode, EntityData entity)
        {
            var exposedEntityNodes = (XmlNodeList) entityNode.SelectNodes("default:ExposedEntity", m_namespaceManager);
            foreach (XmlNode exposedEntityNode in exposedEntityNodes)
            {
                DeserializeExposedEntity(exposedEntityNode, entity);
            }
        }

        /// <summary>
        /// Helper method which adds exposed entities to an entities data storage
        /// from the XML storage.
        /// </summary>
        /// <param name="exposedEntityNode">xml node containing the exposed entity object.</param>
        /// <param name="entity">entity data storage.  Will be modified.</param>
        private void DeserializeExposedEntity(XmlNode exposedEntityNode, EntityData entity)
        {
            G2Debug.Assert(exposedEntityNode.Name == "ExposedEntity");

            var name = exposedEntityNode.Attributes.GetNamedItem("Name").Value;
            var displayName = name;
            if (exposedEntityNode.Attributes.GetNamedItem("DisplayName") != null)
            {
                displayName = exposedEntityNode.Attributes.GetNamedItem("DisplayName").Value;
            }

            var upheldContract = exposedEntityNode.Attributes.GetNamedItem("UpheldContract").Value;
            var helpText = exposedEntityNode.Attributes.GetNamedItem("HelpText").Value;
            entity.AddExposedEntity(name, displayName, upheldContract, helpText);
            var exposedReference = exposedEntityNode.InnerText;
            var converter = TypeConverters.GetTypeConverter(typeof (EntityReference));
            var value = converter.ConvertFromString(null, Culture.NeutralCulture, exposedReference);
            var entityReference = (EntityReference) value;
            entity.SetExposedEntity(name, entityReference);
        }

        #endregion
        #region Exposed Interface Deserialization

        private void DeserializeExposedInterfaces(XmlNode entityNode, EntityData entity)
        {
            var exposedInterfaceNodes = (XmlNodeList) entityNode.SelectNodes("default:ExposedInterface", m_namespaceManager);
            foreach (XmlNode exposedInterfaceNode in exposedInterfaceNodes)
            {
                DeserializeExposedInterface(exposedInterfaceNode, entity);
            }
        }

        /// <summary>
        /// Helper method which adds exposed interfaces to an entities data storage
        /// from the XML storage.
        /// </summary>
        /// <param name="exposedInterfaceNode">xml node containing the exposed interface object.</param>
        /// <param name="entity">entity data storage.  Will be modified.</param>
        private void DeserializeExposedInterface(XmlNode exposedInterfaceNode, EntityData entity)
        {
            G2Debug.Assert(exposedInterfaceNode.Name == "ExposedInterface");

            var name = exposedInterfaceNode.Attributes.GetNamedItem("Interface").Value;
            var exposedReference = exposedInterfaceNode.InnerText;
            var converter = TypeConverters.GetTypeConverter(typeof (EntityReference));
            var value = converter.ConvertFromString(null, Culture.NeutralCulture, exposedReference);
            var entityReference = (EntityReference) value;
            entity.AddExposedInterface(name, entityReference);
        }

        #endregion

        /// <summary>
        /// Deserializes all the property values in the node, and adds them to the Entity.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">Entity that will have property values attached to it.</param>
        private void DeserializePropertyValues(XmlNode entityNode, EntityData entity)
        {
            var propertyNodes = (XmlNodeList) entityNode.SelectNodes(SELECT_PROPERTIES, m_namespaceManager);
            foreach (XmlNode propertyNode in propertyNodes)
            {
                var name = propertyNode.Attributes.GetNamedItem("Name").Value;
                var typeName = propertyNode.Attributes.GetNamedItem("Type").Value;
                var valueText = propertyNode.InnerText;
                var value = CreateValue(typeName, valueText);
                entity.SetPropertyValue(name, value);
            }
        }

        /// <summary>
        /// Creates a value from the string name and value of the property.
        /// </summary>
        /// <param name="typeName">Name of the type that should be converted to.</param>
        /// <param name="valueText">String representing the value.</param>
        /// <returns>Value as the proper type, else a TypeLoadException is thrown.</returns>
        private static object CreateValue(string typeName, string valueText)
        {
            var type = GetTypeFromName(typeName);
            if (type == null)
            {
                throw new TypeLoadException(string.Format("The type '{0}' could not be found", typeName));
            }
            TypeConverter converter = TypeConverters.GetTypeConverter(type);
            return converter.ConvertFromString(null, Culture.NeutralCulture, valueText);
        }

        /// <summary>
        /// Create a Property override from xml node.
        /// </summary>
        /// <param name="node"> node to be parsed.</param>
        /// <returns></returns>
        private static PropertyOverride CreatePropertyOverride(XmlNode node)
        {
            var entityId = node.Attributes.GetNamedItem("Entity").Value;
            var name = node.Attributes.GetNamedItem("Name").Value;
            var typeName = node.Attributes.GetNamedItem("Type").Value;
            var ValueText = node.InnerText;
            object value = CreateValue(typeName, ValueText);
            PropertyOverride o = new PropertyOverride(entityId, name, value);
            return o;
        }

        /// <summary>
        /// Create an Entity delete override from XML node.
        /// </summary>
        /// <param name="node"> node to be parsed.</param>
        /// <returns></returns>
        private static EntityID CreateOverrideDelete(XmlNode node)
        {
            var entityId = node.Attributes.GetNamedItem("Entity").Value;
            return new EntityID(entityId);
        }

        /// <summary>
        /// Deserializes all the extra data values in the node, and adds them to the EntityData.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">EntityData that will have property values attached to it.</param>
        private void DeserializeExtraData(XmlNode entityNode, EntityData entity)
        {
            var extraDataNodes = (XmlNodeList) entityNode.SelectNodes("default:ExtraDataElement", m_namespaceManager);
            foreach (XmlNode extraDataNode in extraDataNodes)
            {
                string key = extraDataNode.Attributes.GetNamedItem("Key").Value;
                string typeName = extraDataNode.Attributes.GetNamedItem("Type").Value;
                string valueText = extraDataNode.InnerText;
                object value = DeserializeValue(typeName, valueText);
                entity.SetExtraData(key, value);
            }
        }

        /// <summary>
        /// Deserializes all the attribute overrides in the node, and adds them to the EntityData.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">EntityData that will have attribute overrides attached to it.</param>
        private void DeserializeAttributeOverrides(XmlNode entityNode, EntityData entity)
        {
            var nodes = entityNode.SelectNodes("default:AttributeOverride", m_namespaceManager);
            foreach (XmlNode node in nodes)
            {
                string key = node.Attributes.GetNamedItem("Name").Value;
                string valueText = node.Attributes.GetNamedItem("Value").Value;
                entity.AttributeOverrides.Add(key, valueText);
            }
        }
        
        #region Type Converter Retrieval Helpers

        /// <summary>
        /// The Scene-file does not contain the full name of the generic types, therefore we are required to
        /// pass in the fully qualified types.
        /// </summary>
        /// <param name="typeName">Type name for generic type being re-constructed.</param>
        /// <returns>returns true if the string seems to represent a C# generic type.</returns>
        private static bool IsGenericTypeName(string typeName)
        {
            return typeName.IndexOf('`') != -1 && typeName.IndexOf('[') != -1;
        }

        /// <summary>
        /// The Scene-file does not contain the full name of the generic types, therefore we are required to
        /// pass in the fully qualified types.
        /// </summary>
        /// <param name="genericTypeName">Type name for generic type being re-constructed.</param>
        /// <returns>returns the full type name for the generic type being passed in.</returns>
        private static string MapGenericTypeName(string genericTypeName)
        {
            // get substring to parse contained types
            int from = genericTypeName.IndexOf('[') + 1;
            int to = genericTypeName.IndexOf(']');
            string containedTypes = genericTypeName.Substring(from, to - from);

            // rebuild the type string by adding in the full names of the types
            var builder = new StringBuilder();
            foreach( string typeName in containedTypes.Split(new char[] { ',' }) )
            {
                Type containedType = GetTypeFromName(typeName.Trim());
                if (containedType != null)
                {
                    builder.AppendFormat("[{0}],", containedType.AssemblyQualifiedName);
                }
            }
            if (builder.Length > 0)
            {
                builder.Length -= 1;  // remove last comma
            }

            return genericTypeName.Substring(0, from) + builder + "]";
        }

        // Added to move towards an AssemblyMap-like structure for dynamically loaded types
        private static readonly Dictionary<string, Type> m_typeMap = new Dictionary<string, Type>();

        /// <summary>
        /// We need to be able to convert types written using the full name of the type back to a real type
        /// value.  
        /// </summary>
        /// <remarks>
        /// NOTE: types already found are taken from the type-map.  Otherwise we loop over all the currently
        ///       loaded assemblies and look for a type with exactly the type name, and remember it in the type-map.
        /// </remarks>
        /// <param name="fullTypeName">Full type name of the of to find.</param>
        /// <returns>Type of the object, may return null if the type is not found.</returns>
        private static Type GetTypeFromName(string fullTypeName)
        {
            if (IsGenericTypeName(fullTypeName))
            {
                fullTypeName = MapGenericTypeName(fullTypeName);
            }
            lock(m_typeMap)
            {
                Type type;
                if (m_typeMap.TryGetValue(fullTypeName, out type))
                {
                    return type;
                }

                foreach (var currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = currentAssembly.GetType(fullTypeName);
                    if (type != null)
                    {
                        m_typeMap.Add(fullTypeName, type);
                        return type;
                    }
                }
            }

            TraceSink.TraceWarning("Editor", "Unknown type found in EntityDataXMLReader.GetTypeFromName() '{0}'", fullTypeName);

            return null;
        }

        /// <summary>
        /// Deserialize a value which was just read from the file.
        /// </summary>
        /// <remarks>
        /// All entities and other similar classes serialize properties as a string name and string value pairs.
        /// Property editors and other classes take C# types and value as primitive data types that do not
        /// expose any built-in serialization methods, like 'ToString'.  This method finds the string to C# type
        /// converter for the type being deserialized.
        /// </remarks>
        /// <param name="typeName">The C# type name of the value we are deserializing.</param>
        /// <param name="valueText">The string representing the entity/property value.</param>
        /// <returns>The deserialized value.</returns>
        private object DeserializeValue(string typeName, string valueText)
        {
            var type = GetTypeFromName(typeName);
            if (type == null)
            {
                throw new SerializationException(string.Format("couldn't retrieve type for '{0}'", typeName));
            }

            var converter = TypeConverters.GetTypeConverter(type);

            return converter.ConvertFromString(null, Culture.NeutralCulture, valueText);
        }
        #endregion

        #region Pin-Connection Deserialization

        /// <summary>
        /// Deserializes all the pin-connections in the node, and add them to the Entity.
        /// </summary>
        /// <param name="entityNode">Node representing the entity.</param>
        /// <param name="entity">Entity that will have pin connections attached to it.</param>
        private void DeserializeConnections(XmlNode entityNode, EntityData entity)
        {
            var pinConnections = (XmlNodeList) entityNode.SelectNodes("default:PinConnection", m_namespaceManager);
            var map = new Dictionary<string, PinConnectionData>();  // check for duplicates...
            foreach (XmlNode node in pinConnections)
            {
                string FromEntity = node.Attributes.GetNamedItem("FromEntity").Value;
                string ToEntity = node.Attributes.GetNamedItem("ToEntity").Value;
                string FromPin = node.Attributes.GetNamedItem("FromPin").Value;
                string ToPin = node.Attributes.GetNamedItem("ToPin").Value;
                var pinConnection = new PinConnectionData(new EntityID(FromEntity), FromPin, new EntityID(ToEntity), ToPin);
                var key = string.Format("{0}, {1}, {2}, {3}", FromEntity, FromPin, ToEntity, ToPin);
                if (map.ContainsKey(key))
                {
                    TraceSink.TraceError("Duplicate pin-connection found {0}, {1}, {2}, {3}", FromEntity, FromPin, ToEntity, ToPin);
                    continue;
                }
                map.Add(key, pinConnection);
            }

            foreach (var keyValuePair in map)
            {
                entity.AddPinConnection(keyValuePair.Value);
            }
        }

        #endregion

        #endregion
    }
}
