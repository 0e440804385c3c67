/*
 * Generates shader source text for one material: the interpolant structs passed from the vertex
 * stage to the pixel stage, the vertex shader built from the vertex node graph, per-node helper
 * structs and functions, texture sampling wrappers, tessellation structs, and technique blocks.
 * BuildVertexToFragment produces the interpolant list. DumpVertexToFragment, DumpVertexShader and
 * CreateInOutStructs_Tessellation turn that list into struct declarations and OUT assignments.
 * DumpTechnique then concatenates those pieces into the effect builder and follows them with a
 * TECHNIQUE block. The flags m_bUsesDefaultVS and m_bUseTessellation switch several methods to
 * aliases or empty output. m_v2fDumped and the nodeFunctionsDumped lists stop the same struct or
 * function from being emitted twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.MaterialEditorModel;

namespace G2materialpacker
{
	partial class ZMaterialPacker
	{
		/// <summary>
		/// Builds the interpolant list: HPosition at SV_POSITION comes first, then each input as a
		/// float4 with TEXCOORD semantics numbered in input order. For example,
		/// ["Position","Normal"] gives HPosition:SV_POSITION, Position:TEXCOORD0 and
		/// Normal:TEXCOORD1. An empty list yields only HPosition, and duplicate inputs each get
		/// their own slot.
		/// </summary>
		List<VertexToFragment> BuildVertexToFragment(List<string> inputs)
		{
			List<VertexToFragment> vertexToFragment = new List<VertexToFragment>();
			VertexToFragment HPosition = new VertexToFragment();
			HPosition.Name = "HPosition";
			HPosition.Format = "float4";
			HPosition.Semantic = "SV_POSITION";
			vertexToFragment.Add(HPosition);

			int dataSemantic = 0;
			foreach (string input in inputs)
			{
				VertexToFragment out_v2f = new VertexToFragment();
				out_v2f.Name = input;
				out_v2f.Format = "float4";
				out_v2f.Semantic = "TEXCOORD" + dataSemantic;
				++dataSemantic;
				vertexToFragment.Add(out_v2f);
			}

			return vertexToFragment;
		}
		
		void DumpTechnique(System.Text.StringBuilder sbfx, string layerName, string pixelShaderName, string vertexShaderName, System.Text.StringBuilder pixelShader, System.Text.StringBuilder vertexShader, System.Text.StringBuilder v2f, bool bIncludePS)
		{
			// Passes an empty tessellation builder, so the technique gets no hull or domain lines.
			DumpTechnique(sbfx, layerName, pixelShaderName, vertexShaderName, pixelShader, vertexShader, new System.Text.StringBuilder(), v2f, bIncludePS);
		}

		/// <summary>
		/// Appends the struct and shader texts, then a one-pass TECHNIQUE block that names only the
		/// stages present. The technique name is layerName followed by the document subtype, so
		/// layer "ZPass" with subtype "X" gives "ZPassX".
		/// </summary>
		void DumpTechnique(System.Text.StringBuilder sbfx, string layerName, string pixelShaderName, string vertexShaderName, System.Text.StringBuilder pixelShader, System.Text.StringBuilder vertexShader,  System.Text.StringBuilder tessellationShaders, System.Text.StringBuilder v2f, bool bIncludePS)
		{
			// With the default vertex shader, no pixel shader and no tessellation text, there is
			// nothing of this material's own to reference, so nothing at all is appended, not even
			// the struct text.
			if (m_bUsesDefaultVS && !bIncludePS && tessellationShaders.Length == 0)
			{
				return;
			}

			string computername = m_document.ObjectType;
			string subtypename = m_document.ObjectSubType;
			string techniquename = layerName + subtypename;

			sbfx.AppendLine("// ---------------------------------------------------------------------------");
			sbfx.Append(v2f); // All v2f structs are dumped in sbfx so people can reuse them for technique variations.
			sbfx.Append(pixelShader); // All techniques are basically just variations in the output v2f struct. The
			sbfx.Append(vertexShader); // pixel shaders and vertex shaders are reusable, ordering is determined by time of creation.
            if (tessellationShaders != null)
            {
                sbfx.Append(tessellationShaders);
            }
			sbfx.AppendLine();

			sbfx.AppendLine("TECHNIQUE(" + techniquename + ")");
			sbfx.AppendLine("{");
			sbfx.AppendLine("\tpass p0");
			sbfx.AppendLine("\t{");
			// The vertex text is empty when DumpVertexShader returns early (default VS or no end
			// node); in that case no VERTEX_SHADER line is written.
			if (vertexShader.Length != 0)
			{
				sbfx.AppendLine("\t\tVERTEX_SHADER(" + vertexShaderName + ")");
			}
            if (tessellationShaders != null && tessellationShaders.Length != 0)
            {
                // Hull and domain names are the layer name plus _HS and _DS, the same names
                // DumpTechnique_Tessellation uses.
                sbfx.AppendLine("\t\tHULL_SHADER(" + layerName + "_HS)");
                sbfx.AppendLine("\t\tDOMAIN_SHADER(" + layerName + "_DS)");
            }
			if (bIncludePS)
			{
				sbfx.AppendLine("\t\tPIXEL_SHADER(" + pixelShaderName + ")");
			}
			sbfx.AppendLine("\t}");
			sbfx.AppendLine("}");
			sbfx.AppendLine();
		}

		/// <summary>
		/// Returns either full struct declarations for a layer's interpolants or, under
		/// tessellation or the default VS, #define aliases to predefined structs. Both forms cover
		/// the base name and its Clip6 variant together.
		/// </summary>
		System.Text.StringBuilder DumpVertexToFragment(string layerNameFull, List<VertexToFragment> v2f, bool bForceFullv2f)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			string layerName = layerNameFull;
			// Strips the Clip6 suffix so "ZPassClip6" and "ZPass" share the base name "ZPass" and
			// are treated as one layer.
			if (layerName.EndsWith("Clip6"))
			{
				layerName = layerName.Substring(0, layerName.Length - "Clip6".Length);
			}

			// Tessellation just output the same v2f structure as it was passed as input
			if (m_bUseTessellation || m_bUsesDefaultVS)
			{
				string overrideName = "";
				if (m_bUseTessellation)
				{
					overrideName = "v2fFull";
				}
				else if (bForceFullv2f)
				{
					overrideName = "v2fFull";
				}
				// We optimize for not only reducing memory and data transfer, but also reducing 
				//  scratch space usage
				else switch (layerName)
					{
						case "ZPass":
							overrideName = "v2fHPosOnly";
							break;
						case "RainMap":
						case "Simple":
							overrideName = "v2fHPosAndPos";
							break;
						case "WireFrame":
							if (m_bUseTessellation)
							{
								overrideName = "v2fFull";
							}
							else
							{
								overrideName = "v2fHPosAndPos";
							}
							break;
						default:
							overrideName = "v2fFull";
							break;
					}

				result.AppendLine("#define v2f" + layerName + " " + overrideName);
				result.AppendLine("#define v2f" + layerName + "Clip6 " + overrideName + "Clip6");

				return result;
			}

			// m_v2fDumped is keyed by the stripped layer name, so a layer's structs are emitted
			// once; later calls return an empty builder, which DumpTechnique appends harmlessly.
			if (m_v2fDumped.Contains(layerName))
			{
				return result;
			}
			m_v2fDumped.Add(layerName);

			System.Text.StringBuilder body = new System.Text.StringBuilder();
			// ZPass without forcing declares only HPosition, whatever the list holds.
			if (layerName == "ZPass" && !bForceFullv2f)
			{
				body.AppendLine("\tfloat4\tHPosition: SV_POSITION;");
			}
			else
			{
				foreach (VertexToFragment v in v2f)
				{
					body.AppendLine("\t" + v.Format + "\t" + v.Name + ": " + v.Semantic + ";");
				}
			}

			result.AppendLine();
			result.AppendLine("struct v2f" + layerName);
			result.AppendLine("{");
			result.Append(body);
			result.Append("};");
			result.AppendLine();

			// The Clip6 variant repeats the same body and adds clip0 and clip1, two float4 members
			// on SV_ClipDistance0 and SV_ClipDistance1; the vertex shader's CalcClip6Planes call
			// fills them.
			result.AppendLine("struct v2f" + layerName + "Clip6");
			result.AppendLine("{");
			result.Append(body);
			for (int i = 0; i < 2; i++)
			{
				result.AppendFormat("\tfloat4 clip{0} : SV_ClipDistance{0};\n", i);
			}
			result.Append("};");

			return result;
		}

		/// <summary>
		/// Emits HLSL that copies every field except HPosition from input[i] into a three-element
		/// TSControlPointInput array, looping over the three control points.
		/// </summary>
		void AddTransferToIntermediateTessellationStruct(System.Text.StringBuilder shader, string layerName, List<VertexToFragment> inputsUsedByPixelShader)
		{
			shader.AppendLine("\tTSControlPointInput intermediate[3];");
			shader.AppendLine("\tfor(int i = 0; i < 3; ++i)");
			shader.AppendLine("\t{");

			foreach (VertexToFragment i2v in inputsUsedByPixelShader)
			{
				if (i2v.Name == "HPosition")
				{
					continue;
				}
				shader.AppendLine("\t\tintermediate[i]." + i2v.Name + " = input[i]." + i2v.Name + ";");
			}

			shader.AppendLine("\t}");
		}

		/// <summary>
		/// Declares a zero-initialised OUT of the given struct type and copies fields from an HLSL
		/// variable named result.
		/// </summary>
		void AddTransferToOutputTessellationShader(System.Text.StringBuilder shader, string layerName, List<VertexToFragment> inputsUsedByPixelShader, string vertexToFragment)
		{
			shader.AppendLine("\t" + vertexToFragment + " OUT = (" + vertexToFragment + ") 0;");

			foreach (VertexToFragment i2v in inputsUsedByPixelShader)
			{
				if (i2v.Name == "HPosition")
				{
					continue;
				}
				// Any layer whose name starts with ZPass, including ZPassClip6, also skips
				// Position, matching the position-only ZPass structs.
				if (layerName.StartsWith("ZPass"))
				{
					if(i2v.Name == "Position") continue;
				}
				shader.AppendLine("\tOUT." + i2v.Name + " = result." + i2v.Name + ";");
			}
		}
		
		/// <summary>
		/// Generates the vertex shader. For each interpolant, BuildInputConnectorValue evaluates
		/// the vertex end node's connector of the same name into an expression. Helper text
		/// collects in nodeFunctions and the nodes it visits collect in nodeElements. The text is
		/// laid out as signature, prologue, helper text, OUT assignments, an optional Clip6 call,
		/// and the return.
		/// </summary>
		System.Text.StringBuilder DumpVertexShader(string layerName, string v2fName, List<VertexToFragment> inputsUsedByPixelShader, Set<ResourceID> dynamicDependencies, bool bVsClip6 = false)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			// We don't dump any VS when using _VS_Standard1TCBT, it will be used from the shader database in MaterialEffectIfc
			if (m_bUsesDefaultVS)
			{
				return result;
			}

			Node endNode = GetEndNode(ShaderType.VertexShader);

			if(endNode == null)
			{
				return result;
			}

			List<INode> nodeElements = new List<INode>();
			List<string> nodeFunctionsDumped = new List<string>();

			// The Clip6 variant returns the Clip6 struct, so "v2fZPass" becomes "v2fZPassClip6".
			string outv2fName = v2fName;
			if (bVsClip6)
			{
				outv2fName += "Clip6";
			}

			// For vertex shaders we are lucky, since the connector type for output is always the
			// same as for the input v2f. This allows us to generate the vertex shader by traversing
			// the nodes directly and not worry about naming conflicts.
			var shaderName = layerName + "_VS";

            bool bOutputViewSpacePosition = false;
            string viewSpacePosition = "";
            
			StringBuilder output = new StringBuilder();
			StringBuilder nodeFunctions = new StringBuilder();
			// HPosition is skipped here because it is computed from the Position expression rather
			// than from its own connector.
			foreach (VertexToFragment v in inputsUsedByPixelShader)
			{
				// Skip outputting HPosition, as it gets calculated seperately afterwards.
				if(v.Semantic == "SV_POSITION")
					continue;

				string val = BuildInputConnectorValue(
					endNode.GetInputConnectorFromName(v.Name),
					nodeFunctions,
					null,
					nodeElements,
					nodeFunctionsDumped,
					v.Format,
					dynamicDependencies);
				output.AppendLine("\tOUT." + v.Name + " = " + val + ";");

				if (v.Name == "Position")
				{
                    bOutputViewSpacePosition = true;
                    viewSpacePosition = val;
					
					// The Position expression is multiplied by the projection matrix to give
					// HPosition, and the same expression is kept as the view-space position for
					// the Clip6 plane call.
					output.AppendLine("\tOUT.HPosition = mul(" + val + ", cbSharedPerViewData.mProjection);");
				}

				output.AppendLine();
			}

			// When Position is not among the interpolants, its connector is still evaluated as
			// float4, so HPosition and the clip planes always have a source expression.
			if(!bOutputViewSpacePosition)
			{
				string val = BuildInputConnectorValue(
					endNode.GetInputConnectorFromName("Position"),
					nodeFunctions,
					null,
					nodeElements,
					nodeFunctionsDumped,
					"float4",
					dynamicDependencies);
				viewSpacePosition = val;
				
				output.AppendLine("\tOUT.HPosition = mul(" + val + ", cbSharedPerViewData.mProjection);");
			}

			string instanceIdParameters = "";
			// An InstanceId parameter is added if any visited node's template needs it; the first
			// match is enough. Only the standard and generic signatures include it, not the sprite
			// ones.
			foreach (Node node in nodeElements)
			{
				if (node.nodeTemplate.NeedInstanceId)
				{
					instanceIdParameters = ", uint InstanceId : SV_InstanceID";
					break;
				}
			}

			result.AppendLine();
			result.AppendLine("#if defined(_VERTEX_SHADER)");

			// These six classes, tested on m_actualPrimitiveClass, take a raw input. Under
			// C_ENABLE_SEPERATE_COLOR_STREAM it is decompressed through DecompressVertex_ followed
			// by the class name; otherwise it is used as is.
			bool IsSpecialPrimitive =
				(m_actualPrimitiveClass == "Standard" ||
				m_actualPrimitiveClass == "StandardUV2" || m_actualPrimitiveClass == "StandardUV3" || m_actualPrimitiveClass == "StandardUV4" ||
				m_actualPrimitiveClass == "StandardWeighted" || m_actualPrimitiveClass == "StandardLinked"
				);

			if (IsSpecialPrimitive)
			{
				string line = String.Format("{0} {1}(a2v INRaw{2})\r\n{{", outv2fName, shaderName, instanceIdParameters);
				result.AppendLine(line);
				result.AppendLine("\t" + outv2fName + " OUT=(" + outv2fName + ")0;");			
				result.AppendLine("\r\n\t#ifdef C_ENABLE_SEPERATE_COLOR_STREAM");
				result.AppendLine("\ta2v IN = DecompressVertex_" + m_actualPrimitiveClass + "(INRaw);");				
				result.AppendLine("\t#else");
				result.AppendLine("\ta2v IN = INRaw;");
				result.AppendLine("\t#endif");
			}
			else if (m_primitiveClass == "SpriteParticle" || m_primitiveClass == "SpriteParticleVelocity")
			{
				// Will return SpriteVertex or SpriteVertexClip6
				string line = String.Format("{0} {1}(a2v IN, uint vertexID : SV_VertexID)\r\n{{", outv2fName, shaderName);
				result.AppendLine(line);
				var call = String.Format("\tGenerateSpriteVertex_SA(srvParticles, vertexID, IN);", new object[] { });
				result.AppendLine(call);
				result.AppendLine();
				result.AppendLine("\t" + outv2fName + " OUT=(" + outv2fName + ")0;");
			}
			else if (m_primitiveClass == "SpriteParticle_AO" || m_primitiveClass == "SpriteParticleVelocity_AO")
			{
				// Will return SpriteVertex or SpriteVertexClip6
				string line = String.Format("{0} {1}(a2v IN, uint vertexID : SV_VertexID)\r\n{{", outv2fName, shaderName);
				result.AppendLine(line);
				var call = String.Format("\tGenerateSpriteVertex_AO(srvParticles, vertexID, IN);", new object[] { });
				result.AppendLine(call);
				result.AppendLine();
				result.AppendLine("\t" + outv2fName + " OUT=(" + outv2fName + ")0;");
			}
			else
			{
				string line = String.Format("{0} {1}(a2v IN{2})\r\n{{", outv2fName, shaderName, instanceIdParameters);
				result.AppendLine(line);
				result.AppendLine("\t" + outv2fName + " OUT=(" + outv2fName + ")0;");
			}

			// The helper text collected during traversal is placed ahead of the OUT assignments
			// built from the same traversal.
			result.Append(nodeFunctions);
			result.Append(output);

			if (bVsClip6)
			{
				// viewSpacePosition is empty only if the Position evaluation returned an empty
				// string. In that case an error is reported and the clip call is omitted, but the
				// function is still closed and returned.
				if ("" == viewSpacePosition)
				{
					PrintError("Clip6 Failed to find Viewspace Position: Please tell shaderadmin");
				}
				else
				{
					result.AppendFormat("\tCalcClip6Planes(OUT.clip0, OUT.clip1, {0});\n", viewSpacePosition);
				}

			}
			result.AppendLine("\treturn OUT;");
			result.AppendLine("}");
			result.AppendLine("#endif // _VERTEX_SHADER");

			return result;
		}

		/// <summary>
		/// Maps a texture type name to its dimension token; "2D" makes GenerateTextureFunction pass
		/// uvw.xy. Any other type asserts and returns null.
		/// </summary>
		string GenerateTextureDimensionString(string texture_type)
		{
			switch (texture_type)
			{
				case "Texture2D":
					return "2D";
				case "Texture3D":
					return "3D";
				case "TextureCube":
					return "CUBE";
				default:
					G2Debug.Assert(false);
					return null;
			}
		}

		/// <summary>
		/// Maps the filter mode to its filter token; any value outside the three cases asserts and
		/// returns null.
		/// </summary>
		string GenerateFilterModeString(FilterMode filterMode)
		{
			switch (filterMode)
			{
				case FilterMode.POINT:
					return "FILTER_MIN_MAG_MIP_POINT";
				case FilterMode.LINEAR:
					return "FILTER_MIN_MAG_MIP_LINEAR";
				case FilterMode.ANISOTROPIC:
					return "FILTER_MIN_MAG_MIP_ANISOTROPIC";
				default:
					G2Debug.Assert(false);
					return null;
			}
		}

		string GenerateWrapModeString(WrapMode wrapMode)
		{
			return wrapMode.ToString();
		}

		/// <summary>
		/// Turns a float into identifier-safe text using invariant formatting. For example, -1.5
		/// becomes "m1_5" and 1E+20 becomes "1Ep20".
		/// </summary>
		string FloatToAlphaNumeric(float x)
		{
			return x.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', '_').Replace('-', 'm').Replace('#', 'h').Replace('+', 'p');
		}


		/// <summary>
		/// Emits a wrapper "float4 name(float3 uvw, float lod)" that samples the texture map
		/// followed by textureName. In BIAS mode it uses Sample(sampler, uv) when the optimization
		/// holds and SampleBias(sampler, uv, lod) otherwise; other modes use SampleLevel. The lod
		/// argument is added when the optimization is off or the mode is SELECT.
		/// </summary>
		string GenerateTextureFunction(Node node, NodeTemplate nodeTemplate, string functionName, string textureName, string textureDimension, SamplerState samplerState)
		{
			bool bUseSampleOptimization = true;
			{
				InputConnector input = node.GetInputConnectorFromName("LOD");
				// Without a LOD connector the optimization stays on. With one, the connector must
				// be unconnected, not exposed in either form, and hold a constant of zero.
				if (input != null)
				{
					float constant_value = 0.0f;
					// If TryParse fails, constant_value is left at 0, so unparsable text counts as
					// zero.
					float.TryParse(input.Value, out constant_value);
					bUseSampleOptimization = input.ConnectionGuid.Count == 0 && !input.IsExposed && !input.IsExposedUnrolled && constant_value == 0.0f;
				}
			}

			StringBuilder textureFunction = new StringBuilder();
			textureFunction.AppendLine("float4 " + functionName + "(float3 uvw, float lod)");
			textureFunction.AppendLine("{");
			textureFunction.Append("\treturn map" + textureName + ".");
			if (samplerState.LodMode == LodMode.BIAS)
			{
				if (bUseSampleOptimization)
				{
					textureFunction.Append("Sample(");
				}
				else
				{
					textureFunction.Append("SampleBias(");
				}
			}
			else
			{
				textureFunction.Append("SampleLevel(");
			}

			textureFunction.Append(node.SamplerState.CalculateSamplerName());
			if (textureDimension == "2D")
			{
				textureFunction.Append(", uvw.xy");
			}
			else
			{
				textureFunction.Append(", uvw");
			}

			if (!bUseSampleOptimization || samplerState.LodMode == LodMode.SELECT)
			{
				textureFunction.Append(", lod");
			}

			textureFunction.AppendLine(");");
			textureFunction.AppendLine("}");

			return textureFunction.ToString();
		}

		/// <summary>
		/// Maps each GUID listed on any expose connector, across every shader type's node list, to
		/// the node owning that connector. When a GUID appears twice, the first node found is kept.
		/// DumpNodeFunctions uses the map to resolve reference connectors.
		/// </summary>
		Dictionary<Guid, Node> CreateNodeReferenceMap(MaterialDocument doc)
		{
			Dictionary<Guid, Node> referenceMap = new Dictionary<Guid, Node>();
			foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
			{
				List<INode> nodeElements = doc.GetNodeElements(shaderType);
				foreach (Node node in nodeElements)
				{
					foreach (ExposeConnector exposeConnector in node.exposeConnectors)
					{
						foreach (Guid connectedGuid in exposeConnector.ConnectionGuid)
						{
							if (!referenceMap.ContainsKey(connectedGuid))
							{
								referenceMap.Add(connectedGuid, node);
							}
						}
					}
				}
			}
			return referenceMap;
		}

		/// <summary>
		/// Emits prototypes for Symbol nodes, then for each not-yet-dumped name its input and
		/// output structs, exposed globals and function code. Bodies for PostProcessProgram nodes
		/// come last. The caller's nodes list is sorted in place. nodeFunctionsDumped persists
		/// across calls to keep function names unique.
		/// </summary>
		StringBuilder DumpNodeFunctions(List<INode> nodes, List<string> nodeFunctionsDumped, Set<ResourceID> dynamicDependencies, Dictionary<INode, INode> nodeToHead, Dictionary<Guid, Node> referenceMap)
		{
			StringBuilder result = new StringBuilder();
			// The comparator moves PostProcess nodes ahead of all others; List.Sort is not stable,
			// so order within each group may change.
			nodes.Sort(delegate (INode n1, INode n2)
			{
                if ((n1.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PostProcess) != (n2.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PostProcess))
                {
					if (n1.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PostProcess)
						return -1;
					return 1;
				}
				return 0;
			});

			result.AppendLine("// ---------------------------------------------------------------------------");
			foreach (Node node in nodes)
			{
				// Symbol prototypes are written before any bodies, so code later in the text can
				// call these functions before they are defined.
				if (node.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.Symbol)
				{
					result.AppendLine("float4 " + (node as INode).Name + "(float4 input);");
				}
			}

			result.AppendLine("// ---------------------------------------------------------------------------");

			foreach (Node unnamedNode in nodes)
			{
				// Create a function for the node.
				string functionName = (unnamedNode as INode).Name;

				if (!nodeFunctionsDumped.Contains(functionName))
				{
					nodeFunctionsDumped.Add(functionName);

					NodeTemplate template = (unnamedNode as INode).nodeTemplate;

					result.AppendLine("// ---------------------------------------------------------------------------");
					// The code builder does not use global connector name so we must have an input and output
					// structure that has the variable type and name in them and not the global name.
					string inputName = "S" + functionName + "_Input";
					string outputName = "S" + functionName + "_Output";

					// The input struct uses template types and local connector names, and is
					// skipped for nodes with no inputs and for PostProcessProgram nodes. Each
					// exposed input also gets a global named after the node and connector, so node
					// "Tint1" with connector "Color" gives "Tint1_Color".
					if ((unnamedNode as INode).inputConnectors.Count != 0 && (unnamedNode as INode).nodeTemplate.NodeType != NodeTemplate.eNODETYPE.PostProcessProgram)
					{
						result.AppendLine();
						result.AppendLine("struct " + inputName + " {");
						foreach (InputConnector inputNode in (unnamedNode as INode).inputConnectors)
						{
							if (inputNode.ConnectorTemplate != null)
							{
								result.AppendLine("\t" + inputNode.ConnectorTemplate.Type + "\t" + inputNode.ConnectorTemplate.Name + ";");
							}
						}
						result.AppendLine("};");

						bool bFoundExposed = false;
						foreach (InputConnector inputNode in (unnamedNode as INode).inputConnectors)
						{
							if (inputNode.ConnectorTemplate != null && inputNode.IsExposed)
							{
								string name = (unnamedNode as INode).Name + "_" + inputNode.ConnectorTemplate.Name;

								result.AppendLine(inputNode.ConnectorTemplate.Type + "\t" + name + ";");
								bFoundExposed = true;
							}
						}

						if (bFoundExposed)
						{
							result.AppendLine("");
						}
					}
					// Symbol nodes get no output struct; they only have the prototype above.
					if ((unnamedNode as INode).outputConnectors.Count != 0 && (unnamedNode as INode).nodeTemplate.NodeType != NodeTemplate.eNODETYPE.Symbol)
					{
						result.AppendLine();
						result.AppendLine("struct " + outputName + " {");
						foreach (OutputConnector outputNode in (unnamedNode as INode).outputConnectors)
						{
							if (outputNode.ConnectorTemplate != null)
							{
								result.AppendLine("\t" + outputNode.ConnectorTemplate.Type + "\t" + outputNode.ConnectorTemplate.Name + ";");
							}
						}
						result.AppendLine("};");
					}

					result.AppendLine();

					string functionCode = string.Empty;
					if (unnamedNode as INode != null)
					{
						if ((unnamedNode as INode).nodeTemplate != null)
						{
							// For a sampler node, each connected reference connector is resolved
							// through referenceMap to a texture node, whose first expose
							// connector's ValueType sets the dimension. The wrapper is named after
							// the node and connector, so node "Samp0" with connector "Tex" gives
							// "Samp0_Tex".
							if ((unnamedNode as INode).nodeTemplate.NodeType == NodeTemplate.eNODETYPE.SAMPLER)
							{
								// Differs for different nodes, need data from reference connector. Need to lookup
								// reference table made by the inverse reference map.
								foreach (ReferenceConnector connector in (unnamedNode as INode).referenceConnectors)
								{
									// For now these are single only
									G2Debug.Assert(connector.ConnectionGuid.Count <= 1);
									if (connector.ConnectionGuid.Count > 0)
									{
										Guid connectedGuid = connector.ConnectionGuid[0];
										if (referenceMap.ContainsKey(connectedGuid))
										{
											Node connectedNode = referenceMap[connectedGuid];
											string textureDimension = GenerateTextureDimensionString((connectedNode.exposeConnectors[0] as IConnector).ValueType);
											functionCode += GenerateTextureFunction(
												unnamedNode,
												(unnamedNode as INode).nodeTemplate,
												(unnamedNode as INode).Name + "_" + connector.Name,
												(connectedNode as INode).Name,
												textureDimension,
												unnamedNode.SamplerState
											);
										}
										else
										{
											G2Debug.Assert(false);
										}
									}
								}
							}

							// Template program text is appended after any sampler wrappers, and
							// the program's ID is recorded as a dynamic dependency.
							if ((unnamedNode as INode).nodeTemplate.ShaderPrograms.Count > 0)
							{
								functionCode += GetShaderProgramFromString(unnamedNode, dynamicDependencies);
								dynDependUtil.AddDynamicDependency(GetShaderProgramID(unnamedNode), true);
							}
						}
					}
					if ((unnamedNode as INode).nodeTemplate != null && functionCode != string.Empty)
					{
						// Placeholders are replaced in sequence by plain text substitution: $Input
						// and $Output become the struct names, $Name and $Function the function
						// name, $SamplerName the sampler name, and $ followed by a reference name
						// the connected node's name.
						functionCode = functionCode.Replace("$Input", inputName);
						functionCode = functionCode.Replace("$Output", outputName);
						functionCode = functionCode.Replace("$Name", functionName);
						functionCode = functionCode.Replace("$Function", functionName);
						if ((unnamedNode as INode).nodeTemplate.NodeType == NodeTemplate.eNODETYPE.SAMPLER)
						{
							string samplerName = unnamedNode.SamplerState.CalculateSamplerName();
							functionCode = functionCode.Replace("$SamplerName", samplerName);
						}

						foreach (ReferenceConnector reference in (unnamedNode as INode).referenceConnectors)
						{
							if (reference.ConnectionGuid.Count > 0)
							{
								Guid connectedGuid = reference.ConnectionGuid[0];
								if (referenceMap.ContainsKey(connectedGuid))
								{
									functionCode = functionCode.Replace("$" + reference.Name, referenceMap[connectedGuid].Name);
								}
							}
						}

						result.AppendLine(functionCode);
					}
				}
			}

			result.AppendLine("// ---------------------------------------------------------------------------");
			// Each PostProcessProgram node produces a float4 function named after its entry in
			// nodeToHead, which must contain every such node or the indexer throws. The Output
			// expression's helper text is written directly into result, and fresh local lists mean
			// its helpers are not checked against nodeFunctionsDumped.
			foreach (INode n in nodes)
			{
				if (n.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PostProcessProgram)
				{
					List<INode> nodeElements = new List<INode>();
					List<string> localFunctionsDumped = new List<string>();

					INode outputNode = nodeToHead[n];
					result.AppendLine("float4 " + outputNode.Name + "(float4 input)");
					result.AppendLine("{");
					string expressionA = BuildInputConnectorValue(
						n.GetInputConnectorFromName("Output"),
						result,
						null,
						nodeElements,
						localFunctionsDumped,
						"float4",
						dynamicDependencies);
					result.AppendLine("\treturn " + expressionA + ";");
					result.AppendLine("}");
				}
			}
			result.AppendLine("// ---------------------------------------------------------------------------");

			return result;
		}

		/// <summary>
		/// Writes the include into the shared m_sbfx builder.
		/// </summary>
		void AddGlobalWaterInc()
		{
			m_sbfx.AppendLine("#include \"WaterCommon.h\"");
			m_sbfx.AppendLine();
		}

		/// <summary>
		/// Returns a separate technique named layer plus subtype plus "_Tessellation", using the
		/// _VS_TESSELLATION, _PS, _HS and _DS names. Hull and domain stages are always listed; the
		/// vertex stage only when its text is non-empty, and the pixel stage only when bIncludePS
		/// is set.
		/// </summary>
		System.Text.StringBuilder DumpTechnique_Tessellation(string layerName, System.Text.StringBuilder vertexShader, bool bIncludePS)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			string computername = m_document.ObjectType;
			string subtypename = m_document.ObjectSubType;
			string techniquename = layerName + subtypename;
			string pixelShaderName = layerName + "_PS";
			string vertexShaderName = layerName + "_VS_TESSELLATION";
			string hullShaderName = layerName + "_HS";
			string domainShaderName = layerName + "_DS";

			result.AppendLine();
			result.AppendLine("TECHNIQUE(" + techniquename + "_Tessellation)");
			result.AppendLine("{");
			result.AppendLine("\tpass p0");
			result.AppendLine("\t{");
			if (vertexShader.Length != 0)
			{
				result.AppendLine("\t\tVERTEX_SHADER(" + vertexShaderName + ")");
			}
			if (bIncludePS)
			{
				// For ZPass the pixel shader line is wrapped in #ifndef _XBOX360, so it is dropped
				// when that symbol is defined.
				if (layerName == "ZPass")
				{
					result.AppendLine("#ifndef _XBOX360");
				}

				result.AppendLine("\t\tPIXEL_SHADER(" + pixelShaderName + ")");

				if (layerName == "ZPass")
				{
					result.AppendLine("#endif");
				}
			}
			result.AppendLine("\t\tHULL_SHADER(" + hullShaderName + ")");
			result.AppendLine("\t\tDOMAIN_SHADER(" + domainShaderName + ")");
			result.AppendLine("\t}");
			result.AppendLine("}");
			result.AppendLine();
			return result;
		}

		/// <summary>
		/// Declares three structs per layer, _HULL_INPUT, _HULL_OUTPUT and _DOMAIN_OUTPUT, and
		/// defines _VERTEX_OUTPUT and _DOMAIN_INPUT as aliases for the hull input and hull output.
		/// ZPass without forcing gives float4 InPosition:POSITION, float3 OutPosition:POSITION and
		/// float4 HPosition:SV_POSITION.
		/// </summary>
		System.Text.StringBuilder CreateInOutStructs_Tessellation(string layerName, List<VertexToFragment> v2f, bool bForceFullv2f)
		{
			StringBuilder result = new StringBuilder();

			// Not used when using the default VS.
			if (m_bUsesDefaultVS)
			{
				return result;
			}


			result.AppendLine();
			result.AppendLine("struct " + layerName + "_HULL_INPUT");
			result.AppendLine("{");

			// To reuse the name v2f we change the semantics accordingly.
			if (layerName == "ZPass" && !bForceFullv2f)
			{
				result.AppendLine("\tfloat4\tInPosition: POSITION;");
			}
			else
			{
				foreach (VertexToFragment v in v2f)
				{
					string semantic = v.Semantic;
					string name = v.Name;
					// Every SV_POSITION entry gets POSITION, but only the one named HPosition is
					// renamed to InPosition.
					if (semantic == "SV_POSITION")
					{
						semantic = "POSITION";
						if (name == "HPosition")
						{
							name = "InPosition";
						}
					}
					result.AppendLine("\t" + v.Format + "\t" + name + ": " + semantic + ";");
				}
			}


			result.AppendLine("};");

			result.AppendLine();
			result.AppendLine("struct " + layerName + "_HULL_OUTPUT");
			result.AppendLine("{");
			if (layerName == "ZPass" && !bForceFullv2f)
			{
				result.AppendLine("\tfloat3\tOutPosition: POSITION;");
			}
			else
			{
				foreach (VertexToFragment v in v2f)
				{
					string semantic = v.Semantic;
					string name = v.Name;
					string format = v.Format;
					// In the hull output, the SV_POSITION entry is also narrowed to float3, and
					// HPosition is renamed OutPosition.
					if (semantic == "SV_POSITION")
					{
						semantic = "POSITION";
						if (name == "HPosition")
						{
							name = "OutPosition";
						}
						format = "float3";
					}
					result.AppendLine("\t" + format + "\t" + name + ": " + semantic + ";");
				}
			}
			result.AppendLine("};");
			result.AppendLine();

			result.AppendLine("struct " + layerName + "_DOMAIN_OUTPUT");
			result.AppendLine("{");
			if (layerName == "ZPass" && !bForceFullv2f)
			{
				result.AppendLine("\tfloat4\tHPosition: SV_POSITION;");
			}
			else
			{
				// The domain output keeps the original names, formats and semantics, giving the
				// same layout as the full interpolant struct.
				foreach (VertexToFragment v in v2f)
				{
					string semantic = v.Semantic;
					string name = v.Name;
					string format = v.Format;
					result.AppendLine("\t" + format + "\t" + name + ": " + semantic + ";");
				}
			}
			result.AppendLine("};");
			result.AppendLine();

			result.AppendLine("#define " + layerName + "_VERTEX_OUTPUT " + layerName + "_HULL_INPUT");
			result.AppendLine("#define " + layerName + "_DOMAIN_INPUT " + layerName + "_HULL_OUTPUT");

			return result;
		}
	}
}
