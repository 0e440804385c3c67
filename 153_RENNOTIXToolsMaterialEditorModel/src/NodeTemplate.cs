/*
 * Loads shader-graph node templates from the assembly resource nodelist.xml and keeps them in a
 * name-keyed lookup. NodeTemplateCollection is a lazily created singleton whose private
 * constructor reads the document with an XmlNodeReader. Each Node element supplies the name,
 * category, colour and instancing flags, and its single typed child selects the eNODETYPE.
 * ParseTemplate then fills the template's connector lists and shader programs from that child's
 * sections. NodeTemplate and its nested Connector, Program, Binder, Attribute and GUI_Rollup
 * classes are serializable records whose values are mostly fixed at construction. Callers fetch
 * templates by name and resolve connectors by kind and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    public sealed class NodeTemplate
    {
        #region Enums

        /// <summary>
        /// Of these values, the nodelist loader below assigns only VS_INPUT, PS_OUTPUT, HLSL,
        /// SAMPLER, TEXTURE, TRANSFORM2D, SUBROUTINE_START, SUBROUTINE_END and UNKNOWN, and any
        /// unrecognised typed element name maps to UNKNOWN.
        /// </summary>
        public enum eNODETYPE
        {
            HLSL,
            VS_INPUT,
            VS_OUTPUT,
            PS_INPUT,
            PS_OUTPUT,
            SAMPLER,
            TEXTURE,
            TRANSFORM2D,
            SUBROUTINE_START,
            SUBROUTINE_END,
            UNKNOWN,
            COMPOSITE,
            topNode,
            PostProcess,
            PostProcessProgram,
            Symbol,
            TYPE_Default,
            TYPE_SubroutineCall
        }

        #endregion

        #region Types

        /// <summary>
        /// One pin of a node template, with its data type, default value, numeric range and editor
        /// hints; Owner points back to the template whose connector list holds it.
        /// </summary>
        [Serializable]
        public sealed class Connector
        {
            private readonly string unit;
            private readonly string space;
            private readonly string minValue;
            private readonly string maxValue;

            /// <summary>
            /// Every string starts empty rather than null, so the ?? fallbacks in Unit, MinValue
            /// and MaxValue never apply to a connector built this way.
            /// </summary>
            public Connector()
            {
                Owner = null;
                Name = string.Empty;
                Type = string.Empty;
                DefaultValue = string.Empty;
                unit = string.Empty;
                space = string.Empty;
                minValue = string.Empty;
                maxValue = string.Empty;
                Description = string.Empty;
                View = string.Empty;
                PossibleValues = new List<string>();
            }

            /// <summary>
            /// Values are stored as given, including nulls, which the Unit, MinValue and MaxValue
            /// getters later replace with defaults; possibleValues may be null, as the Inputs
            /// parser passes when the attribute is absent.
            /// </summary>
            public Connector(NodeTemplate owner, string name, string type, string defaultValue, string unit, string minValue, string maxValue, string description, string view, List<string> possibleValues)
            {
                Owner = owner;
                Name = name;
                Type = type;
                DefaultValue = defaultValue;
                this.unit = unit;
                space = string.Empty;
                this.minValue = minValue;
                this.maxValue = maxValue;
                Description = description;
                View = view;
                PossibleValues = possibleValues;
            }

            #region Properties

            public NodeTemplate Owner { get; private set; }
            public string Name { get; set; }
            public string Type { get; private set; }
            public string DefaultValue { get; private set; }

            /// <summary>
            /// Falls back to "float" only for null; an empty string, which expose and reference
            /// pins receive, is returned unchanged.
            /// </summary>
            public string Unit
            {
                get { return unit ?? "float"; }
            }

            public List<string> PossibleValues { get; private set; }

            public string Space
            {
                get { return space ?? "View"; }
            }

            /// <summary>
            /// A null stored minimum is derived from the unit: an input parsed without MinValue and
            /// with unit "float" reports "-INF", while any other unit yields null.
            /// </summary>
            public string MinValue
            {
                get { return minValue ?? GetMinValueFromUnit(unit); }
            }

            /// <summary>
            /// Mirrors MinValue: a float input without MaxValue reports "INF", and other units give
            /// null.
            /// </summary>
            public string MaxValue
            {
                get { return maxValue ?? GetMaxValueFromUnit(unit); }
            }

            public string Description { get; private set; }
            public string View { get; private set; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// The match is case-sensitive, which is why the Inputs and Outputs parsers lowercase
            /// Unit first, so "Float" in the XML still reaches the "float" case.
            /// </summary>
            private static string GetMinValueFromUnit(string unit)
            {
                switch (unit)
                {
                    case "float":
                        return "-INF";
                }

                return null;
            }

            private static string GetMaxValueFromUnit(string unit)
            {
                switch (unit)
                {
                    case "float":
                        return "INF";
                }

                return null;
            }

            #endregion Methods
        }

        [Serializable]
        public sealed class Connectors : List<Connector>
        {
        }

        [Serializable]
        public sealed class Program
        {
            private readonly string platform;

            public Program()
            {
                platform = string.Empty;
                ProgramPath = string.Empty;
            }

            /// <summary>
            /// Either argument may be null, because the Programs parser passes the Platform and
            /// File attributes straight through.
            /// </summary>
            public Program(string platform, string file)
            {
                this.platform = platform;
                ProgramPath = file;
            }

            #region Properties

            public string ProgramPath { get; private set; }

            #endregion Properties
        }

        [Serializable]
        public sealed class Programs : List<Program>
        {
        }

        /// <summary>
        /// Describes a binder by name, path and class; ParseBinders builds one for each child of a
        /// Binders element.
        /// </summary>
        [Serializable]
        public sealed class Binder
        {
            private string name;
            private string path;
            private string binderClass;

            public Binder()
            {
                name = string.Empty;
                path = string.Empty;
                binderClass = string.Empty;
            }

            public Binder(string name, string path, string binderClass)
            {
                this.name = name;
                this.path = path;
                this.binderClass = binderClass;
            }

            #region Properties

            public string BinderName
            {
                get { return name; }
                private set { name = value; }
            }

            public string BinderPath
            {
                get { return path; }
                private set { path = value; }
            }

            public string BinderClass
            {
                get { return binderClass; }
                private set { binderClass = value; }
            }

            #endregion Properties
        }

        [Serializable]
        public sealed class Binders : List<Binder>
        {
        }

        /// <summary>
        /// Editor attribute read from an MCD section, with an optional list of allowed values.
        /// </summary>
        [Serializable]
        public sealed class Attribute
        {
            public Attribute()
            {
                Name = string.Empty;
                Class = string.Empty;
                Value = string.Empty;
                Type = string.Empty;
                Precision = string.Empty;
                PossibleAttributeValues = new PossibleValues();
            }

            /// <summary>
            /// Only type and precision are normalised from null to empty; name, class and value
            /// keep whatever the reader returned, so a missing XML attribute leaves them null.
            /// PossibleAttributeValues starts empty, and ParseMCD replaces it afterwards.
            /// </summary>
            public Attribute(string sname, string sclass, string svalue, string stype, string sprecision)
            {
                Name = sname;
                Class = sclass;
                Value = svalue;
                if (stype == null)
                {
                    stype = string.Empty;
                }
                Type = stype;
                if (sprecision == null)
                {
                    sprecision = string.Empty;
                }
                Precision = sprecision;
                PossibleAttributeValues = new PossibleValues();
            }

            public string Name { get; private set; }

            public string Class { get; private set; }

            public string Value { get; private set; }

            public string Type { get; private set; }

            public string Precision { get; private set; }
            public PossibleValues PossibleAttributeValues { get; set; }

            [Serializable]
            public sealed class PossibleValues : List<string>
            {
            }
        }

        [Serializable]
        public sealed class Attributes : List<Attribute>
        {
        }

        /// <summary>
        /// Links an attribute name to a rollup class and title, as read from one GuiRollups entry
        /// by ParseMCD.
        /// </summary>
        [Serializable]
        public sealed class GUI_Rollup
        {
            public GUI_Rollup()
            {
                Class = string.Empty;
                Title = string.Empty;
                AttributeName = string.Empty;
            }

            public GUI_Rollup(string sclass, string stitle, string sattrname)
            {
                Class = sclass;
                Title = stitle;
                AttributeName = sattrname;
            }

            public string Class { get; private set; }
            public string Title { get; private set; }
            public string AttributeName { get; private set; }
        }

        [Serializable]
        public sealed class GUI_Rollups : List<GUI_Rollup>
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Category and PackAs null and ExposedInEditor false, unlike the loader's
        /// constructor below; all collections start empty so callers can add to them without null
        /// checks.
        /// </summary>
        public NodeTemplate()
        {
            Name = string.Empty;
            InputConnectors = new Connectors();
            OutputConnectors = new Connectors();
            ExposeConnectors = new Connectors();
            ReferenceConnectors = new Connectors();
            ShaderPrograms = new Programs();
            NodeType = eNODETYPE.UNKNOWN;
            BinderList = new Binders();
            AttributeList = new Attributes();
            GUIRollups = new GUI_Rollups();
            ExposedInEditor = false;
            Description = string.Empty;
            SourceResourceID = new ResourceID();
            GUIColor = new Color();
        }

        /// <summary>
        /// Used by the nodelist loader. Collections start empty and ParseTemplate fills them
        /// afterwards. GUIColor is then overwritten from the Color attribute or from a default
        /// based on the node type.
        /// </summary>
        public NodeTemplate(ResourceID sourceResourceID, string sName, eNODETYPE nodetype, string category, string description)
        {
            Name = sName;
            InputConnectors = new Connectors();
            OutputConnectors = new Connectors();
            ExposeConnectors = new Connectors();
            ReferenceConnectors = new Connectors();
            ShaderPrograms = new Programs();
            NodeType = nodetype;
            Category = category;
            BinderList = new Binders();
            AttributeList = new Attributes();
            GUIRollups = new GUI_Rollups();
            ExposedInEditor = true;
            Description = description;
            SourceResourceID = sourceResourceID;
            GUIColor = new Color();
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public ResourceID SourceResourceID { get; private set; }

        public eNODETYPE NodeType { get; private set; }

        public string Category { get; private set; }

        /// <summary>
        /// Programs are kept in the order they are added, and duplicates are not filtered.
        /// </summary>
        public void AddProgram(Program program)
        {
            ShaderPrograms.Add(program);
        }

        public Programs ShaderPrograms { get; private set; }

        public Binders BinderList
        {
            get;
            set;
        }

        public Attributes AttributeList
        {
            get;
            set;
        }

        public GUI_Rollups GUIRollups
        {
            get;
            set;
        }

        /// <summary>
        /// Plain fields that the loader sets from the DisableInstancing and NeedInstanceId
        /// attributes; they stay false when the attribute is absent.
        /// </summary>
        public bool DisableInstancing;
        public bool NeedInstanceId;

        /// <summary>
        /// Set true by the loader's constructor and false by the default one; code outside this
        /// class can assign it but not read it.
        /// </summary>
        public bool ExposedInEditor { private get; set; }

        /// <summary>
        /// Filled only for Texture nodes, from the typed element's PackAs attribute; it stays null
        /// for every other type.
        /// </summary>
        public string PackAs { get; set; }

        public string Description { get; private set; }

        /// <summary>
        /// Four separate pin lists, each filled by ParseTemplate from its own section: Inputs,
        /// Outputs, ExposePins and ReferencePins.
        /// </summary>
        public Connectors InputConnectors { get; private set; }
        public Connectors OutputConnectors { get; private set; }
        public Connectors ExposeConnectors { get; private set; }
        public Connectors ReferenceConnectors { get; private set; }

        public Color GUIColor { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the first connector whose name matches by ordinal string equality, or null when
        /// none does; a later connector with the same name is never returned.
        /// </summary>
        public Connector GetInputConnectorFromName(string name)
        {
            return InputConnectors.FirstOrDefault(inputConnector => inputConnector.Name == name);
        }

        public Connector GetOutputConnectorFromName(string name)
        {
            return OutputConnectors.FirstOrDefault(outputConnector => outputConnector.Name == name);
        }

        public Connector GetExposeConnectorFromName(string name)
        {
            return ExposeConnectors.FirstOrDefault(exposeConnector => exposeConnector.Name == name);
        }

        public Connector GetReferenceConnectorFromName(string name)
        {
            return ReferenceConnectors.FirstOrDefault(referenceConnector => referenceConnector.Name == name);
        }

        /// <summary>
        /// Dispatches to the list for the requested kind; a kind outside the four handled cases
        /// returns null, just like a missing name, so callers cannot tell the two apart.
        /// </summary>
        public Connector GetConnectorFromName(IConnector.Type type, string name)
        {
            switch (type)
            {
                case IConnector.Type.Input:
                    return GetInputConnectorFromName(name);

                case IConnector.Type.Output:
                    return GetOutputConnectorFromName(name);

                case IConnector.Type.Expose:
                    return GetExposeConnectorFromName(name);

                case IConnector.Type.Reference:
                    return GetReferenceConnectorFromName(name);
            }

            return null;
        }

        #endregion Methods
    }

    /// <summary>
    /// Process-wide registry of templates keyed by node name, filled once from nodelist.xml when
    /// Instance is first read.
    /// </summary>
    public class NodeTemplateCollection
    {
        #region Fields

        /// <summary>
        /// Keyed by the NodeName attribute; Dictionary.Add is used throughout, so a second template
        /// with the same name throws instead of replacing the first.
        /// </summary>
        private Dictionary<string, NodeTemplate> nodeTemplates = new Dictionary<string, NodeTemplate>();
        private ResourceID nodePathID = new ResourceID("assembly:/Shaders/Nodes");
        /// <summary>
        /// Every template loaded from the list records this ID as its SourceResourceID.
        /// </summary>
        private ResourceID nodeListPathID = new ResourceID(@"assembly:/Shaders/Nodes/nodelist.xml");

        #endregion Fields

        #region Singleton Instance

        private static object lockObj = new object();
        private static NodeTemplateCollection instance = null;

        /// <summary>
        /// The whole check-and-create runs under lockObj, so concurrent first readers build the
        /// collection only once; because the constructor runs inside the lock, other callers wait
        /// while the XML is parsed.
        /// </summary>
        public static NodeTemplateCollection Instance
        {
            get
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new NodeTemplateCollection();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Drops the cached collection; the next Instance read builds a new one by reading
        /// nodelist.xml again, while references already handed out keep the old data.
        /// </summary>
        public static void ClearInstance()
        {
            instance = null;
        }

        #endregion Singleton Instance

        #region Constructors

        /// <summary>
        /// Any exception during loading, such as malformed XML, an unexpected root element or a
        /// duplicate NodeName, is caught at the end and shown in a message box. Templates added
        /// before the failure remain, and later nodes are not loaded.
        /// </summary>
        private NodeTemplateCollection()
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreComments = true;

            // Loading proceeds only when the resource ID reports an "xml" extension; otherwise the
            // collection is left empty.
            if (nodeListPathID.Extension != "xml")
                return;

            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, loading the document does not fetch external DTDs or entities
                // referenced from nodelist.xml.
                xmlDoc.XmlResolver = null;
                using (var stream = Singleton<ResourceDatabase>.Instance.LoadResource(nodeListPathID, 100))
                {
                    // A missing resource leaves the collection empty, and no message is shown.
                    if (stream == null)
                        return;

                    xmlDoc.Load(stream);
                }
                {
                    var xmlReader = new XmlNodeReader(xmlDoc);

                    // MoveToContent skips the XML declaration; ReadStartElement then throws if the
                    // root is not Nodes, and the catch below reports that.
                    xmlReader.MoveToContent();
                    xmlReader.ReadStartElement("Nodes");
                    while (xmlReader.IsStartElement())
                    {
                        // Node-level attributes must be read here, while the reader is still on
                        // the Node element; after ReadStartElement it sits on the typed child.
                        string sNodeName = xmlReader.GetAttribute("NodeName");
                        string category = xmlReader.GetAttribute("Category");
                        string color = xmlReader.GetAttribute("Color");
                        string disableInstancing = xmlReader.GetAttribute("DisableInstancing");
                        string needInstanceId = xmlReader.GetAttribute("NeedInstanceId");
                        xmlReader.ReadStartElement("Node");
                        // Description comes from the typed child element, for example <HLSL
                        // Description="...">, not from Node.
                        var description = xmlReader.GetAttribute("Description");
                        // Only a missing Category becomes "Uncategorized"; an empty Category
                        // attribute stays empty.
                        if (category == null)
                        {
                            category = "Uncategorized";
                        }
                        NodeTemplate nodeTemplate;
                        // The typed child's element name selects the node type; an unrecognised
                        // name such as <Foo> gives UNKNOWN and replaces the description with
                        // "Unknown type".
                        switch (xmlReader.Name)
                        {
                            case "VSInput":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.VS_INPUT, category, description);
                                break;

                            case "PSOutput":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.PS_OUTPUT, category, description);
                                break;

                            case "HLSL":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.HLSL, category, description);
                                break;

                            case "Sampler":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.SAMPLER, category, description);
                                break;

                            case "Texture":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.TEXTURE, category, description);
                                // PackAs is read only for textures, from the typed element while
                                // the reader is still on it.
                                nodeTemplate.PackAs = xmlReader.GetAttribute("PackAs");
                                break;

                            case "Transform2D":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.TRANSFORM2D, category, description);
                                break;

                            case "SubroutineStart":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.SUBROUTINE_START, category, description);
                                break;

                            case "SubroutineEnd":
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.SUBROUTINE_END, category, description);
                                break;

                            default:
                                nodeTemplate = new NodeTemplate(nodeListPathID, sNodeName, NodeTemplate.eNODETYPE.UNKNOWN, category, "Unknown type");
                                break;
                        }
                        // Any value other than exactly "0" turns the flag on, so "1" and "true"
                        // both give true; an absent attribute leaves it false.
                        if (disableInstancing != null)
                            nodeTemplate.DisableInstancing = (disableInstancing != "0");

                        if (needInstanceId != null)
                            nodeTemplate.NeedInstanceId = (needInstanceId != "0");

                        if (color != null)
                        {
                            // ColorTranslator.FromHtml accepts forms such as "#FF8000" or a known
                            // colour name; a value it cannot parse throws into the outer catch and
                            // ends the load.
                            nodeTemplate.GUIColor = ColorTranslator.FromHtml(color);
                        }
                        else
                        {
                            // Types that have no case here, such as UNKNOWN, keep the new Color()
                            // set by the constructor.
                            switch (nodeTemplate.NodeType)
                            {
                                case NodeTemplate.eNODETYPE.HLSL:
                                case NodeTemplate.eNODETYPE.TRANSFORM2D:
                                    nodeTemplate.GUIColor = Color.White;
                                    break;

                                case NodeTemplate.eNODETYPE.SAMPLER:
                                    nodeTemplate.GUIColor = Color.LightBlue;
                                    break;

                                case NodeTemplate.eNODETYPE.TEXTURE:
                                    nodeTemplate.GUIColor = Color.Yellow;
                                    break;

                                case NodeTemplate.eNODETYPE.SUBROUTINE_START:
                                case NodeTemplate.eNODETYPE.SUBROUTINE_END:
                                    nodeTemplate.GUIColor = Color.LightGreen;
                                    break;

                                case NodeTemplate.eNODETYPE.VS_INPUT:
                                case NodeTemplate.eNODETYPE.VS_OUTPUT:
                                case NodeTemplate.eNODETYPE.PS_INPUT:
                                case NodeTemplate.eNODETYPE.PS_OUTPUT:
                                    nodeTemplate.GUIColor = Color.Yellow;
                                    break;
                            }
                        }

                        // Enters the typed element. Its children are parsed, then end elements
                        // close the typed element (unless it was self-closing) and then Node.
                        bool typedElementIsEmpty = xmlReader.IsEmptyElement;
                        // IsEmptyElement had to be read above, because this call moves the reader
                        // off the typed element.
                        xmlReader.ReadStartElement(xmlReader.Name);
                        ParseTemplate(xmlReader, nodeTemplate);
                        // Added only after its sections are parsed; a null or duplicate NodeName
                        // throws here and stops the remaining nodes from loading.
                        nodeTemplates.Add(sNodeName, nodeTemplate);
                        if (!typedElementIsEmpty)
                            xmlReader.ReadEndElement();
                        xmlReader.ReadEndElement();
                    }
                }
            }
			catch (Exception ex)
            {
                // Shown on the calling thread inside the Instance lock, so that first Instance
                // read blocks until the message box is dismissed.
                System.Windows.Forms.MessageBox.Show("Error reading nodelist.xml: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returns null for an unknown name; a null name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public NodeTemplate GetNodeTemplate(string sNodeName)
        {
            if (!nodeTemplates.TryGetValue(sNodeName, out NodeTemplate valueFound))
                return null;

            return valueFound;
        }

        /// <summary>
        /// Keyed by template.Name; adding a name already present, including one loaded from
        /// nodelist.xml, throws ArgumentException.
        /// </summary>
        public void AddNodeTemplate(NodeTemplate template)
        {
            nodeTemplates.Add(template.Name, template);
        }

        /// <summary>
        /// Returns the live dictionary itself, so additions or removals made through it change what
        /// GetNodeTemplate finds.
        /// </summary>
        public Dictionary<string, NodeTemplate> NodeTemplates
        {
            get { return nodeTemplates; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Consumes the children of a typed element until its end tag. Each recognised section is
        /// entered, its entries are read, and its end tag is consumed, which leaves the reader on
        /// the next sibling; any other element is skipped whole. Sections may come in any order and
        /// may repeat, each repetition appending to the same list. The typed element's own end tag
        /// is left for the constructor to read.
        /// </summary>
        private void ParseTemplate(XmlNodeReader xmlReader, NodeTemplate nodeTemplate)
        {
            while (xmlReader.IsStartElement())
            {
                switch (xmlReader.Name)
                {
                    #region Inputs

                    case "Inputs":
                        xmlReader.ReadStartElement("Inputs");
                        // Each entry's attributes are read while the reader is on it, and then
                        // Read() steps to the next sibling. This expects entries to be empty
                        // elements such as <Input Name="uv" Type="float2"/>, because Read on an
                        // element with children moves into them.
                        while (xmlReader.IsStartElement())
                        {
                            var name = xmlReader.GetAttribute("Name");
                            var type = xmlReader.GetAttribute("Type");
                            var value = xmlReader.GetAttribute("Value");
                            // Inputs turn a missing Value into an empty string; the Outputs branch
                            // below keeps null.
                            if (value == null)
                                value = "";
                            var unit = xmlReader.GetAttribute("Unit");
                            if (unit == null)
                                unit = "float";
                            // Lowercased because GetMinValueFromUnit and GetMaxValueFromUnit match
                            // "float" exactly; this way any casing in the XML is recognised.
                            unit = unit.ToLower();
                            var minValue = xmlReader.GetAttribute("MinValue");
                            var maxValue = xmlReader.GetAttribute("MaxValue");
                            var description = xmlReader.GetAttribute("Description");
                            var view = xmlReader.GetAttribute("View");
                            if (view == null)
                                view = "basic";
                            // View defaults to "basic" and is lowercased, so "Advanced" is stored
                            // as "advanced".
                            view = view.ToLower();
                            string dataPossibleValues = xmlReader.GetAttribute("PossibleValues");
                            List<string> possibleValues = null;
                            // Split keeps empty pieces: "Low;Medium;High" gives three entries,
                            // "A;;B" gives three with an empty middle one, and a trailing ";" adds
                            // an empty last entry. Without the attribute, the list stays null.
                            if (dataPossibleValues != null)
                                possibleValues = new List<string>(dataPossibleValues.Split(';'));
                            nodeTemplate.InputConnectors.Add(new NodeTemplate.Connector(nodeTemplate, name, type, value, unit, minValue, maxValue, description, view, possibleValues));
                            xmlReader.Read();
                        }
                        xmlReader.ReadEndElement();
                        break;

                    #endregion Inputs

                    #region Outputs

                    case "Outputs":
                        xmlReader.ReadStartElement("Outputs");
                        while (xmlReader.IsStartElement())
                        {
                            var name = xmlReader.GetAttribute("Name");
                            var type = xmlReader.GetAttribute("Type");
                            // Unlike inputs, a missing Value stays null here, and every output
                            // gets an empty PossibleValues list.
                            var value = xmlReader.GetAttribute("Value");
                            var unit = xmlReader.GetAttribute("Unit");
                            if (unit == null)
                                unit = "float";
                            unit = unit.ToLower();
                            var minValue = xmlReader.GetAttribute("MinValue");
                            var maxValue = xmlReader.GetAttribute("MaxValue");
                            var description = xmlReader.GetAttribute("Description");
                            var view = xmlReader.GetAttribute("View");
                            if (view == null)
                                view = "basic";
                            view = view.ToLower();
                            nodeTemplate.OutputConnectors.Add(new NodeTemplate.Connector(nodeTemplate, name, type, value, unit, minValue, maxValue, description, view, new List<string>()));
                            xmlReader.Read();
                        }
                        xmlReader.ReadEndElement();
                        break;

                    #endregion Outputs

                    #region Expose Connectors

                    case "ExposePins":
                        xmlReader.ReadStartElement("ExposePins");
                        while (xmlReader.IsStartElement())
                        {
                            var name = xmlReader.GetAttribute("Name");
                            var type = xmlReader.GetAttribute("Type");
                            var description = xmlReader.GetAttribute("Description");
                            if (description == null)
                                description = "";
                            // Expose pins get empty unit and range strings, so their Unit,
                            // MinValue and MaxValue read back as empty rather than "float", "-INF"
                            // or "INF".
                            nodeTemplate.ExposeConnectors.Add(new NodeTemplate.Connector(nodeTemplate, name, type, "", "", "", "", description, "basic", new List<string>()));
                            xmlReader.Read();
                        }
                        xmlReader.ReadEndElement();
                        break;

                    #endregion Expose Connectors

                    #region Reference Connectors

                    case "ReferencePins":
                        xmlReader.ReadStartElement("ReferencePins");
                        while (xmlReader.IsStartElement())
                        {
                            var name = xmlReader.GetAttribute("Name");
                            var type = xmlReader.GetAttribute("Type");
                            var description = xmlReader.GetAttribute("Description");
                            if (description == null)
                                description = "";
                            // Built the same way as expose pins, but added to ReferenceConnectors.
                            nodeTemplate.ReferenceConnectors.Add(new NodeTemplate.Connector(nodeTemplate, name, type, "", "", "", "", description, "basic", new List<string>()));
                            xmlReader.Read();
                        }
                        xmlReader.ReadEndElement();
                        break;

                    #endregion Reference Connectors

                    #region Programs

                    case "Programs":
                        xmlReader.ReadStartElement("Programs");
                        while (xmlReader.IsStartElement())
                        {
                            // Platform and File are passed through as read, so either may be null.
                            var platform = xmlReader.GetAttribute("Platform");
                            var file = xmlReader.GetAttribute("File");
                            var program = new NodeTemplate.Program(platform, file);
                            nodeTemplate.AddProgram(program);
                            xmlReader.Read();
                        }
                        xmlReader.ReadEndElement();
                        break;

                    #endregion

                    default:
                        // Skip moves past the element and all of its children, so unrecognised
                        // sections inside a typed element are ignored.
                        xmlReader.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only when the reader is on a Binders element. It appends one Binder per child, read
        /// from the Name, Path and _class attributes, and then consumes the closing tag. Children
        /// must be empty elements for Read() to reach the next sibling.
        /// </summary>
        private void ParseBinders(XmlNodeReader xmlReader, ref NodeTemplate.Binders binders)
        {
            if (xmlReader.Name == "Binders")
            {
                xmlReader.ReadStartElement("Binders");
                while (xmlReader.IsStartElement())
                {
                    var name = xmlReader.GetAttribute("Name");
                    var path = xmlReader.GetAttribute("Path");
                    var _class = xmlReader.GetAttribute("_class");

                    binders.Add(new NodeTemplate.Binder(name, path, _class));
                    xmlReader.Read();
                }

                xmlReader.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads an MCD element holding an optional Attributes section followed by an optional
        /// GuiRollups section. They must come in that order, because after them ReadEndElement
        /// expects the MCD end tag next.
        /// </summary>
        private void ParseMCD(XmlNodeReader xmlReader, ref NodeTemplate.Attributes attributes, ref NodeTemplate.GUI_Rollups guiRollups)
        {
            if (xmlReader.Name == "MCD")
            {
                xmlReader.ReadStartElement("MCD");

                if (xmlReader.Name == "Attributes")
                {
                    xmlReader.ReadStartElement("Attributes");
                    while (xmlReader.IsStartElement())
                    {
                        var possibleValues = new NodeTemplate.Attribute.PossibleValues();
                        // A PossibleValues element is read before the attribute it belongs to: in
                        // <PossibleValues>...</PossibleValues><Attribute Name="Mode" .../>, the
                        // values are attached to the Mode entry that follows.
                        if (xmlReader.Name == "PossibleValues")
                        {
                            xmlReader.ReadStartElement("PossibleValues");
                            while (xmlReader.IsStartElement())
                            {
                                string possibleName = xmlReader.GetAttribute("Name");
                                // Only an empty Name is filtered out; a missing Name comes back as
                                // null, which is not equal to string.Empty, so it is added.
                                if (possibleName != string.Empty)
                                {
                                    possibleValues.Add(possibleName);
                                }

                                xmlReader.Read();
                            }
                            xmlReader.ReadEndElement();
                        }
                        var name = xmlReader.GetAttribute("Name");
                        var _class = xmlReader.GetAttribute("_class");
                        var value = xmlReader.GetAttribute("Value");
                        var type = xmlReader.GetAttribute("Type");
                        var precision = xmlReader.GetAttribute("Precision");

                        var attribute = new NodeTemplate.Attribute(name, _class, value, type, precision);
                        // Replaces the empty list the constructor created; an attribute with no
                        // preceding PossibleValues block gets a fresh empty list.
                        attribute.PossibleAttributeValues = possibleValues;
                        attributes.Add(attribute);
                        xmlReader.Read();
                    }

                    xmlReader.ReadEndElement();
                }

                if (xmlReader.Name == "GuiRollups")
                {
                    xmlReader.ReadStartElement("GuiRollups");
                    while (xmlReader.IsStartElement())
                    {
                        var _class = xmlReader.GetAttribute("_class");
                        var title = xmlReader.GetAttribute("Title");
                        var attributeName = xmlReader.GetAttribute("AttributeName");

                        guiRollups.Add(new NodeTemplate.GUI_Rollup(_class, title, attributeName));
                        xmlReader.Read();
                    }

                    xmlReader.ReadEndElement();
                }

                // Closes MCD after either, both or neither section.
                xmlReader.ReadEndElement();
            }
        }

        #endregion
    }

}
