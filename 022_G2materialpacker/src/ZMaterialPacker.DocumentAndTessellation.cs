/*
 * Generates the HLSL text for the DX11 Phong tessellation stages, and loads, checks, prunes and
 * walks the material node graphs that feed shader generation. AddTessellation wraps a hull shader
 * and a domain shader for one layer in an #ifdef DX11 block when m_bUseTessellation is set. The
 * domain shader gets its displacement from the pixel-shader end node's "TesselationHeight" input
 * through BuildInputConnectorValue. LoadMaterialDocumentFromFile stores the document in
 * m_document, which TraverseRightToLeft and CheckDependsOnTangentSpace later read. The graph
 * passes start at each shader type's end node and follow connections: PruneUnused keeps the
 * reachable nodes, GatherSubroutines maps nodes to subroutine heads, and TraverseRightToLeft emits
 * node code after the nodes it depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RENNOTIX.Tools.MaterialEditorModel;
using System.Xml.Schema;
using RENNOTIX.Tools.Packers.Utility;
using System.Security.Cryptography;
using RENNOTIX.Tools.G2Utility;

namespace G2materialpacker
{
    partial class ZMaterialPacker
    {
        //TESSELATION
        #region Tesselation


        private StringBuilder DumpHullShader_Tessellation(string layerName, 
                                                            string v2fName, 
                                                            List<VertexToFragment> inputsUsedByPixelShader)
        {
            // Emits two HLSL functions: a patch-constant function, layerName +
            // "_HS_PhongConstant", that fills HS_PhongConstantOutput with the triangle's corner
            // positions and normals and then culls, and the hull shader layerName + "_HS", which
            // names that function in its patchconstantfunc attribute.
            StringBuilder sbfx = new StringBuilder();

            // The hull stage passes control points through unchanged, so its input and output
            // control points use the same v2fName struct.
            string sHSinputStruct = v2fName;
            string sHSoutputStruct = v2fName;
            string sHSFuncName = layerName + "_HS";

            sbfx.AppendLine();
            sbfx.AppendLine("HS_PhongConstantOutput " + layerName + "_HS_PhongConstant( InputPatch<" + sHSinputStruct + ", 3> I )");
            sbfx.AppendLine("{");
            sbfx.AppendLine("\tHS_PhongConstantOutput O = (HS_PhongConstantOutput)0;");
            sbfx.AppendLine();

            // Is there a normal used?
            bool bHasNormals = false;
            // Only a varying named exactly "Normal" counts; a repeated entry just sets the flag
            // again.
            foreach (VertexToFragment v2f in inputsUsedByPixelShader)
            {
                if (v2f.Name == "Normal")
                {
                    bHasNormals = true;
                }
            }

            // f3B0..f3B2 hold the patch corners that the domain shader later blends with
            // barycentric weights.
            sbfx.AppendLine("\tO.f3B0 = I[0].Position.xyz;");
            sbfx.AppendLine("\tO.f3B1 = I[1].Position.xyz;");
            sbfx.AppendLine("\tO.f3B2 = I[2].Position.xyz;");
            sbfx.AppendLine();


            // With a Normal varying, each corner keeps its own normal. Without one, all three
            // corners get the same face normal from the cross product of two triangle edges.
            if (bHasNormals)
            {
                sbfx.AppendLine("\tO.f3N0 = I[0].Normal.xyz;");
                sbfx.AppendLine("\tO.f3N1 = I[1].Normal.xyz;");
                sbfx.AppendLine("\tO.f3N2 = I[2].Normal.xyz;");
                sbfx.AppendLine();
            }
            else
            {
                // Simple normals using cross product of triangle
                sbfx.AppendLine("\tfloat3 triangleNormal = normalize(cross(O.f3B1 - O.f3B0,O.f3B2 - O.f3B0));");
                sbfx.AppendLine();

                sbfx.AppendLine("\tO.f3N0 = triangleNormal;");
                sbfx.AppendLine("\tO.f3N1 = triangleNormal;");
                sbfx.AppendLine("\tO.f3N2 = triangleNormal;");
                sbfx.AppendLine();
            }

            // Only the "RainMap" layer gets FrontFaceCull; every other layer name gets
            // BackFaceCull. Either call receives the filled constant output O.
            if (layerName == "RainMap")
            {
                sbfx.AppendLine("\tFrontFaceCull(O);");
            }
            else
            {
                sbfx.AppendLine("\tBackFaceCull(O);");
            }
                        
            sbfx.AppendLine("\treturn O;");
            sbfx.AppendLine("}");

            sbfx.AppendLine();
            sbfx.AppendLine("[domain(\"tri\")]");
            // Three output control points match the three-point InputPatch, so controlPointID
            // below indexes input directly.
            sbfx.AppendLine("[partitioning(\"fractional_odd\")]");
            sbfx.AppendLine("[outputtopology(\"triangle_cw\")]");
            // This string must match the constant function's name emitted above, which is why both
            // are built from layerName.
            sbfx.AppendLine("[patchconstantfunc(\"" + layerName + "_HS_PhongConstant\")]");
            sbfx.AppendLine("[outputcontrolpoints(3)]");
            sbfx.AppendLine(sHSoutputStruct + " " + sHSFuncName + "( InputPatch<" + sHSinputStruct + ", 3> input, uint controlPointID : SV_OutputControlPointID )");
            sbfx.AppendLine("{");
            sbfx.AppendLine("\t" + sHSoutputStruct + " output = (" + sHSoutputStruct + ")0;");

            sbfx.AppendLine("\t//pass though");
            foreach (VertexToFragment v2f in inputsUsedByPixelShader)
            {
                // For the "ZPass" layer no assignments are written, so each output control point
                // returns the zero-initialized struct.
                if (layerName != "ZPass")
                {
                    sbfx.AppendLine("\toutput." + v2f.Name + " = input[controlPointID]." + v2f.Name + ";");
                }
            }
            sbfx.AppendLine("\treturn output;");

            sbfx.AppendLine("}");
            sbfx.AppendLine();

            return sbfx;
        }


        /// <summary>
        /// Emits the domain shader layerName + "_DS", which builds each tessellated vertex from
        /// SV_DomainLocation. The position comes from Phong or flat interpolation, chosen at run
        /// time. The normal comes from PhongNormal and other varyings are blended linearly. The
        /// position is then optionally displaced along the normal and projected.
        /// </summary>
        private StringBuilder DumpDomainShader_Tessellation(string layerName,
                                                            string v2fName, 
                                                            List<VertexToFragment> inputsUsedByPixelShader, 
                                                            List<INode> nodesDumped__, 
                                                            List<string> inputsUsed, 
                                                            Set<ResourceID> dynamicDependencies,
                                                            bool bDsClip6)
        {
            StringBuilder sbfx = new StringBuilder();

            string sDomainInputStruct = v2fName;
            string sDomainOutputStruct = v2fName;

            // Only the output struct changes. For example, v2fName "V2F" gives output "V2FClip6",
            // while the input patch stays "V2F". The Clip6 output is what CalcClip6Planes fills at
            // the end.
            if (bDsClip6)
            {
                sDomainOutputStruct += "Clip6";
            }

            string sInputPatchType = v2fName;
            string sDSFuncName = layerName + "_DS";

            sbfx.AppendLine();
            sbfx.AppendLine("[domain(\"tri\")]");
            sbfx.AppendLine(sDomainOutputStruct + " " + sDSFuncName + "( HS_PhongConstantOutput HSConstantData, const OutputPatch<" + sInputPatchType + ", 3> input, float3 f3BarycentricCoords : SV_DomainLocation )");
            sbfx.AppendLine("{");
            sbfx.AppendLine("\t" + sDomainOutputStruct + " IN = (" + sDomainOutputStruct + ")0;");

            //Get the name of the Normal 
            VertexToFragment normalV2f = inputsUsedByPixelShader.Find((VertexToFragment v2f) => { return v2f.Name == "Normal"; });
            // A Normal varying is usable only if it exists and its semantic is neither POSITION
            // nor SV_POSITION. When it is not usable, both the Phong normal assignment and the
            // displacement are skipped.
            bool bHasNormalV2f = (normalV2f != null ? (normalV2f.Semantic != "POSITION" && normalV2f.Semantic != "SV_POSITION") : false);

            sbfx.AppendLine("\tfloat U = f3BarycentricCoords.x;");
            sbfx.AppendLine("\tfloat V = f3BarycentricCoords.y;");
            sbfx.AppendLine("\tfloat W = f3BarycentricCoords.z;");
            sbfx.AppendLine();
            // The x component of go_Tesselation acts as a boolean flag: values above 0.5 select
            // Phong geometry.
            sbfx.AppendLine("\tbool bPhong = cbPerObject.go_Tesselation.x > 0.5f;");
            sbfx.AppendLine("\tfloat3 position;");

            sbfx.AppendLine("\tif(bPhong)\n\t{");
            sbfx.AppendLine("\t\t_PRECISE position = PhongGeometry(U, V, W, HSConstantData); ");
            sbfx.AppendLine("\t}\n\telse\n\t{");
            // The flat path weights corner 0 by W, corner 1 by U and corner 2 by V. At (U,V,W) =
            // (0,0,1) it yields f3B0 exactly. The varyings below use the same weighting.
            sbfx.AppendLine("\t\t_PRECISE position = W * HSConstantData.f3B0 + U * HSConstantData.f3B1 + V * HSConstantData.f3B2;");
            sbfx.AppendLine("\t}");
                                    
            if (layerName != "ZPass")
            {
                if (bHasNormalV2f)
                {
                    // Only "float4" and "float3" normals are written; a float4 gets w = 0. Any
                    // other format leaves IN.Normal zero.
                    if (normalV2f.Format == "float4")
                    {
                        sbfx.AppendLine("\tIN." + normalV2f.Name + " = float4(PhongNormal(U, V, W, HSConstantData),0);");
                    }
                    else if (normalV2f.Format == "float3")
                    {
                        sbfx.AppendLine("\tIN." + normalV2f.Name + " = PhongNormal(U, V, W, HSConstantData);");
                    }
                }
            }
            
            sbfx.AppendLine();
            if (layerName != "ZPass")
            {                
                foreach (VertexToFragment v2f in inputsUsedByPixelShader)
                {
                    // Varyings matched here get no interpolated line. Normal is excluded because
                    // it was already set from PhongNormal above.
                    if (v2f.Semantic == "POSITION " 
                    || v2f.Semantic == "SV_POSITION" 
                    || v2f.Name == "Normal")
                    {
                        continue;
                    }
                    else
                    {
                        // For a varying X this writes X = input[0].X*W + input[1].X*U +
                        // input[2].X*V, which keeps the varyings consistent with the flat position
                        // blend.
                        sbfx.AppendLine("\tIN." + v2f.Name + " = input[0]." + v2f.Name + " * W + input[1]." + v2f.Name + " * U + input[2]." + v2f.Name + " * V;");
                    }
                }
            }

            //Find the node after the final node
            Node outputNode = GetEndNode(ShaderType.PixelShader);

            //Given the final node find recursivly the node and connectors 
            List<INode> nodes = new List<INode>();

            // The height is requested as "float1" with no light type. sbfx is passed as the output
            // buffer, and the returned expression string is used in the displacement line below.
            string sDisplacement = BuildInputConnectorValue(outputNode.GetInputConnectorFromName("TesselationHeight"), 
                                                            sbfx, 
                                                            null, 
                                                            nodes, 
                                                            inputsUsed, 
                                                            "float1", 
                                                            dynamicDependencies);

            // No need to displace verts if there's no normal            
            if (bHasNormalV2f)
            {
                // Displacement moves the position along the interpolated normal by the height
                // expression. It comes before projection, so HPosition includes it.
                sbfx.AppendLine("\tposition += float4(IN.Normal.xyz * " + sDisplacement + ",1);");
            }
                    
            // HPosition is projected with cbPerViewTesselation.mProjection, while Position keeps
            // the unprojected point.
            sbfx.AppendLine("\tIN.HPosition = mul(float4(position,1),cbPerViewTesselation.mProjection);");

            sbfx.AppendLine("\tIN.Position = float4(position,1);");

            if (bDsClip6)
            {
                // The clip values are computed from the final Position, so this must come after
                // the line that writes IN.Position.
                sbfx.AppendFormat("\tCalcClip6Planes(IN.clip0, IN.clip1, IN.Position);\n");
            }

            sbfx.AppendLine("\treturn IN;");

            sbfx.AppendLine("}");

            return sbfx;
        }
        
        /// <summary>
        /// Appends the PhongTessellation.h include to the shared m_sbfx buffer. It uses the same
        /// DX11 guard as the blocks from AddTessellation, so the include is present whenever those
        /// stages compile.
        /// </summary>
        private void AddGlobalPhongTessellationFuncs()
        {
            // Add PhongTesselation.h
            m_sbfx.AppendLine("#ifdef DX11");
            m_sbfx.AppendLine("#include \"PhongTessellation.h\"");
            m_sbfx.AppendLine("#endif");
            m_sbfx.AppendLine();
        }

        /// <summary>
        /// Produces no shader text. It adds "Normal" to inputsUsed without checking for duplicates,
        /// so repeated calls add it again. It then evaluates the TesselationHeight input into a
        /// builder that is thrown away, giving BuildInputConnectorValue the chance to update
        /// inputsUsed and dynamicDependencies before shader code is written.
        /// </summary>
        private void AddTesselationInputs(List<string> inputsUsed, Set<ResourceID> dynamicDependencies)
        {
            inputsUsed.Add("Normal");

            //Find the node after the final node
            Node outputNode = GetEndNode(ShaderType.PixelShader);

            //Given the final node find recursivly the node and connectors 
            List<INode> nodes = new List<INode>();
           
            StringBuilder sb = new StringBuilder();
            BuildInputConnectorValue(outputNode.GetInputConnectorFromName("TesselationHeight"), 
                                        sb, 
                                        null, 
                                        nodes, 
                                        inputsUsed, 
                                        "float1", 
                                        dynamicDependencies);

        }

        /// <summary>
        /// Returns an empty builder when tessellation is off, so callers can append the result
        /// either way. When it is on, the hull shader text is placed before the domain shader text,
        /// and bDsClip6 is passed to the domain shader only.
        /// </summary>
        private StringBuilder AddTessellation(  string layerName, 
                                                string v2fName, 
                                                List<VertexToFragment> v2f, 
                                                List<INode> nodesDumped, 
                                                List<string> inputsUsed,
                                                Set<ResourceID> dynamicDependencies, 
                                                bool forcefullv2f, 
                                                bool includePS,
                                                bool bDsClip6 = false)
        {
            StringBuilder sb = new StringBuilder();

            if (m_bUseTessellation)
            {
                sb = new StringBuilder();
                // The embedded newline writes the "///TESSELATION" marker line and then the #ifdef
                // DX11 line.
                sb.AppendLine("///TESSELATION\n#ifdef DX11");

                StringBuilder sHull = DumpHullShader_Tessellation(layerName, v2fName, v2f);
                sb.Append(sHull);

                StringBuilder sDomain = DumpDomainShader_Tessellation(layerName, v2fName, v2f, nodesDumped, inputsUsed, dynamicDependencies, bDsClip6);
                sb.Append(sDomain);

                sb.AppendLine("///TESSELATION\n#endif");
            }

            return sb;
        }

        #endregion

        /// <summary>
        /// Each entry of m_sCharacterMaterials is lowercased but source is not, so a source with
        /// uppercase letters can miss an entry. The first substring hit returns true; an empty list
        /// returns false.
        /// </summary>
        private bool CheckIfCharacter(string source)
        {
            foreach (string mat in m_sCharacterMaterials)
            {
                string name = mat.ToLower();
                if (source.Contains(name))
                {
                    return true;
                }
            }

            return false;
        }

        // Load the material document of the given resource
        // Return loaded material document
        private MaterialDocument LoadMaterialDocumentFromFile(ResourceID fileID)
        {
            // m_document is assigned as soon as Load succeeds, and every later step changes that
            // same object. A FileNotFoundException (logged as verbose) or a SerializationException
            // (logged as an error) returns null. Any other exception propagates, and a failed Load
            // leaves m_document unchanged.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MaterialDocument));

                m_document = MaterialDocument.Load(fileID);

                // Update the instances of INode to match the new node definitions, if available
                foreach (INode node in m_document.NodeElements)
                {
                    // Nodes with no template, and the PSIn special node, are not auto-updated, but
                    // their connector ownership is still rebuilt below.
                    if (node.nodeTemplate != null && node.nodeTemplate.Name != "PSIn")
                    {
                        m_document.AutoUpdateNode(node);
                    }
                    node.RebuildConnectorOwnership();
                }
                foreach (INode vsNode in m_document.NodeElementsVS)
                {
                    if (vsNode.nodeTemplate != null && vsNode.nodeTemplate.Name != "VSOut")
                    {
                        m_document.AutoUpdateNode(vsNode);
                    }
                    vsNode.RebuildConnectorOwnership();
                }
                // Connection ownership is rebuilt only after every node in both lists has had its
                // connector ownership rebuilt.
                m_document.RebuildConnectionOwnership();
                CreateMissingSpecialNodesInExistingDocument(m_document);
                UpgradeOldStyleInputs(m_document);

                // remove deleted node templates
                INode.InputConnectors newConnectors;
                // The cleanup covers both the pixel-shader and the vertex-shader node lists.
                List<INode>[] nodeElements = new List<INode>[]
                {
                    m_document.NodeElements, 
                    m_document.NodeElementsVS
                };

                foreach (var collection in nodeElements)
                {
                    foreach (var node in collection)
                    {
                        // Each node gets a new list holding only the input connectors that still
                        // have a template, in their original order. For example, three connectors
                        // with the middle template deleted become two.
                        newConnectors = new INode.InputConnectors();

                        foreach (var connector in node.inputConnectors)
                        {
                            if (connector.ConnectorTemplate != null)
                            {
                                newConnectors.Add(connector);
                            }
                        }
                        node.inputConnectors = newConnectors;
                    }
                }

                return m_document;
            }
            catch (FileNotFoundException e)
            {
                VerboseMessage(e.Message);
                return null;
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                PrintError(e.Message);
                return null;
            }
        }

        //VALIDATION
        //check if everything is connected to something and if everything belongs to the same graph
        private bool ValidateFile(MaterialDocument doc)
        {
            //check if everything is connected to something and if everything belongs to the same graph
            foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
            {
                // Each shader type is checked in turn. The first node with a null template fails
                // the file, as does more than one end node, or any reference connector with no
                // connection GUIDs. A graph with no end node passes.
                List<NodeConnection> connections = doc.GetConnectionElements(shaderType);
                List<INode> nodes = doc.GetNodeElements(shaderType);
                int endNodeCount = 0;

                foreach (var node in nodes)
                {
                    if (IsEndNode(node))
                    {
                        ++endNodeCount;
                    }
                    if (node.nodeTemplate == null)
                    {
                        PrintError("ValidateFile: Null nodetemplate found in: " + node.Name + ". Did you add a new shader node?");

                        return false;
                    }
                }
                if (endNodeCount > 1)
                {
                    VerboseMessage("ValidateFile reported more than one output Node. Cannot continue!");
                    return false;
                }

                foreach (var node in nodes)
                {
                    // Cast throws InvalidCastException if any element of referenceConnectors is
                    // not a ReferenceConnector.
                    foreach (ReferenceConnector node_rc in node.referenceConnectors.Cast<ReferenceConnector>())
                    {
                        if (node_rc.ConnectionGuid.Count == 0)
                        {
                            PrintError("ValidateFile: Reference connector " + node_rc.Name
                                                            + " in node " + node.Name + " is not connected to anything.");

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        //PRUNE UNUSED
        private bool PruneUnused(ref MaterialDocument doc)
        {
            // A pixel-shader end node is required. For each shader type, the nodes reachable from
            // that type's end node replace the node list. If a type has no end node,
            // PruneUnusedRecursive returns at once and that type's node list becomes empty.
            if (GetEndNode(ShaderType.PixelShader) == null)
            {
                PrintError("No end-node (Rasterizer) in PruneUnused");

                return false;
            }

            foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
            {
                Node outputNode = GetEndNode(shaderType);

                List<NodeConnection> connectionElements     = doc.GetConnectionElements(shaderType);
                List<INode>          nodeElements           = doc.GetNodeElements(shaderType);
                List<INode>          newElements            = new List<INode>();
                
                PruneUnusedRecursive(connectionElements, outputNode, ref newElements, false);

                foreach (Node node in nodeElements)
                {
                    // The flag becomes true when the node was kept; the message is logged only for
                    // nodes missing from newElements. This check compares objects by reference,
                    // while IsNodeInNodeList compares Tags.
                    bool notfound = false;
                    foreach (Node check in newElements)
                    {
                        if (check == node)
                        {
                            notfound = true;
                            break;
                        }
                    }
                    if (!notfound)
                    {
                        VerboseMessage("PruneUnused removed Node: " + node.Name);
                    }
                }

                doc.SetNodeElements(shaderType, newElements);

                List<NodeConnection> newConnections = new List<NodeConnection>();
                foreach (NodeConnection conn in connectionElements)
                {
                    // A connection with a missing end or owner is dropped. Otherwise it is kept if
                    // either end's owner survives, so a link from a removed node into a kept node
                    // stays.
                    if (conn.From == null || conn.From.Owner == null || conn.To == null || conn.To.Owner == null)
                    {
                        VerboseMessage("PruneUnused removed empty NodeConnection: " + conn.Tag.ToString());
                    }
                    else if (IsNodeInNodeList(newElements, conn.From.Owner) || IsNodeInNodeList(newElements, conn.To.Owner))
                    {
                        newConnections.Add(conn);
                    }
                }

                doc.SetConnectionElements(shaderType, newConnections);
            }

            return true;
        }

        /// <summary>
        /// Assigns node to routineHead in nodeToHead. A revisit with the same head returns true,
        /// which also ends cycles; a different head is an error. A SUBROUTINE_END node or an end
        /// node becomes the head's tail, and a second, different tail is an error. The walk follows
        /// the given direction. Each outgoing "subroutine" reference starts a new routine whose
        /// head is the reference's target, always walked left to right.
        /// </summary>
        private bool GatherSubroutinesRecursive(List<NodeConnection> connectionElements,
                                                ref Dictionary<INode, INode> nodeToHead,
                                                ref Dictionary<INode, INode> headToTail,
                                                INode node,
                                                INode routineHead,
                                                bool traverseLeftToRight)
        {
            // If there is a loop somewhere the node will be accessed twice
            // here or on one of the recursive calls. In the first case we don't
            // need to do anything. In the second the recursion will terminate
            // after a few more computations and when the full loop is known to exist
            // an error will be reported. The only thing to do is to be careful about
            // reporting the error message only once.

            if (nodeToHead.ContainsKey(node))
            {
                INode oldHead = nodeToHead[node];

                if (oldHead != routineHead)
                {
                    // The node can only be part of one subroutine
                    PrintError(node.Name + " is a part of two routines: " + oldHead.Name +
                               " and " + routineHead.Name);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                nodeToHead[node] = routineHead;
            }

            if (node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.SUBROUTINE_END ||
                IsEndNode(node))
            {
                if (headToTail.ContainsKey(routineHead))
                {
                    INode oldTail = headToTail[routineHead];

                    if (oldTail != node)
                    {
                        // A routine can have only one tail
                        PrintError(routineHead.Name + " can reach " + oldTail.Name + " and " + node.Name);
                        return false;
                    }
                }
                else
                {
                    headToTail[routineHead] = node;
                }
            }

            // Every connection is scanned for every visited node, so the cost grows with nodes
            // times connections.
            for (int i = 0; i < connectionElements.Count; ++i)
            {
                IConnector to = connectionElements[i].To;
                IConnector from = connectionElements[i].From;

                if (traverseLeftToRight)
                {
                    // Left to right follows this node's reference outputs to their targets. Right
                    // to left follows connections into this node's input connectors back to their
                    // sources.
                    if (from != null &&
                        from.ConnectorType == IConnector.Type.Reference &&
                        from.Owner == node &&
                        !GatherSubroutinesRecursive(connectionElements, ref nodeToHead, ref headToTail,
                                                    connectionElements[i].To.Owner, routineHead,
                                                    traverseLeftToRight))
                    {
                        return false;
                    }
                }
                else
                {
                    if (to != null &&
                        to.ConnectorType == IConnector.Type.Input &&
                        to.Owner == node &&
                        !GatherSubroutinesRecursive(connectionElements, ref nodeToHead, ref headToTail,
                                                    connectionElements[i].From.Owner, routineHead,
                                                    traverseLeftToRight))
                    {
                        return false;
                    }
                }

                // The callee is passed as its own head, so the nodes reached from it map to the
                // callee rather than to the caller's head.
                if (from != null &&
                    from.ConnectorType == IConnector.Type.Reference &&
                    from.Owner == node &&
                    from.ValueType == "subroutine" &&
                    !GatherSubroutinesRecursive(connectionElements, ref nodeToHead, ref headToTail,
                                               connectionElements[i].To.Owner, connectionElements[i].To.Owner, true))
                {
                    return false;
                }
            }

            return true;
        }

        private bool GatherSubroutines(ref MaterialDocument doc,
                                       ref Dictionary<INode, INode> nodeToHead)
        {
            // nodeToHead is reset here and keeps whatever was gathered if an error returns early.
            // headToTail is shared across all shader types.
            nodeToHead = new Dictionary<INode, INode>();

            Dictionary<INode, INode> headToTail = new Dictionary<INode, INode>();

            bool no_error = true;

            foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
            {
                List<NodeConnection> connectionElements = doc.GetConnectionElements(shaderType);
                List<INode> nodeElements = doc.GetNodeElements(shaderType);
                INode outputNode = nodeElements.Find(node => IsEndNode(node));

                // Each graph starts at its end node, which serves as its own head. IsEndNode is
                // true for that node, so headToTail[end] = end and the main routine always has a
                // tail. Shader types without an end node are skipped.
                if (outputNode != null &&
                    !GatherSubroutinesRecursive(connectionElements, ref nodeToHead, ref headToTail,
                                                outputNode, outputNode, false))
                {
                    no_error = false;
                    return false;
                }
            }

            // Check that every head has a tail
            HashSet<INode> heads = nodeToHead.Values.ToHashSet();
            // Heads are taken from the distinct values of nodeToHead. A subroutine head that never
            // reached a SUBROUTINE_END or end node fails here.
            foreach (INode head in heads)
            {
                if (!headToTail.ContainsKey(head))
                {
                    PrintError("No end node for " + head.Name);
                    no_error = false;
                    return false;
                }
            }

            return no_error;
        }

        /// <summary>
        /// Matches by Tag rather than by the node object. A null node or null list entries never
        /// match, and an empty list returns false.
        /// </summary>
        private bool IsNodeInNodeList(List<INode> nodeList, INode node)
        {
            foreach (Node n in nodeList)
            {
                if (n != null && node != null)
                {
                    if (n.Tag == node.Tag)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The Contains check adds each node once and also stops cycles. Right to left follows
        /// connections into this node's inputs back to their sources. Any reference output of the
        /// node is additionally followed left to right, so subroutine callees and everything
        /// downstream of them are kept.
        /// </summary>
        private void PruneUnusedRecursive(List<NodeConnection> connectionElements, INode node, ref List<INode> newElements, bool traverseLeftToRight)
        {
            if (node == null)
            {
                return;
            }

            if (newElements.Contains(node))
            {
                return;
            }

            newElements.Add(node);

            foreach (NodeConnection connection in connectionElements)
            {

                IConnector to = connection.To;
                IConnector from = connection.From;

                if (traverseLeftToRight)
                {
                    if (from != null && from.ConnectorType == IConnector.Type.Reference &&
                        from.Owner == node)
                    {
                        // In left-to-right mode both this branch and the callee branch below
                        // follow the same connection. The second call returns at once because the
                        // node is already in newElements.
                        PruneUnusedRecursive(connectionElements, to.Owner, ref newElements, traverseLeftToRight);
                    }
                }
                else
                {
                    if (to != null && from != null && to.ConnectorType == IConnector.Type.Input &&
                        to.Owner == node)
                    {
                        PruneUnusedRecursive(connectionElements, from.Owner, ref newElements, traverseLeftToRight);
                    }
                }
                
                // Subroutine callee
                if (from != null && from.ConnectorType == IConnector.Type.Reference &&
                    from.Owner == node)
                {
                    PruneUnusedRecursive(connectionElements, to.Owner, ref newElements, true);
                }
            }
        }

        /// <summary>
        /// Emits HLSL for the node that feeds inputConnection. It first recurses into connections
        /// that arrive at this node's reference connectors, so that code is written earlier.
        /// PSInput and PSIn nodes only record a varying name, subroutine call nodes emit nothing,
        /// and nodes already in nodesDumped are emitted once only.
        /// </summary>
        private void TraverseRightToLeft(List<INode> nodesDumped,
                                         List<string> inputsUsed,
                                         NodeConnection inputConnection,
                                         StringBuilder sbfx,
                                         string lightType,
                                         Set<ResourceID> dynamicDependencies)
        {
            MaterialDocument doc = m_document;

            if (inputConnection == null)
            {
                return;
            }

            INode thisNode = inputConnection.From.Owner;

            for (int i = 0; i < doc.ConnectionElements.Count; i++)
            {
                if (doc.ConnectionElements[i].To != null &&
                    doc.ConnectionElements[i].To.ConnectorType == IConnector.Type.Reference &&
                    doc.ConnectionElements[i].To.Owner == thisNode)
                {
                    TraverseRightToLeft(nodesDumped, inputsUsed, doc.ConnectionElements[i],
                                       sbfx, lightType,
                                       dynamicDependencies);
                }
            }


            string sName = thisNode.Name;
            string sGuid = GetNodeID(thisNode);
            

            if (thisNode.nodeTemplate == null)
            {
                PrintError("No nodetemplate in TraverseRightToLeft");

                return;
            }

            if (thisNode.nodeTemplate.Name == "PSInput" || thisNode.nodeTemplate.Name == "PSIn")
            {
                // The connector name on the input node is the varying name. A connection from its
                // "TexCoord0" output adds "TexCoord0" once, however many nodes read it.
                string newInput = inputConnection.From.Name;
                if (!inputsUsed.Contains(newInput))
                {
                    inputsUsed.Add(newInput);
                }
                return;
            }


            if (thisNode.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.TYPE_SubroutineCall)
            {
                return;
            }

            if (nodesDumped.Contains(thisNode))
            {
                return;
            }
            // The node is recorded before its inputs are built, so any later visit through
            // nodesDumped emits nothing for it.
            nodesDumped.Add(thisNode);

            sbfx.AppendLine();
            if (thisNode.nodeTemplate.ShaderPrograms.Count != 0 || thisNode.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.SUBROUTINE_START)
            {
                if (thisNode.inputConnectors.Count != 0)
                {
                    // Variables are named from the node name plus GetNodeID. Node "Mul" with ID
                    // "42" gives "SMul_Input Mul42_Input;".
                    string sInputStruct = "\tS" + sName + "_Input " + sName + sGuid + "_Input;";
                    sbfx.AppendLine(sInputStruct);

                    foreach (InputConnector connector in thisNode.inputConnectors)
                    {
                        // The value is built before the assignment prefix is appended, so anything
                        // written to sbfx during the build lands on earlier lines rather than
                        // inside the statement.
                        string value = BuildInputConnectorValue(connector, sbfx, lightType, nodesDumped, inputsUsed, connector.ConnectorTemplate.Type, dynamicDependencies);

                        sbfx.Append("\t" + sName + sGuid + "_Input." + connector.ConnectorTemplate.Name + " = ");
                        sbfx.AppendLine(value + ";");
                    }
                }
                {
                    //special case, depends on LightType
                    string sOutputStruct;

                    if (thisNode.outputConnectors.Count != 0)
                    {
                        sOutputStruct = "\tS" + sName + "_Output " + sName + sGuid + "_Output;";
                        sbfx.AppendLine(sOutputStruct);
                    }
                    {
                        string sPixObjectName, sFuction;
                        // A node with outputs but no inputs is called with only its output struct.
                        // All other nodes get input and output structs.
                        if (thisNode.inputConnectors.Count == 0 && thisNode.outputConnectors.Count != 0)
                        {
                            //is a light, call it as a function
                            sbfx.Append("\t" + sName + "(" + sName + sGuid + "_Output");
                        }
                        else
                        {
                            sPixObjectName = sName;
                            if (thisNode.nodeTemplate.ShaderPrograms.Count > 0)
                            {
                                // If the shader program text contains "$LightType", the called
                                // name gets lightType appended. Name "Shade" with lightType
                                // "Point" becomes "ShadePoint", and a null lightType leaves the
                                // name unchanged.
                                sFuction = GetShaderProgramFromString(thisNode, dynamicDependencies);
                                if (sFuction.Contains("$LightType"))
                                {
                                    sPixObjectName += lightType;
                                }
                            }
                            sbfx.Append("\t" + sPixObjectName + "(" + sName + sGuid + "_Input, " + sName + sGuid + "_Output");
                        }
                        // InstanceId is added as the last argument only for templates that need
                        // it.
                        if (thisNode.nodeTemplate.NeedInstanceId)
                        {
                            sbfx.Append(", InstanceId");
                        }
                        sbfx.AppendLine(");");

                        // Returning here keeps program-backed nodes out of the default-output
                        // block below.
                        return;
                    }
                }
            }
            {
                string sOutputStruct;
                // Nodes without a shader program get only an output variable. TYPE_Default nodes
                // set the field from a named default constant. Others set their first template
                // output connector to that connector's DefaultValue.
                if (thisNode.nodeTemplate.OutputConnectors.Count != 0)
                {
                    sOutputStruct = "\tS" + sName + "_Output " + sName + sGuid + "_Output;";
                    sbfx.AppendLine(sOutputStruct);

                    //default value: In case the user doesn't connectsome inputs
                    if (thisNode.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.TYPE_Default)
                    {
                        //in shader3 no connection is done to the output field,
                        //the field is just set to a defaul value, just do the same.
                        foreach (NodeTemplate.Connector connector in thisNode.nodeTemplate.OutputConnectors)
                        {
                            sbfx.AppendLine("\t" + sName + sGuid + "_Output." + sName + " = " + sName + "_Output_" + sName + "_Default;");
                        }
                    }
                    else
                    {
                        sbfx.AppendLine("\t" + sName + sGuid + "_Output." + thisNode.nodeTemplate.OutputConnectors[0].Name
                                           + "=" + thisNode.nodeTemplate.OutputConnectors[0].DefaultValue + ";");
                    }
                }
            }
        }


        #region DS/HS

        /// <summary>
        /// Returns true when the value feeding input traces back, through any chain of connections,
        /// to a PSInput or PSIn output named Binormal or Tangent. A null input, an exposed
        /// constant, or an unconnected input returns false.
        /// </summary>
        private bool CheckDependsOnTangentSpace(InputConnector input)
        {
            if (input == null)
            {
                return false;
            }
            string connectorType = input.ConnectorTemplate.Type;

            // Constant connector
            if (input.IsExposed)
            {
                return false;
            }

            MaterialDocument doc = m_document;
            NodeConnection connectedTo = doc.GetNodeConnectionFromNodeInputConnector(input);

            if (connectedTo == null)
            {
                return false;
            }
            INode node = connectedTo.From.Owner;


            // For each connection arriving at the source node, all of that node's input connectors
            // are checked recursively, and the first positive result returns true.
            for (int i = 0; i < doc.ConnectionElements.Count; i++)
            {
                if (doc.ConnectionElements[i].To != null &&
                    doc.ConnectionElements[i].To.Owner == node)
                {
                    foreach (InputConnector connector in doc.ConnectionElements[i].To.Owner.inputConnectors)
                    {
                        bool tangentSpaceConnected = CheckDependsOnTangentSpace(connector);
                        if (tangentSpaceConnected)
                        {
                            return true;
                        }
                    }
                }
            }

            string sName = node.Name;
            string sGuid = GetNodeID(node);


            if (node.nodeTemplate == null)
            {
                return false;
            }

            if (node.nodeTemplate.Name == "PSInput" || node.nodeTemplate.Name == "PSIn")
            {
                string connection = connectedTo.From.Name;
                // Only these two exact names count. A connection from the input node's "Normal"
                // output returns false.
                if (connection == "Binormal" || connection == "Tangent")
                {
                    return true;
                }
            }

            return false;
        }

        #endregion



    }
}
