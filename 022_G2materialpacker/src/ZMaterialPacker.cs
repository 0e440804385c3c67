/*
 * Builds one material's shader. It loads the material document, prunes unused objects, validates
 * it and gathers subroutines, stopping with an error at the first step that fails. It then reads
 * the vertex and pixel node graphs and the pixel-shader end node's inputs to set the m_bUses*
 * flags, the sprite-particle type and the primitive class. Using those flags, it appends
 * HLSL-style effect text to the shared m_sbfx builder in this order: includes, info comments, the
 * a2v define, node functions, then one technique per pass (ZPass, Emissive variants, RainMap,
 * Deferred2 variants, Decal variants, WireFrame variants and Simple). Every pass feeds resource
 * IDs into one include set, which is written out with the build info when a destination is given.
 * Flags are only ever set to true here, so the generation steps depend on the detection steps
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO.Compression;
using RENNOTIX;
using RENNOTIX.Tools;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.MaterialEditorModel;

namespace G2materialpacker
{
	partial class ZMaterialPacker
	{
		/// <summary>
		/// Returns false after printing an error when loading, pruning, validation or subroutine
		/// gathering fails, or when the pixel-shader end node is missing. Otherwise it returns
		/// true. A null destinationID still generates all the fx text but skips writing build info.
		/// </summary>
		private bool BuildShader(ResourceID sourceID, ResourceID destinationID)
		{
			// PruneUnused and GatherSubroutines take the document by ref, so later connection
			// lookups on pDocument use whatever object those calls leave in it.
			MaterialDocument pDocument = LoadMaterialDocumentFromFile(sourceID);
			if (null == pDocument)
			{
				PrintError(String.Format("Could not load file: '{0}'.", sourceID));
				return false;
			}

			if (false == PruneUnused(ref pDocument))
			{
				PrintError("Could not prune unused objects from file: " + sourceID);
				return false;
			}

			if (false == ValidateFile(pDocument))
			{
				PrintError("Could not validate file: " + sourceID);
				return false;
			}

			// One map is shared by both DumpNodeFunctions calls below, so the global and
			// vertex-shader function dumps see the same node-to-node mapping that
			// GatherSubroutines filled.
			Dictionary<INode, INode> pIdentityToPortabilityMap = new Dictionary<INode, INode>();
			if (false == GatherSubroutines(ref pDocument, ref pIdentityToPortabilityMap))
			{
				PrintError("Could not gather subroutines from file: " + sourceID);
				return false;
			}

			// find special vertex shader nodes in graph and set some flags accordingly
			foreach (INode pNode in m_document.NodeElementsVS)
			{
				// The loop stops at the first node whose template matches any of the three names,
				// so at most one of these settings is made here. For example, a DOFOverrideZ node
				// listed before a VSSpriteParticle node leaves m_eUsesSpriteParticleVS at its
				// earlier value. Nodes without a template are skipped.
				if (null != pNode.nodeTemplate)
				{
					if ("DOFOverrideZ" == pNode.nodeTemplate.Name)
					{
						m_bUsesDOFOverride = true;
						break;
					}
					else if ("VSSpriteParticle" == pNode.nodeTemplate.Name || "VSSpriteParticleVelocity" == pNode.nodeTemplate.Name)
					{
						m_eUsesSpriteParticleVS = ESpriteParticleMaterialType.ScreenAligned;
						break;
					}
					else if ("VSSpriteParticleAO" == pNode.nodeTemplate.Name)
					{
						m_eUsesSpriteParticleVS = ESpriteParticleMaterialType.ArbitraryOriented;
						break;
					}
				}
			}
			foreach (INode pNode in m_document.NodeElements)
			{
				// This loop has no break, so every node is checked and reflection, refraction,
				// water disturbance and disabled instancing can all be set together.
				if (null != pNode.nodeTemplate)
				{
					if ("Sampler2DReflection" == pNode.nodeTemplate.Name)
					{
						m_bUsesReflection = true;
					}
					else if ("Sampler2DRefraction" == pNode.nodeTemplate.Name || "Sampler2DRefractionAberation" == pNode.nodeTemplate.Name || "Sampler2DRefractionPoint" == pNode.nodeTemplate.Name)
					{
						m_bUsesRefraction = true;
					}
					else if ("Sampler2DWaterDisturbance" == pNode.nodeTemplate.Name)
					{
						m_bUsesWaterDisturbance = true;
					}

					if (pNode.nodeTemplate.DisableInstancing)
					{
						m_bDisableInstancing = true;
					}
				}
			}

			// determine valid surfaces/inputs override the use of the shader on the specified surface
			Node pEndNodeDiscard = GetEndNode(ShaderType.PixelShader);
			// Discard counts as used when the input is wired or when its constant is negative.
			// float.TryParse writes 0 when the text does not parse, so the 1.0f start value is
			// replaced either way. A constant of "-1" sets the flag, while "0", "1" or unparsable
			// text do not.
			InputConnector pInputConnectorDiscard = pEndNodeDiscard.GetInputConnectorFromName("Discard");
			NodeConnection pNodeConnectionDiscard = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorDiscard);
			float fDiscardValue = 1.0f;
			float.TryParse(pInputConnectorDiscard.GetValue(), out fDiscardValue);
			if (null != pNodeConnectionDiscard || fDiscardValue < 0.0f)
			{
				m_bUsesDiscard = true;
			}

			Node pEndNodeAlpha = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorAlpha = pEndNodeAlpha.GetInputConnectorFromName("Alpha");
			NodeConnection pNodeConnectionAlpha = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlpha);
			float fAlphaValue = 1.0f;
			// Alpha counts as used when wired or when its constant is anything but exactly 1. A
			// constant of "0.5" sets the flag, and unparsable text reads as 0 and so sets it too.
			float.TryParse(pInputConnectorAlpha.GetValue(), out fAlphaValue);
			if (null != pNodeConnectionAlpha || fAlphaValue != 1.0f)
			{
				m_bUsesAlpha = true;
			}


			Node pEndNodeAlphaDecalNormal = GetEndNode(ShaderType.PixelShader);
			// AlphaDecalNormal, AlphaDecalSpecular and AlphaDecalSpecularPower below follow the
			// same rule as Alpha: the input is wired, or it holds a constant other than 1.
			InputConnector pInputConnectorAlphaDecalNormal = pEndNodeAlphaDecalNormal.GetInputConnectorFromName("AlphaDecalNormal");
			NodeConnection pNodeConnectionAlphaDecalNormal = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlphaDecalNormal);
			float fAlphaDecalNormalValue = 1.0f;
			float.TryParse(pInputConnectorAlphaDecalNormal.GetValue(), out fAlphaDecalNormalValue);
			if (null != pNodeConnectionAlphaDecalNormal || fAlphaDecalNormalValue != 1.0f)
			{
				m_bUsesAlphaDecalNormal = true;
			}


			Node pEndNodeAlphaDecalSpecularColor = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorAlphaDecalSpecularColor = pEndNodeAlphaDecalSpecularColor.GetInputConnectorFromName("AlphaDecalSpecular");
			NodeConnection pNodeConnectionAlphaDecalSpecularColor = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlphaDecalSpecularColor);
			float fAlphaDecalSpecularColorValue = 1.0f;
			float.TryParse(pInputConnectorAlphaDecalSpecularColor.GetValue(), out fAlphaDecalSpecularColorValue);
			if (null != pNodeConnectionAlphaDecalSpecularColor || fAlphaDecalSpecularColorValue != 1.0f)
			{
				m_bUsesAlphaDecalSpecularColor = true;
			}


			Node pEndNodeAlphaDecalSpecularPower = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorAlphaDecalSpecularPower = pEndNodeAlphaDecalSpecularPower.GetInputConnectorFromName("AlphaDecalSpecularPower");
			NodeConnection pNodeConnectionAlphaDecalSpecularPower = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlphaDecalSpecularPower);
			float fAlphaDecalSpecularPowerValue = 1.0f;
			float.TryParse(pInputConnectorAlphaDecalSpecularPower.GetValue(), out fAlphaDecalSpecularPowerValue);
			if (null != pNodeConnectionAlphaDecalSpecularPower || fAlphaDecalSpecularPowerValue != 1.0f)
			{
				m_bUsesAlphaDecalSpecularPower = true;
			}


			Node pEndNodeAlphaDecalEmissive = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorAlphaDecalEmissive = pEndNodeAlphaDecalEmissive.GetInputConnectorFromName("AlphaDecalEmissive");
			NodeConnection pNodeConnectionAlphaDecalEmissive = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlphaDecalEmissive);
			float fAlphaDecalEmissiveValue = 1.0f;
			float.TryParse(pInputConnectorAlphaDecalEmissive.GetValue(), out fAlphaDecalEmissiveValue);
			// For AlphaDecalEmissive only a wired input counts. The parsed constant is never
			// compared.
			if (null != pNodeConnectionAlphaDecalEmissive)
			{
				m_bUsesAlphaDecalEmissive = true;
			}


			// The hair flag later picks the f2Deferred2Hair output struct and the
			// PackDeferredDataHair call in the deferred passes.
			m_bUsesLightModelSkin = CheckUsesSkin(pDocument);
			m_bUsesLightModelHair = CheckUsesHair(pDocument);


			Node pEndNodeEmissive = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorEmissive = pEndNodeEmissive.GetInputConnectorFromName("Emissive");
			NodeConnection pNodeConnectionEmissive = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorEmissive);
			// Emissive is compared as text, so only the exact string "0,0,0" counts as unused. A
			// value such as "0, 0, 0" with spaces, or "0.0,0,0", sets the flag.
			if (null != pNodeConnectionEmissive || pInputConnectorEmissive.GetValue() != "0,0,0")
			{
				m_bUsesEmissive = true;
			}


			Node pEndNodeTesselationHeight = GetEndNode(ShaderType.PixelShader);
			InputConnector pInputConnectorTesselationHeight = pEndNodeTesselationHeight.GetInputConnectorFromName("TesselationHeight");
			NodeConnection pNodeConnectionTesselationHeight = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorTesselationHeight);
			// Tessellation is switched on only by a wired TesselationHeight input. A constant on
			// that input has no effect.
			if (null != pNodeConnectionTesselationHeight)
			{
				m_bUseTessellation = true;
			}

			// fx file
			m_sbfx.AppendLine("// Generated by MaterialPacker.cs");
			m_sbfx.AppendLine("#include \"common.fx\"");
			m_sbfx.AppendLine("#include \"commongenerated.fx\"");
			m_sbfx.AppendLine("#include \"commontessellation.fx\"");
			// The particle include is added only when the vertex-graph scan found a
			// sprite-particle node.
			if (m_eUsesSpriteParticleVS != ESpriteParticleMaterialType.NotASpriteParticleMaterial)
			{
				m_sbfx.AppendLine("#include \"particles.fx\"");
			}

			m_sbfx.AppendLine();
			m_sbfx.AppendLine("// Shader info:");
			// The info lines are comments in the output and change nothing else. The water and
			// tessellation flags also call AddGlobalWaterInc and AddGlobalPhongTessellationFuncs
			// at this point, ahead of the node functions and techniques. m_bUsesLighting and
			// m_bUsesDefaultVS are read here but are not set in this method.
			if (m_bUsesReflection) m_sbfx.AppendLine("// Uses Reflection");
			if (m_bUsesRefraction) m_sbfx.AppendLine("// Uses Refraction");
			if (m_bUsesLighting) m_sbfx.AppendLine("// Uses Lighting");
			if (m_bUsesEmissive) m_sbfx.AppendLine("// Uses Emissive");
			if (m_bUsesDiscard) m_sbfx.AppendLine("// Uses Discard");
			if (m_bUsesAlpha) m_sbfx.AppendLine("// Uses Alpha");
			if (m_bUsesAlphaDecalNormal) m_sbfx.AppendLine("// Uses AlphaDecalNormal");
			if (m_bUsesAlphaDecalSpecularColor) m_sbfx.AppendLine("// Uses AlphaDecalSpecularColor");
			if (m_bUsesAlphaDecalSpecularPower) m_sbfx.AppendLine("// Uses AlphaDecalSpecularPower");
			if (m_bUsesAlphaDecalEmissive) m_sbfx.AppendLine("// Uses AlphaDecalEmissive");
			if (m_bUsesLightModelSkin) m_sbfx.AppendLine("// Uses LightModelSkin");
			if (m_bUsesLightModelHair) m_sbfx.AppendLine("// Uses LightModelHair");
			if (m_bUsesWaterDisturbance)
			{
				m_sbfx.AppendLine("// Uses WaterDisturbance");
				AddGlobalWaterInc();
			}
			if (m_bUsesDefaultVS) m_sbfx.AppendLine("// Uses DefaultVS");
			if (m_bUsesDOFOverride) m_sbfx.AppendLine("// Uses DOFOverride");
			if (m_bUseTessellation)
			{
				m_sbfx.AppendLine("// Uses Tessellation");
				AddGlobalPhongTessellationFuncs();
			}
			if (m_bDisableInstancing)
			{
				m_sbfx.AppendLine("// Instancing Disabled");
			}

			// find primitive type
			{
				// Only the first VS_INPUT node decides the class, and any VS_INPUT name not in the
				// list falls back to "Standard". If the vertex graph has no VS_INPUT node,
				// m_primitiveClass keeps whatever it held before.
				bool bUseUVs = false;
				bool bIsParticle = false;
				foreach (INode pNode in m_document.NodeElementsVS)
				{
					if (null != pNode.nodeTemplate && pNode.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.VS_INPUT)
					{
						string s = pNode.nodeTemplate.Name;
						if ("VSInputStandardWeighted" == s) { m_primitiveClass = "StandardWeighted"; break; }
						else if ("VSInputStandardLinked" == s) { m_primitiveClass = "StandardLinked"; break; }
						else if ("VSInputHairDynamic" == s) { m_primitiveClass = "HairDynamic"; break; }
						else if ("VSInputSpriteParticle" == s) { m_primitiveClass = "SpriteParticle"; bIsParticle = true; break; }
						else if ("VSInputSpriteRain" == s) { m_primitiveClass = "SpriteRain"; break; }
						else if ("VSInputSpriteParticleVelocity" == s) { m_primitiveClass = "SpriteParticleVelocity"; bIsParticle = true; break; }
						else if ("VSInputStandardUV2" == s) { m_primitiveClass = "StandardUV2"; bUseUVs = true; break; }
						else if ("VSInputStandardUV3" == s) { m_primitiveClass = "StandardUV3"; bUseUVs = true; break; }
						else if ("VSInputStandardUV4" == s) { m_primitiveClass = "StandardUV4"; bUseUVs = true; break; }

						m_primitiveClass = "Standard";
						break;
					}
				}

				// A "SpriteParticle" or "SpriteParticleVelocity" input is switched to
				// "SpriteParticle_AO" when any VSSpriteParticleAO node exists anywhere in the
				// vertex graph. For example, VSInputSpriteParticle plus VSSpriteParticleAO gives
				// "SpriteParticle_AO".
				if (bIsParticle)
				{
					foreach (INode pNode in m_document.NodeElementsVS)
					{
						if (null == pNode.nodeTemplate)
							continue;

						string str = pNode.nodeTemplate.Name;
						if ("VSSpriteParticleAO" == str)
						{
							m_primitiveClass = "SpriteParticle_AO";
							break;
						}
					}
				}

				// The define is written with the class as found, before the UV collapse below, so
				// a VSInputStandardUV3 material gets "#define a2v a2v_StandardUV3". Nothing is
				// written when m_bUsesDefaultVS is set.
				if (false == m_bUsesDefaultVS)
				{
					m_sbfx.AppendLine();
					m_sbfx.AppendLine("#define a2v a2v_" + m_primitiveClass);
					m_sbfx.AppendLine();
				}

				// m_actualPrimitiveClass keeps the detected class, for example "StandardUV3". For
				// UV inputs, m_primitiveClass is then reset to "Standard".
				m_actualPrimitiveClass = m_primitiveClass;
				if (bUseUVs)
				{
					// for rendering a UV material, all classes are the same (really it can only use Default to emit UV mesh rendering.)
					m_primitiveClass = "Standard";
				}
			}

			// The include set is passed to the node dumps, every BuildInputConnectorValue call,
			// and the vertex-shader, tessellation and tessellation-input helpers below. It ends up
			// in WriteBuildInfo.
			Set<ResourceID> includes = new Set<ResourceID>();
			Dictionary<Guid, Node> pNodeRefMap = CreateNodeReferenceMap(m_document);
			{
				// dump global node functions
				List<string> defaultInputs = new List<string>();
				// defaultInputs is shared only by the global and vertex-shader function dumps.
				// Every pass below builds its own fresh input list starting from "Position".
				m_sbfx.Append(DumpNodeFunctions(m_document.NodeElements, defaultInputs, includes, pIdentityToPortabilityMap, pNodeRefMap));

				// dump vs node functions
				m_sbfx.AppendLine("#if defined(_VERTEX_SHADER)");
				// The vertex-shader node functions sit inside an _VERTEX_SHADER preprocessor
				// guard, so they take part only when that symbol is defined.
				m_sbfx.Append(DumpNodeFunctions(m_document.NodeElementsVS, defaultInputs, includes, pIdentityToPortabilityMap, pNodeRefMap));
				m_sbfx.AppendLine("#endif //_VERTEX_SHADER");									
		
				// make sure we have end node
				Node pEndNode = GetEndNode(ShaderType.PixelShader);
				// A missing end node fails the build here. This same end node supplies every
				// connector used by the passes below.
				if (null == pEndNode)
				{
					PrintError("No EndNode in BuildShader");
					return false;
				}

				// get input connectors
				pInputConnectorDiscard = pEndNode.GetInputConnectorFromName("Discard");
				pInputConnectorAlpha = pEndNode.GetInputConnectorFromName("Alpha");
				pInputConnectorAlphaDecalNormal = pEndNode.GetInputConnectorFromName("AlphaDecalNormal");
				InputConnector pInputConnectorAlphaDecalSpecular = pEndNode.GetInputConnectorFromName("AlphaDecalSpecular");
				pInputConnectorAlphaDecalSpecularPower = pEndNode.GetInputConnectorFromName("AlphaDecalSpecularPower");
				pInputConnectorAlphaDecalEmissive = pEndNode.GetInputConnectorFromName("AlphaDecalEmissive");

				// get node connections
				pNodeConnectionDiscard = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorDiscard);
				pNodeConnectionAlpha = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorAlpha);


				// write out ZPass            
				if (m_bUsesDiscard || false == m_bUsesDefaultVS)
				{
					// ZPass is written when discard is used or when the material has its own
					// vertex shader. With discard the pixel shader only clips; without it the
					// pixel body stays empty and bDependsOnZPassCode is false.
					StringBuilder sbfxPSZPass = new StringBuilder();
					List<INode> pNodesCurrentDefaultZPass = new List<INode>();
					List<string> defaultInputsZPass = new List<string>();
					defaultInputsZPass.Add("Position");
					string pass = "ZPass";
					string passV2f = "v2f" + pass;
					string passPS = pass + "_PS";
					string passVS = pass + "_VS";
					bool bDependsOnZPassCode = m_bUsesDiscard;
					if (m_bUsesDiscard)
					{
						sbfxPSZPass.AppendLine();
						sbfxPSZPass.AppendLine("#if defined(_PIXEL_SHADER)");
						sbfxPSZPass.AppendLine("void " + passPS + "(" + passV2f + " IN)");
						sbfxPSZPass.AppendLine("{");
						if (m_bUsesDiscard)
						{
							// HLSL clip drops the pixel when its argument is below zero, so a
							// Discard value of -1 removes the pixel and 0 keeps it.
							string sValue = BuildInputConnectorValue(pInputConnectorDiscard, sbfxPSZPass, null, pNodesCurrentDefaultZPass, defaultInputsZPass, "float1", includes);
							sbfxPSZPass.AppendLine("	clip((" + sValue + ").x);");
						}

						sbfxPSZPass.AppendLine("}");
						sbfxPSZPass.AppendLine("#endif //_PIXEL_SHADER");
					}

					List<VertexToFragment> psSemanticsZPass = BuildVertexToFragment(defaultInputsZPass);
					// The true argument marks the ZPass interpolants as depending on Position.
					StringBuilder sbfxPSItrpntsZPass = DumpVertexToFragment(pass, psSemanticsZPass, true/*depends on Position*/);
					StringBuilder sbfxVSZPass = DumpVertexShader(pass, passV2f, psSemanticsZPass, includes, false);
					StringBuilder vsAddDataZPass = new StringBuilder();
					DumpTechnique(m_sbfx, pass, passPS, passVS, sbfxPSZPass, sbfxVSZPass, vsAddDataZPass, sbfxPSItrpntsZPass, bDependsOnZPassCode);
				}



				// passCount indexes v2fExtEmissive and rises only when a pass is actually written.
				// The n-th written pass therefore takes the n-th suffix, not the suffix at its
				// position in passTypesEmissive.
				int passCount = 0;

				// write out passes based on variants passTypesEmissive
				foreach (string passType in passTypesEmissive)
				{
					pInputConnectorEmissive = pEndNode.GetInputConnectorFromName("Emissive");
					pNodeConnectionEmissive = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorEmissive);

					bool bIsDecalPass = false;
					// A pass counts as a decal pass when its type name contains "Decal" anywhere.
					if (passType.Contains("Decal")) bIsDecalPass = true;

					// Traced through, a non-decal pass is written only when m_bUsesEmissive is
					// set. A decal pass is written when either m_bUsesEmissive or
					// m_bUsesAlphaDecalEmissive is set.
					if ((m_bUsesEmissive && (!m_bUsesAlphaDecalEmissive || !bIsDecalPass)) || (bIsDecalPass && m_bUsesAlphaDecalEmissive))
					{
						// write out emissive and alpha
						StringBuilder sbfxPSEmissive = new StringBuilder();
						List<INode> pNodesCurrentDefaultEmissive = new List<INode>();
						List<string> defaultInputsEmissive = new List<string>();
						defaultInputsEmissive.Add("Position");
						// Tessellation inputs join the list before any value is built. The same
						// list later drives BuildVertexToFragment and AddTessellation for this
						// pass.
						if (m_bUseTessellation)
						{
							AddTesselationInputs(defaultInputsEmissive, includes);
						}

						string pass = "Emissive";
						string passExt = pass + passType;
						string passV2fExt = v2fExtEmissive[passCount++];
						string passV2f = "v2f" + pass + passV2fExt;
						if (bIsDecalPass)
						{
							// Decal variants use an interpolant struct name ending in "Decal", so
							// they do not share the struct of the non-decal pass with the same
							// suffix.
							passV2f = passV2f + "Decal";
						}

						string passPS = passExt + "_PS";
						string passVS = passExt + "_VS";
						// A Clip6 variant is handled by the vertex shader when tessellation is off
						// and by AddTessellation when it is on, never by both.
						bool bClip6 = ("Clip6" == passType);
						bool bClip6NoTess = (bClip6 && !m_bUseTessellation);
						bool bTessClip6 = (bClip6 && m_bUseTessellation);
						bool bDependsOnZPassCode = true;
						sbfxPSEmissive.AppendLine();
						sbfxPSEmissive.AppendLine("#if defined(_PIXEL_SHADER)");
						sbfxPSEmissive.AppendLine("f2s " + passPS + "(" + passV2f + " IN)");
						sbfxPSEmissive.AppendLine("{");
						sbfxPSEmissive.AppendLine("	f2s OUT=(f2s)0;");


						// emissive
						string sEmissiveCol = BuildInputConnectorValue(pInputConnectorEmissive, sbfxPSEmissive, null, pNodesCurrentDefaultEmissive, defaultInputsEmissive, "float3", includes);
						sbfxPSEmissive.AppendLine("	OUT.col.rgb = CalculateEmissive(IN.Position, " + sEmissiveCol + ");");

						// build clip/dither mask
						if (m_bUsesDiscard)
						{
							string sValue = BuildInputConnectorValue(pInputConnectorDiscard, sbfxPSEmissive, null, pNodesCurrentDefaultEmissive, defaultInputsEmissive, "float1", includes);
							// Dither passes add the dither mask to the discard value before
							// clipping. Without discard they still clip on the mask alone.
							if ("Dither" == passType)
								sbfxPSEmissive.AppendLine("	clip((" + sValue + ").x + CalculateDitherMask(IN.Position));");
							else
								sbfxPSEmissive.AppendLine("	clip((" + sValue + ").x);");
						}
						else if ("Dither" == passType)
						{
							sbfxPSEmissive.AppendLine("	clip(CalculateDitherMask(IN.Position));");
						}

						// write out alpha
						if (bIsDecalPass)
						{
							string sAlpha = BuildInputConnectorValue(pInputConnectorAlphaDecalEmissive, sbfxPSEmissive, null, pNodesCurrentDefaultEmissive, defaultInputsEmissive, "float1", includes);
							sbfxPSEmissive.AppendLine("	OUT.col.a = saturate(" + sAlpha + ");");
						}
						else if (pNodeConnectionAlpha != null)
						{
							string sAlpha = BuildInputConnectorValue(pInputConnectorAlpha, sbfxPSEmissive, null, pNodesCurrentDefaultEmissive, defaultInputsEmissive, "float1", includes);
							sbfxPSEmissive.AppendLine("	OUT.col.a = saturate(" + sAlpha + ");");
						}
						else
						{
							sbfxPSEmissive.AppendLine("	OUT.col.a = 1;");
						}

						sbfxPSEmissive.AppendLine("	return OUT;");
						sbfxPSEmissive.AppendLine("}");
						sbfxPSEmissive.AppendLine("#endif //_PIXEL_SHADER");

						// The interpolant list is built after the pixel body, so it includes
						// whatever the value builders put into defaultInputsEmissive.
						List<VertexToFragment> psSemanticsEmissive = BuildVertexToFragment(defaultInputsEmissive);
						StringBuilder sbfxPSItrpntsEmissive = DumpVertexToFragment(pass + passType, psSemanticsEmissive, false);
						StringBuilder sbfxVSPSItrpntEmissive = DumpVertexShader(pass + passType, passV2f, psSemanticsEmissive, includes, bClip6NoTess);
						StringBuilder sbfxTessItrpntsEmissive = AddTessellation(pass + passType, passV2f, psSemanticsEmissive, pNodesCurrentDefaultEmissive, defaultInputsEmissive, includes, false, true, bTessClip6);
						DumpTechnique(m_sbfx, pass + passType, passPS, passVS, sbfxPSEmissive, sbfxVSPSItrpntEmissive, sbfxTessItrpntsEmissive, sbfxPSItrpntsEmissive, bDependsOnZPassCode);

					} // if uses emissive

				}

				// RainMap is written for every material whatever the flags. Its inputs always
				// include TexCoords0, but its pixel body is written only when discard is used.
				StringBuilder sbfxPSRainMap = new StringBuilder();
				List<INode> pNodesCurrentDefaultRainMap = new List<INode>();
				List<string> defaultInputsRainMap = new List<string>();
				defaultInputsRainMap.Add("Position");
				defaultInputsRainMap.Add("TexCoords0");
				string passRainMap = "RainMap";
				string passV2fRainMap = "v2f" + passRainMap;
				string passPSRainMap = passRainMap + "_PS";
				string passVSRainMap = passRainMap + "_VS";

				if (m_bUsesDiscard)
				{
					sbfxPSRainMap.AppendLine();
					sbfxPSRainMap.AppendLine("#if defined(_PIXEL_SHADER)");
					sbfxPSRainMap.AppendLine("f2s " + passPSRainMap + "(" + passV2fRainMap + " IN)");
					sbfxPSRainMap.AppendLine("{");
					sbfxPSRainMap.AppendLine("	f2s OUT=(f2s)0;");
					sbfxPSRainMap.AppendLine("	ComputeRainMap(OUT, IN.Position);");
					string sValue = BuildInputConnectorValue(pInputConnectorDiscard, sbfxPSRainMap, null, pNodesCurrentDefaultRainMap, defaultInputsRainMap, "float1", includes);
					sbfxPSRainMap.AppendLine("	clip((" + sValue + ").x);");
					sbfxPSRainMap.AppendLine("	return OUT;");
					sbfxPSRainMap.AppendLine("}");
					sbfxPSRainMap.AppendLine("#endif //_PIXEL_SHADER");
				}

				List<VertexToFragment> psSemanticsRainMap = BuildVertexToFragment(defaultInputsRainMap);
				// m_bUsesDiscard decides both the interpolant dependency and the ZPass-code
				// dependency of RainMap.
				StringBuilder sbfxPSItrpntsRainMap = DumpVertexToFragment(passRainMap, psSemanticsRainMap, m_bUsesDiscard/*depends on TexCoords*/);
				StringBuilder sbfxVSPSItrpntRainMap = DumpVertexShader(passRainMap, passV2fRainMap, psSemanticsRainMap, includes, false);				
				DumpTechnique(m_sbfx, passRainMap, passPSRainMap, passVSRainMap, sbfxPSRainMap, sbfxVSPSItrpntRainMap, sbfxPSItrpntsRainMap, m_bUsesDiscard/*depends on TexCoords*/);

				// write out passes based passTypesDeferred
				passCount = 0;
				foreach (string passType in passTypesDeferred)
				{
					InputConnector pInputConnectorLighting = pEndNode.GetInputConnectorFromName("Lighting");
					NodeConnection pNodeConnectionLighting = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorLighting);

					// No deferred pass is written unless the end node's Lighting input is wired.
					if (null != pNodeConnectionLighting)
					{
						StringBuilder sbfxPSDeferred = new StringBuilder();
						List<INode> pNodesCurrentDefaultDeferred = new List<INode>();
						List<string> defaultInputsDeferred = new List<string>();
						defaultInputsDeferred.Add("Position");
						// Dither variants get no tessellation inputs here and an empty
						// tessellation builder below.
						if (m_bUseTessellation && "Dither" != passType)
						{
							AddTesselationInputs(defaultInputsDeferred, includes);
						}

						string pass = "Deferred2";
						string passExt = pass + passType;
						string passV2fExt = v2fExtDeferred[passCount++];
						string passV2f = "v2f" + pass + passV2fExt;
						string passV2fPS = m_bUsesLightModelHair ? "f2Deferred2Hair" : "f2Deferred2";
						string passPS = passExt + "_PS";
						string passVS = passExt + "_VS";
						bool bClip6 = ("Clip6" == passType);
						bool bClip6NoTess = (bClip6 && !m_bUseTessellation);
						bool bTessClip6 = (bClip6 && m_bUseTessellation);
						bool bDependsOnZPassCode = true;
						sbfxPSDeferred.AppendLine();
						sbfxPSDeferred.AppendLine("#if defined(_PIXEL_SHADER)");
						sbfxPSDeferred.AppendLine(passV2fPS + " " + passPS + "(" + passV2f + " IN)");
						sbfxPSDeferred.AppendLine("{");
						sbfxPSDeferred.AppendLine("	" + passV2fPS + " OUT=(" + passV2fPS + ")0;");

						// These literals remain when the lighting node's template is not
						// "Lighting". In that case only Normal and DiffuseColor are built from the
						// node.
						string sNormal = "float3(0,0,1)";
						string sLightModel = "LIGHT_MODEL_STANDARD";
						string sDiffuseColor = "float3(1,0,0)";
						string sRainIntensity = "1.0";
						string sSpecularColor = "float3(0,0,0)";
						string sSpecular = "1.0";
						string sAOcclusion = "1.0";
						string sTranslucency = "0.0";
						string sHairDirection = "0.0";
						string sHairPSSpecIntens = "0.0";
						string sHairPSSpecShift = "0.0";
						string sHairSSSpecShift = "0.0";
						if (null != pNodeConnectionLighting)
						{
							INode pLightingNode = pNodeConnectionLighting.From.Owner;
							sNormal = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("Normal"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
							sDiffuseColor = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("DiffuseColor"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
							if (pLightingNode.nodeTemplate.Name == "Lighting")
							{
								// A wired LightModel replaces LIGHT_MODEL_STANDARD with its
								// expression. When the wired source is a LightModelHair or
								// LightModelSelector node, the four hair strings are also built
								// from it; otherwise they stay "0.0".
								InputConnector pInputConnectorLightModel = pLightingNode.GetInputConnectorFromName("LightModel");
								NodeConnection pNodeConnectionLightModel = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorLightModel);
								if (null != pNodeConnectionLightModel)
								{
									if (null != pInputConnectorLightModel)
									{
										sLightModel = BuildInputConnectorValue(pInputConnectorLightModel, sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);

										INode pNode = pNodeConnectionLightModel.From.Owner;
										if (pNode != null && (pNode.nodeTemplate.Name == "LightModelHair" || pNode.nodeTemplate.Name == "LightModelSelector"))
										{
											string sDirection = BuildInputConnectorValue(pNode.GetInputConnectorFromName("Direction"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
											string sN = BuildInputConnectorValue(pNode.GetInputConnectorFromName("Normal"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
											sHairDirection = "EncodeHairDirection(" + sN + ", " + sDirection + ")";

											sHairPSSpecIntens = BuildInputConnectorValue(pNode.GetInputConnectorFromName("PrimarySpecularIntensity"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
											sHairPSSpecShift = BuildInputConnectorValue(pNode.GetInputConnectorFromName("PrimarySpecularShift"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
											sHairSSSpecShift = BuildInputConnectorValue(pNode.GetInputConnectorFromName("SecondarySpecularShift"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
										}
									}
									else
									{
										sLightModel = "LIGHT_MODEL_STANDARD";
									}
								}
								sSpecularColor = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("SpecularColor"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float3", includes);
								sSpecular = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("SpecularPower"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);
								sAOcclusion = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("AmbientOcclusion"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);
								sTranslucency = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("TranslucencyIntensity"), sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);

								// RainIntensity is optional on the lighting node and falls back to
								// "1" when it is absent.
								InputConnector pInputConnectorRainIntensity = pLightingNode.GetInputConnectorFromName("RainIntensity");
								if (null != pInputConnectorRainIntensity)
								{
									sRainIntensity = BuildInputConnectorValue(pInputConnectorRainIntensity, sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);
								}
								else
								{
									sRainIntensity = "1";
								}
							}
						}

						// Without hair, the call gets OUT plus nine values, the last being the
						// literal 0.0f. With m_bUsesLightModelHair, four more follow: the encoded
						// hair direction, primary specular intensity, primary shift and secondary
						// shift.
						sbfxPSDeferred.AppendLine("	" + (m_bUsesLightModelHair ? "PackDeferredDataHair" : "PackDeferredData") + "(OUT, " + sNormal + ", " + sLightModel + ", " + sDiffuseColor + ", " + sRainIntensity + ", " + sSpecularColor + ", " + sSpecular + ", " + sAOcclusion + ", " + sTranslucency + ", 0.0f" + (m_bUsesLightModelHair ? ", " + sHairDirection + ", " + sHairPSSpecIntens + ", " + sHairPSSpecShift + ", " + sHairSSSpecShift : "") + ");");
						sbfxPSDeferred.AppendLine();

						if (m_bUsesDiscard)
						{
							string sValue = BuildInputConnectorValue(pInputConnectorDiscard, sbfxPSDeferred, null, pNodesCurrentDefaultDeferred, defaultInputsDeferred, "float1", includes);
							if ("Dither" == passType)
								sbfxPSDeferred.AppendLine("	clip((" + sValue + ").x + CalculateDitherMask(IN.Position));");
							else
								sbfxPSDeferred.AppendLine("	clip((" + sValue + ").x);");
						}
						else if ("Dither" == passType)
						{
							sbfxPSDeferred.AppendLine("	clip(CalculateDitherMask(IN.Position));");
						}
						// The clip-plane test is appended after the discard and dither clips in
						// every deferred pass.
						sbfxPSDeferred.AppendLine("	ApplyClipPlane(cbSharedPerViewData.vClipPlane, IN.Position);");

						sbfxPSDeferred.AppendLine("	return OUT;");
						sbfxPSDeferred.AppendLine("}");
						sbfxPSDeferred.AppendLine("#endif //_PIXEL_SHADER");

						List<VertexToFragment> psSemanticsDeferred = BuildVertexToFragment(defaultInputsDeferred);
						StringBuilder sbfxPSItrpntsDeferred = DumpVertexToFragment(pass + passType, psSemanticsDeferred, false);
						StringBuilder sbfxVSPSItrpntDeferred = DumpVertexShader(pass + passType, passV2f, psSemanticsDeferred, includes, bClip6NoTess);
						StringBuilder sbfxTessItrpntsDeferred = ("Dither" == passType) ? new StringBuilder() : AddTessellation(pass + passType, passV2f, psSemanticsDeferred, pNodesCurrentDefaultDeferred, defaultInputsDeferred, includes, false, true, bTessClip6);
						DumpTechnique(m_sbfx, pass + passType, passPS, passVS, sbfxPSDeferred, sbfxVSPSItrpntDeferred, sbfxTessItrpntsDeferred, sbfxPSItrpntsDeferred, bDependsOnZPassCode);

					} // if uses lighting
				}

				// write out decal passes
				foreach (string passType in passTypes)
				{
					// Decal passes need Alpha or one of the AlphaDecalNormal, AlphaDecalSpecular
					// or AlphaDecalSpecularPower flags, plus a wired Lighting input.
					// AlphaDecalEmissive alone writes none.
					if (m_bUsesAlpha || m_bUsesAlphaDecalNormal || m_bUsesAlphaDecalSpecularColor || m_bUsesAlphaDecalSpecularPower)
					{
						InputConnector pInputConnectorLighting = pEndNode.GetInputConnectorFromName("Lighting");
						NodeConnection pNodeConnectionLighting = pDocument.GetNodeConnectionFromNodeInputConnector(pInputConnectorLighting);
						if (null != pNodeConnectionLighting)
						{
							StringBuilder sbfxPSDeferred2 = new StringBuilder();
							List<INode> pNodesCurrentDefaultDeferred2 = new List<INode>();
							List<string> defaultInputsDeferred2 = new List<string>();
							defaultInputsDeferred2.Add("Position");

							string decalPass = "Decal" + passType;
							string passV2f = "v2f" + decalPass;
							string passPS = decalPass + "_PS";
							string passVS = decalPass + "_VS";
							sbfxPSDeferred2.AppendLine();
							sbfxPSDeferred2.AppendLine("#if defined(_PIXEL_SHADER)");
							sbfxPSDeferred2.AppendLine("f2Deferred2 " + passPS + "(" + passV2f + " IN)");
							sbfxPSDeferred2.AppendLine("{");
							sbfxPSDeferred2.AppendLine("	f2Deferred2 OUT=(f2Deferred2)0;");

							string sNormal = "float3(0,0,1)";
							string sDiffuseColor = "float3(1,0,0)";
							string sSpecularColor = "float3(0,0,0)";
							string sSpecular = "1.0";
							string sOcclusion = "1.0";
							string sAlpha = "1.0";
							// Each scalar keeps "1.0" only when the end node has no connector of
							// that name. A present but unwired connector is still passed to
							// BuildInputConnectorValue.
							if (null != pInputConnectorAlpha)
							{
								sAlpha = BuildInputConnectorValue(pInputConnectorAlpha, sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
							}

							string sNormalScalar = "1.0";
							if (null != pInputConnectorAlphaDecalNormal)
							{
								sNormalScalar = BuildInputConnectorValue(pInputConnectorAlphaDecalNormal, sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
							}

							string sSpecularColorScalar = "1.0";
							if (null != pInputConnectorAlphaDecalSpecular)
							{
								sSpecularColorScalar = BuildInputConnectorValue(pInputConnectorAlphaDecalSpecular, sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
							}

							string sSpecularPowerScalar = "1.0";
							if (null != pInputConnectorAlphaDecalSpecularPower)
							{
								sSpecularPowerScalar = BuildInputConnectorValue(pInputConnectorAlphaDecalSpecularPower, sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
							}

							INode pLightingNode = pNodeConnectionLighting.From.Owner;
							sNormal = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("Normal"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float3", includes);
							sDiffuseColor = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("DiffuseColor"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float3", includes);
							if (pLightingNode.nodeTemplate.Name == "Lighting")
							{
								sSpecularColor = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("SpecularColor"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float3", includes);
								sSpecular = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("SpecularPower"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
								sOcclusion = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("AmbientOcclusion"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
								string sTranslucency = BuildInputConnectorValue(pLightingNode.GetInputConnectorFromName("TranslucencyIntensity"), sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
							}

							// This call uses a different argument order from the deferred pass:
							// the normal scalar follows the normal, alpha follows the diffuse
							// colour, and the two specular scalars come last.
							sbfxPSDeferred2.AppendLine("	PackDeferredData(OUT, " + sNormal + ", " + sNormalScalar + ", " + sDiffuseColor + ", " + sAlpha + ", " + sSpecularColor + ", " + sSpecular + ", " + sOcclusion + ", " + sSpecularColorScalar + ", " + sSpecularPowerScalar + ");");
							sbfxPSDeferred2.AppendLine();

							if (m_bUsesDiscard)
							{
								string sValue = BuildInputConnectorValue(pInputConnectorDiscard, sbfxPSDeferred2, null, pNodesCurrentDefaultDeferred2, defaultInputsDeferred2, "float1", includes);
								if ("Dither" == passType)
									sbfxPSDeferred2.AppendLine("	clip((" + sValue + ").x + CalculateDitherMask(IN.Position));");
								else
									sbfxPSDeferred2.AppendLine("	clip((" + sValue + ").x);");
							}
							else if ("Dither" == passType)
							{
								sbfxPSDeferred2.AppendLine("	clip(CalculateDitherMask(IN.Position));");
							}
							sbfxPSDeferred2.AppendLine("	return OUT;");
							sbfxPSDeferred2.AppendLine("}");
							sbfxPSDeferred2.AppendLine("#endif //_PIXEL_SHADER");

							List<VertexToFragment> psSemanticsDeferred2 = BuildVertexToFragment(defaultInputsDeferred2);
							StringBuilder sbfxPSItrpnts = DumpVertexToFragment(decalPass, psSemanticsDeferred2, false);
							StringBuilder sbfxVSPSItrpnt = DumpVertexShader(decalPass, passV2f, psSemanticsDeferred2, includes, false);
							StringBuilder sbfxTessItrpnts = new StringBuilder();
							// Decal passes never get tessellation and always report a dependency
							// on ZPass code.
							DumpTechnique(m_sbfx, decalPass, passPS, passVS, sbfxPSDeferred2, sbfxVSPSItrpnt, sbfxTessItrpnts, sbfxPSItrpnts, true);

						} // if uses lighting
					} // if uses alpha, alpha decal
				} // end pass loop


				// write out wireframe passes based on variants List<string> passTypesWireframe
				passCount = 0;
				// Every wireframe variant is written, so passCount here always equals the loop
				// position in v2fExtWireframe. The pixel builder stays empty and the pass reports
				// no ZPass-code dependency.
				foreach (string passType in passTypesWireframe)
				{
					StringBuilder sbfxPSEmissive = new StringBuilder();
					List<INode> pNodesCurrentDefaultEmissive = new List<INode>();
					List<string> defaultInputsEmissive = new List<string>();
					defaultInputsEmissive.Add("Position");
					if (m_bUseTessellation)
					{
						AddTesselationInputs(defaultInputsEmissive, includes);
					}

					string pass = "WireFrame";
					string passExt = pass + passType;
					string passV2fExt = v2fExtWireframe[passCount++];
					string passV2f = "v2f" + pass + passV2fExt;

					string passPS = passExt + "_PS";
					string passVS = passExt + "_VS";
					bool bClip6 = ("Clip6" == passType);
					bool bClip6NoTess = (bClip6 && !m_bUseTessellation);
					bool bTessClip6 = (bClip6 && m_bUseTessellation);
					List<VertexToFragment> psSemanticsEmissive = BuildVertexToFragment(defaultInputsEmissive);
					StringBuilder sbfxPSItrpntsEmissive = DumpVertexToFragment(pass + passType, psSemanticsEmissive, false);
					StringBuilder sbfxVSPSItrpntEmissive = DumpVertexShader(pass + passType, passV2f, psSemanticsEmissive, includes, bClip6NoTess);
					StringBuilder sbfxTessItrpntsEmissive = AddTessellation(pass + passType, passV2f, psSemanticsEmissive, pNodesCurrentDefaultEmissive, defaultInputsEmissive, includes, false, true, bTessClip6);
					DumpTechnique(m_sbfx, pass + passType, passPS, passVS, sbfxPSEmissive, sbfxVSPSItrpntEmissive, sbfxTessItrpntsEmissive, sbfxPSItrpntsEmissive, /*depends on normal, PS constant*/false);
				}

				// write out simple pass
				{
					// The Simple pass is always written, with an empty pixel builder and no Clip6
					// handling.
					StringBuilder sbfxPSEmissive = new StringBuilder();
					List<INode> pNodesCurrentDefaultEmissive = new List<INode>();
					List<string> defaultInputsEmissive = new List<string>();
					defaultInputsEmissive.Add("Position");
					if (m_bUseTessellation)
					{
						AddTesselationInputs(defaultInputsEmissive, includes);
					}

					string pass = "Simple";
					string passV2f = "v2f" + pass;
					string passPS = pass + "_PS";
					string passVS = pass + "_VS";
					List<VertexToFragment> psSemanticsEmissive = BuildVertexToFragment(defaultInputsEmissive);
					StringBuilder sbfxPSItrpntsEmissive = DumpVertexToFragment(pass, psSemanticsEmissive, false);
					StringBuilder sbfxVSPSItrpntEmissive = DumpVertexShader(pass, passV2f, psSemanticsEmissive, includes, false);
					StringBuilder sbfxTessItrpntsEmissive = AddTessellation(pass, passV2f, psSemanticsEmissive, pNodesCurrentDefaultEmissive, defaultInputsEmissive, includes, false, true, false);
					DumpTechnique(m_sbfx, pass, passPS, passVS, sbfxPSEmissive, sbfxVSPSItrpntEmissive, sbfxTessItrpntsEmissive, sbfxPSItrpntsEmissive, /*depends on normal, PS constant*/false);
				}
			}
			// end fx file

			// write out info file
			if (null != destinationID)
			{
				WriteBuildInfo(destinationID, pDocument, true, includes);
			}

			return true;
		}
	}
}
