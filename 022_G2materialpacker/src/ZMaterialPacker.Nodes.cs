/*
 * Turns a material's node graph into shader source text and keeps the graph's special vertex- and
 * pixel-shader nodes in place. BuildInputConnectorValue resolves each node input to an expression,
 * passing upstream nodes to TraverseRightToLeft and fitting the result to the target type with
 * CreateConvertionSwizzler. GetShaderProgramFromString loads a node's shader snippet and records
 * it as a dynamic dependency. UpgradeOldStyleInputs turns old IN.v... values into connections from
 * PSIn. CreateMissingSpecialNodesInExistingDocument adds absent VS input, VS output, VSStandard
 * and PS input nodes, then AddRequiredVSOutPin adds default pins and CreateAutoConnection wires
 * them through the vertex nodes. The nodes must exist first, because pin creation silently does
 * nothing without VSOut and PSIn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;

namespace G2materialpacker
{
    partial class ZMaterialPacker
    {
        /// <summary>
        /// NotASpriteParticleMaterial is the first member, so it is the default value of this enum.
        /// </summary>
        enum ESpriteParticleMaterialType
        {
            NotASpriteParticleMaterial,
            ScreenAligned,
            ArbitraryOriented
        }

        /// <summary>
        /// Returns the expression text for one node input, converted to sTargetFormat. Exposed
        /// inputs become a parameter name of the form Owner_Connector, connected inputs name their
        /// upstream source, and unconnected ones become an old-style IN. reference or a typed
        /// constant. inputsUsed collects referenced input names once each. nodesDumped, sbfx and
        /// lightType are passed to TraverseRightToLeft whenever an upstream node's output is
        /// needed, and dynamicDependencies collects the resources loaded along the way.
        /// </summary>
        private string BuildInputConnectorValue(InputConnector input, StringBuilder sbfx, string lightType, List<INode> nodesDumped, List<string> inputsUsed, string sTargetFormat, Set<ResourceID> dynamicDependencies)
        {
            if (input == null)
            {
                // A missing connector yields a scalar zero fitted to the target, e.g. target
                // float3 gives "(0).xxx".
                return "(0)" + CreateConvertionSwizzler("float1", sTargetFormat);
            }

            // type starts as the connector's declared type and is replaced whenever the value
            // comes from elsewhere, so the final swizzle converts from the real source type.
            string val = "", type = input.ConnectorTemplate.Type;
            if (input.IsExposed)
            {
                val = input.Owner.Name + "_" + input.ConnectorTemplate.Name;
            }
            else
            {
                NodeConnection nodeConnection = m_document.GetNodeConnectionFromNodeInputConnector(input);

                if (nodeConnection != null)
                {
                    // Vertex input and PSIn outputs are read straight from the IN structure; the
                    // name is added to inputsUsed only if absent, so the list holds each
                    // referenced input once.
                    if (nodeConnection.From.Owner.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.VS_INPUT)
                    {
                        if (!inputsUsed.Contains(nodeConnection.From.Name))
                            inputsUsed.Add(nodeConnection.From.Name);
                        val = "IN." + nodeConnection.From.Name;
                        type = nodeConnection.From.ConnectorTemplate.Type;
                    }
                    else if (nodeConnection.From.Owner.nodeTemplate.Name == "PSIn")
                    {
                        if (!inputsUsed.Contains(nodeConnection.From.Name))
                            inputsUsed.Add(nodeConnection.From.Name);
                        val = "IN." + nodeConnection.From.Name;
                        type = nodeConnection.From.ConnectorTemplate.Type;
                    }
                    else if (nodeConnection.From.Owner.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.topNode)
                    {
                        // The top node's output is always referred to as the float4 variable
                        // input.
                        val = "input";
                        type = "float4";
                    }
                    else
                    {
                        // Output of a node : call TraverseRightToLeft
                        TraverseRightToLeft(nodesDumped, inputsUsed, nodeConnection, sbfx, lightType, dynamicDependencies);

                        // The upstream result is referenced as Name + ID + _Output.connector, with
                        // the ID from GetNodeID, so same-named nodes get different variables as
                        // long as their tags differ in the first ten characters.
                        type = nodeConnection.From.ConnectorTemplate.Type;
                        val = nodeConnection.From.Owner.Name + GetNodeID(nodeConnection.From.Owner) + "_Output." + nodeConnection.From.ConnectorTemplate.Name;
                    }
                }
                else if (input.GetValue().StartsWith("IN."))
                {
                    // An unconnected IN. value is an old-style input reference treated as float4;
                    // IN.v is shortened, e.g. IN.vNormal becomes IN.Normal. Replace rewrites every
                    // occurrence of IN.v in the string, not only the prefix.
                    type = "float4";
                    val = input.GetValue();
                    if (val.StartsWith("IN.v")) {
                        val = val.Replace("IN.v", "IN.");
                    }
                }
                else
                {
                    // Constant value
                    val = input.ConnectorTemplate.Type + "(" + input.GetValue().ToLower() + ")";
                }
            }

            // Constants reach this point as Type(value) with the stored value lowercased, e.g.
            // float3(1,0,0); the swizzle then fits any of these to the target, e.g. a float3
            // Normal read as float4 gets .xyzz.
            string result = val + CreateConvertionSwizzler(type, sTargetFormat);

            return result;
        }

        /// <summary>
        /// Short per-node suffix taken from the node's Guid tag, used to build generated variable
        /// names.
        /// </summary>
        private string GetNodeID(INode node)
        {
            return GetIdFromTag(node.Tag);
        }

        private string GetIdFromTag(Guid tag)
        {
            // Keeps the first ten characters of the Guid's default text form, i.e. the eight hex
            // digits of its first group, the hyphen and one more digit, and swaps the hyphen so
            // the text fits in an identifier: underscore, 8 digits, underscore, 1 digit.
            return "_" + tag.ToString().Substring(0, 10).Replace('-', '_');
        }

        /// <summary>
        /// Plain holder for one vertex-to-fragment value: its format, name and semantic strings.
        /// </summary>
        public class VertexToFragment
        {
            private string format;

            private string name;

            private string semantic;

            public string Format
            {
                get
                {
                    return this.format;
                }
                set
                {
                    this.format = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    this.name = value;
                }
            }

            public string Semantic
            {
                get
                {
                    return this.semantic;
                }
                set
                {
                    this.semantic = value;
                }
            }
        }

        /// <summary>
        /// Writes through VerboseMessage, so the usage text only appears when verbose output is on.
        /// </summary>
        void PrintHelp()
        {
            VerboseMessage("Glacier^2 Material packer");

            VerboseMessage("Usage: G2materialpacker [option]*");
            VerboseMessage("Options:");
            VerboseMessage("-h :\t\t\t\tPrints this information");
            VerboseMessage("-v :\t\t\t\tEnables verbose messages");
            VerboseMessage("-t target :\t\t\tSets the target platform");
            VerboseMessage("-pc class_name source_name:\tPacks material class");
            VerboseMessage("-pi instance_name  source_name:\tPacks material instance");
            VerboseMessage("-ps shader_name  source_name:\tPacks shader");
        }

        /// <summary>
        /// Only when m_bVerbose is set, echoes the message to the console and reports it to
        /// localErrorContext.
        /// </summary>
        void VerboseMessage(string fmt)
        {
            if (m_bVerbose)
            {
                Console.WriteLine(fmt);
                localErrorContext.ReportMessage(fmt);
            }
        }

        /// <summary>
        /// Unlike VerboseMessage, errors are reported and printed whatever the verbose setting.
        /// </summary>
        void PrintError(string fmt)
        {
            localErrorContext.ReportError(fmt);
            Console.WriteLine(fmt);
        }

        /// <summary>
        /// Builds the resource ID of a node's shader snippet from its first program only, e.g.
        /// target pc and program path Foo.fx give assembly:/Shaders/Nodes/PC/Foo.fx.
        /// </summary>
        ResourceID GetShaderProgramID(INode node)
        {
            NodeTemplate.Programs programs = node.nodeTemplate.ShaderPrograms;
            NodeTemplate.Program program = programs[0];

            ResourceID shaderID = new ResourceID("assembly:/Shaders/Nodes/" + m_sTarget.ToUpper() + "/" + program.ProgramPath);
            return shaderID;
        }

        private string GetShaderProgramFromString(INode node, Set<ResourceID> dynamicDependencies)
        {
            string nodeName = node.Name;
            try
            {
                ResourceID shaderID = GetShaderProgramID(node);
                // The ID is recorded as a dependency before loading, so it is tracked even when
                // the load fails.
                dynamicDependencies.Add(shaderID);

                
                Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(shaderID, 100);

                if (stream == null)
                {
                    // A null stream raises a G2Exception that reaches the caller; only
                    // FileNotFoundException is caught below.
                    throw new G2Exception(string.Format("Could not load shader node {0}!", shaderID.ToString()));
                }

                StringBuilder fx_node_content = new StringBuilder();
                using (StreamReader reader = new StreamReader(stream))
                {
                    string inputLine;
                    // Copying line by line with AppendLine ends every line, the last one included,
                    // with Environment.NewLine whatever line endings the file used.
                    while ((inputLine = reader.ReadLine()) != null)
                    {
                        fx_node_content.AppendLine(inputLine);
                    }
                }

                return fx_node_content.ToString();
            }
            catch (FileNotFoundException)
            {
                // A missing file is reported and yields an empty string instead of an exception.
                PrintError("File not found for node: " + nodeName);
                return string.Empty;
            }
        }

     
        /// <summary>
        /// Returns the swizzle that turns a value of sFromType into sToType; any type other than
        /// float2, float3 or float4 counts as one component. Equal sizes give an empty string,
        /// narrowing keeps the leading components (float4 to float2 gives .xy), and widening
        /// repeats the last source component (float2 to float4 gives .xyyy).
        /// </summary>
        private string CreateConvertionSwizzler(string sFromType, string sToType)
        {
            int fromType = 1; switch (sFromType) { case "float2": fromType = 2; break; case "float3": fromType = 3; break; case "float4": fromType = 4; break; }
            int toType = 1; switch (sToType) { case "float2": toType = 2; break; case "float3": toType = 3; break; case "float4": toType = 4; break; }

            string swizzler = "";
            if (fromType != toType)
            {
                swizzler = ".";
                string[] swiz = { "x", "y", "z", "w" };
                for (int i = 0; i < toType; i++)
                {
                    if (i < fromType)
                    {
                        swizzler += swiz[i];
                    }
                    else
                    {
                        // swizzler starts with a dot, so index fromType is the last source
                        // component already written, e.g. ".xy"[2] is y.
                        swizzler += swizzler[fromType];
                    }
                }
            }

            return swizzler;
        }

        /// <summary>
        /// Vertex-shader and pixel-shader input nodes start a graph; a null node or template never
        /// does.
        /// </summary>
        private bool IsStartNode(INode node)
        {
            if (node == null || node.nodeTemplate == null)
            {
                return false;
            }

            if (node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.VS_INPUT)
            {
                return true;
            }

            if (node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PS_INPUT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A node ends a graph when its template is named color0, Rasterizer or VSOut, or has the
        /// PS_OUTPUT type.
        /// </summary>
        private bool IsEndNode(INode node)
        {
            if (node == null || node.nodeTemplate == null)
            {
                return false;
            }

            if (node.nodeTemplate.Name == "color0")
            {
                return true;
            }

            if (node.nodeTemplate.Name == "Rasterizer")
            {
                return true;
            }

            if (node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PS_OUTPUT)
            {
                return true;
            }

            if (node.nodeTemplate.Name == "VSOut")
            {
                return true;
            }

            return false;
        }


        private Node GetEndNode(ShaderType shaderType)
        {
            // Returns the first end node in that shader's node list; the as cast gives null when
            // the match is not a Node.
            return m_document.GetNodeElements(shaderType).Find(node => IsEndNode(node)) as Node;
        }

        /// <summary>
        /// Returns vector unchanged when both spaces match, otherwise a mul by the matrix named
        /// gm_&lt;in&gt;To&lt;out&gt;, e.g. World to View uses gm_WorldToView; that text ends with
        /// a semicolon.
        /// </summary>
        private string Transform(string vector, string inputSpace, string outputSpace)
        {
            string result = vector;
            if (inputSpace != outputSpace)
            {
                string matrix = "gm_" + inputSpace + "To" + outputSpace;
                result = "mul(" + vector + ", " + matrix + ");";
            }
            return result;
        }

        /// <summary>
        /// Connects inputs still holding old-style values such as IN.vTexCoords to the matching
        /// PSIn output, here TexCoords0. Returns without changes when no PSIn node exists.
        /// </summary>
        private void UpgradeOldStyleInputs(MaterialDocument doc)
        {
            Dictionary<string,string> inputs = new Dictionary<string, string>();
            inputs["IN.vTexCoords"]      = "TexCoords0";
            inputs["IN.vPosition"]       = "Position";
            inputs["IN.vNormal"]         = "Normal";
            inputs["IN.vBinormal"]       = "Binormal";
            inputs["IN.vTangent"]        = "Tangent";
            inputs["IN.vVertexCol"]      = "VertexColor";
            inputs["IN.vTexBlendFactor"] = "TexBlendFactor";

            INode psInput = null;
            foreach(INode node in m_document.NodeElements) {
                if(node.nodeTemplate.Name=="PSIn") {
                    psInput = node;
                    break;
                }
            }
            if(psInput == null) return;

            foreach(INode node in m_document.NodeElements) {
                foreach(InputConnector input in node.inputConnectors) {
                    string InputName = input.GetValue();
                    // Values with two or more dots lose their last segment, so IN.vNormal.xyz is
                    // looked up as IN.vNormal; values with one dot or none are used as they are.
                    if(InputName.LastIndexOf('.')!=InputName.IndexOf('.'))
                        InputName = InputName.Substring(0,InputName.LastIndexOf('.'));
                    if(inputs.ContainsKey(InputName)) {
                        // Inputs that already have a connection keep it and are skipped.
                        if(input.ConnectionGuid.Count!=0) {
                            continue;
                        }
                        OutputConnector output = psInput.GetOutputConnectorFromName(inputs[InputName]);
                        if(input!=null && output!=null) {
                            doc.AddPSConnectionToDocument(new NodeConnection(output,input));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures VS input, VS output, VSStandard and PS input nodes exist, creating any that are
        /// missing, then adds the default VS output pins and their connections.
        /// </summary>
        private void CreateMissingSpecialNodesInExistingDocument(MaterialDocument doc)
        {
            bool vsInputExists = false;
            bool vsOutputExists = false;
            bool vsStandardExists = false;
            bool psInputExists = false;

            foreach (INode node in doc.NodeElementsVS)
            {
                // The VS input is found by node type, while the other special nodes below are
                // matched by template object.
                if (node.nodeTemplate != null && node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.VS_INPUT)
                {
                    vsInputExists = true;
                    break;
                }
            }

            if (!vsInputExists)
            {
                NodeTemplate vsinput = NodeTemplateCollection.Instance.GetNodeTemplate("VSInputStandard");
                Node vsinput_node = new Node(vsinput, "Input");
                doc.AddVSNodeToDocument(vsinput_node);
            }

            NodeTemplate vsout = m_document.NodeVSOut;
            foreach (INode node in doc.NodeElementsVS)
            {
                if (node.nodeTemplate == vsout)
                {
                    vsOutputExists = true;
                    break;
                }
            }

            if (!vsOutputExists)
            {
                Node vsout_node = new Node(vsout, "Output");
                doc.AddVSNodeToDocument(vsout_node);
            }

            NodeTemplate vs_standard = NodeTemplateCollection.Instance.GetNodeTemplate("VSStandard");
            foreach (INode node in doc.NodeElementsVS)
            {
                if (node.nodeTemplate == vs_standard)
                {
                    vsStandardExists = true;
                    break;
                }
            }

            if (!vsStandardExists)
            {
                Node vs_standard_node = new Node(vs_standard, "VSStandard");
                doc.AddVSNodeToDocument(vs_standard_node);
            }

            NodeTemplate psIn = m_document.NodePSIn;
            foreach (INode node in doc.NodeElements)
            {
                if (node.nodeTemplate == psIn)
                {
                    psInputExists = true;
                    break;
                }
            }

            if (!psInputExists)
            {
                Node psIn_node = new Node(psIn, "Input");
                doc.AddPSNodeToDocument(psIn_node);
            }

            // Check if we are using the default vertex shader,  if so set the flag
            if (!vsOutputExists)
            {
                // Set only when the VS output node was missing and had to be created above.
                m_bUsesDefaultVS = true;
            }


            // Add Default input/output in VS
            AddRequiredVSOutPin("Position",         "float4", true);
            AddRequiredVSOutPin("VertexColor",      "float4", true);
            AddRequiredVSOutPin("Normal",           "float3", true);
            AddRequiredVSOutPin("Binormal",         "float3", true);
            AddRequiredVSOutPin("Tangent",          "float3", true);
            AddRequiredVSOutPin("TexCoords0",       "float4", true);
            AddRequiredVSOutPin("TexBlendFactor",   "float",  true);

            // The pin calls above rely on the VSOut and PSIn nodes ensured earlier. ParallaxScale
            // is only connected, with no pin added, so it links only where the vertex nodes
            // already have a pin of that name.
            CreateAutoConnection("ParallaxScale");
        }

        /// <summary>
        /// Adds a pin of the given name and type to VSOut and a matching output to PSIn, then
        /// optionally wires it through the vertex nodes. Does nothing when either node is missing
        /// or VSOut already has the pin, so a second call with the same name changes nothing and
        /// never reconnects an existing pin.
        /// </summary>
        private void AddRequiredVSOutPin(string pinName, string type, bool autoConnect)
        {
            INode vsOut = null;
            foreach (INode node in m_document.NodeElementsVS)
            {
                if (node.nodeTemplate != null && node.nodeTemplate.Name == "VSOut")
                {
                    vsOut = node;
                    break;
                }
            }

            if (vsOut == null)
                return;

            INode psIn = null;
            foreach (INode node in m_document.NodeElements)
            {
                if (node.nodeTemplate != null && node.nodeTemplate.Name == "PSIn")
                {
                    psIn = node;
                    break;
                }
            }

            if (psIn == null)
                return;


            if (vsOut.GetInputConnectorFromName(pinName) == null)
            {
                NodeTemplate.Connector ioOutput = new NodeTemplate.Connector(vsOut.nodeTemplate,
                                    pinName, type, "", "", "", "", "Output to pixel shader", "basic",
                                     new List<string>());
                // The connector goes onto the VSOut template object itself, so it is seen by
                // anything sharing that template, not only this node.
                vsOut.nodeTemplate.InputConnectors.Add(ioOutput);

                // Add the connector to the document if it's not already there
                if (vsOut.GetInputConnectorFromName(pinName) == null)
                {
                    // Checked again after the template change, so the node gets its own input
                    // connector only if the lookup still finds none.
                    InputConnector input = new InputConnector(vsOut as Node, ioOutput);
                    vsOut.inputConnectors.Add(input);
                }

                // Add the pin to the pixel shader input if it doesn't already exist
                if (psIn.nodeTemplate.GetOutputConnectorFromName(pinName) == null)
                {
                    NodeTemplate.Connector ioInput = new NodeTemplate.Connector(psIn.nodeTemplate,
                                        pinName, type, "", "", "", "", "Output from vertex shader", "basic",
                                         new List<string>());
                    // PSIn only gets the connector on its template; no per-node output connector
                    // is created here.
                    psIn.nodeTemplate.OutputConnectors.Add(ioInput);                    
                }

                // Each newly created pin name is recorded, whether or not it is then connected.
                m_document.VertexShaderOutputPinNames.Add(pinName);

                // Connect if requested
                if (autoConnect)
                {
                    CreateAutoConnection(pinName);
                }
            }
        }


        /// <summary>
        /// Links pinName from the vertex input node to the vertex node, and from the vertex node to
        /// VSOut. Candidate templates come from each name in vsNodes, e.g. Standard gives
        /// VSInputStandard and VSStandard; names without a template are skipped.
        /// </summary>
        private void CreateAutoConnection(string pinName)
        {
            // Connect the known vertex shaders to the VSOutput
            List<NodeTemplate> vertexInputNodes = new List<NodeTemplate>();
            List<NodeTemplate> vertexNodes = new List<NodeTemplate>();

            NodeTemplate temp;
            foreach (string standardname in vsNodes)
            {
                temp = NodeTemplateCollection.Instance.GetNodeTemplate("VSInput" + standardname);
                if (temp != null)
                    vertexInputNodes.Add(temp);

                temp = NodeTemplateCollection.Instance.GetNodeTemplate("VS" + standardname);
                if (temp != null)
                    vertexNodes.Add(temp);
            }


            NodeTemplate vsOut = m_document.NodeVSOut;
            INode vsInputNode = null;
            INode vsNode = null;
            INode vsOutputNode = null;

            // Find these nodes in the document already
            foreach (INode node in m_document.NodeElementsVS)
            {
                // Input templates are tested first, so a template in both lists counts as an
                // input; a later match overwrites an earlier one until all three are found.
                if (vertexInputNodes.Contains(node.nodeTemplate))
                {
                    vsInputNode = node;
                }
                else if (vertexNodes.Contains(node.nodeTemplate))
                {
                    vsNode = node;
                }
                else if (node.nodeTemplate == vsOut)
                {
                    vsOutputNode = node;
                }

                if (vsInputNode != null && vsNode != null && vsOutputNode != null)
                {
                    break;
                }
            }

            // Now connect up if all these nodes exist
            if (vsInputNode != null && vsNode != null && vsOutputNode != null)
            {
                // Each link is made only when both of its ends have a connector named pinName, so
                // a missing pin on one side skips just that link.
                OutputConnector ovsInput = vsInputNode.GetOutputConnectorFromName(pinName);
                InputConnector ivs = vsNode.GetInputConnectorFromName(pinName);
                OutputConnector ovs = vsNode.GetOutputConnectorFromName(pinName);
                InputConnector ivsOutput = vsOutputNode.GetInputConnectorFromName(pinName);


                // Make these connections
                if (ovsInput != null && ivs != null)
                {
                    m_document.AddVSConnectionToDocument(new NodeConnection(ovsInput, ivs));
                }
                if (ovs != null && ivsOutput != null)
                {
                    m_document.AddVSConnectionToDocument(new NodeConnection(ovs, ivsOutput));
                }
            }
        }
    }
}
