using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Resource;

namespace G2materialpacker
{
	partial class ZMaterialPacker
	{
		// Pass variants. The empty name is the plain pass; the pass loops test for "Dither",
		// "Clip6" and "Decal".
		static readonly string[] passTypes = { "", "Dither" };
		static readonly string[] passTypesEmissive = { "", "Dither", "Clip6", "Decal" };
		static readonly string[] passTypesDeferred = { "", "Dither", "Clip6" };
		static readonly string[] passTypesWireframe = { "", "Clip6" };

		// v2f suffix of each written pass, in the order of the tables above: a Clip6 pass reads
		// the plain pass's struct and a decal pass gets "Decal" appended by its loop.
		static readonly string[] v2fExtEmissive = { "", "Dither", "", "" };
		static readonly string[] v2fExtDeferred = { "", "Dither", "" };
		static readonly string[] v2fExtWireframe = { "", "" };

		// The X of the vertex input and vertex shader node pairs "VSInputX" and "VSX".
		static readonly string[] vsNodes = { "Standard", "StandardWeighted", "StandardLinked", "StandardUV2", "StandardUV3", "StandardUV4", "HairDynamic", "SpriteParticle", "SpriteParticleVelocity", "SpriteParticleAO", "SpriteRain" };

		IResourcePackerContext localErrorContext;
		DynamicDependencyUtility dynDependUtil = new DynamicDependencyUtility();
		bool m_bVerbose;
		string m_sTarget;
		List<string> m_sCharacterMaterials = new List<string>();

		MaterialDocument m_document;
		StringBuilder m_sbfx = new StringBuilder();
		List<string> m_v2fDumped = new List<string>();
		string m_primitiveClass = "Standard";
		string m_actualPrimitiveClass = "Standard";
		ESpriteParticleMaterialType m_eUsesSpriteParticleVS = ESpriteParticleMaterialType.NotASpriteParticleMaterial;

		bool m_bUsesDefaultVS;
		bool m_bUseTessellation;
		bool m_bUsesReflection;
		bool m_bUsesRefraction;
		bool m_bUsesWaterDisturbance;
		bool m_bUsesLighting;
		bool m_bUsesEmissive;
		bool m_bUsesDiscard;
		bool m_bUsesAlpha;
		bool m_bUsesAlphaDecalNormal;
		bool m_bUsesAlphaDecalSpecularColor;
		bool m_bUsesAlphaDecalSpecularPower;
		bool m_bUsesAlphaDecalEmissive;
		bool m_bUsesLightModelSkin;
		bool m_bUsesLightModelHair;
		bool m_bUsesDOFOverride;
		bool m_bDisableInstancing;

		/// <summary>
		/// Builds the effect of the material document <paramref name="source"/> for the platform
		/// of option "t" ("-v" prints progress) and writes its text to <paramref name="target"/>.
		/// </summary>
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			localErrorContext = context;
			m_bVerbose = options.ContainsKey("v");
			m_sTarget = options["t"];

			if (!BuildShader(source, target))
			{
				return false;
			}

			using (Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
			using (StreamWriter writer = new StreamWriter(stream))
			{
				writer.Write(m_sbfx.ToString());
			}
			VerboseMessage("Wrote " + target);
			return true;
		}

		/// <summary>
		/// Tells the resource server what the build of <paramref name="destinationID"/> read
		/// besides its source: the node programs in <paramref name="includes"/> and those noted
		/// while dumping node functions.
		/// </summary>
		void WriteBuildInfo(ResourceID destinationID, MaterialDocument document, bool bIncludesExist, Set<ResourceID> includes)
		{
			foreach (ResourceID include in includes)
			{
				dynDependUtil.AddDynamicDependency(include, bIncludesExist);
			}
			Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dynDependUtil.GetDynamicDependencies());
		}

		private bool CheckUsesSkin(MaterialDocument doc)
		{
			return doc.NodeElements.Exists(node => node.nodeTemplate != null && node.nodeTemplate.Name == "LightModelSkin");
		}

		/// <summary>
		/// A light model selector may pick the hair model, so it counts as hair as it does in the
		/// deferred pass.
		/// </summary>
		private bool CheckUsesHair(MaterialDocument doc)
		{
			return doc.NodeElements.Exists(node => node.nodeTemplate != null && (node.nodeTemplate.Name == "LightModelHair" || node.nodeTemplate.Name == "LightModelSelector"));
		}
	}
}
