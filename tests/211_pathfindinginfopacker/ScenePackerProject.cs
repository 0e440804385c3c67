using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Tests.Resource;

namespace Tests.Packers
{
	/// <summary>
	/// A resource-server stand-in project for the scene packers (009, 208, 211, 213): entity types
	/// written as packed type infos, and a scene written as the XML the scene reader takes.
	/// </summary>
	internal sealed class ScenePackerProject : IDisposable
	{
		public const string Matrix43 = "RENNOTIX.Tools.G2Utility.Matrix43";
		public const string Vector3 = "RENNOTIX.Tools.G2Utility.Vector3";
		public const string ResourceID = "RENNOTIX.Tools.G2Utility.ResourceID";
		public const string Bool = "System.Boolean";
		public const string Float = "System.Single";

		const string SceneRoot = "<Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\" />";

		public readonly ResourceServerStandIn Server = new ResourceServerStandIn();
		readonly StringBuilder entities = new StringBuilder();

		public ScenePackerProject()
		{
			entities.Append(SceneRoot);
		}

		/// <summary>A class of a module: names starting with "m_" are its properties, the others the types it supports.</summary>
		public void Type(string classID, params string[] supportedTypesAndProperties)
		{
			var type = new EntityType(classID.Substring(classID.LastIndexOf('?') + 1).Replace(".class", ""));
			type.SupportedTypes.Add(type.TypeName);
			foreach (string name in supportedTypesAndProperties)
			{
				if (name.StartsWith("m_"))
					type.PropertyInfos.Add(new PropertyInfo(name, null, new Dictionary<string, string>()));
				else
					type.SupportedTypes.Add(name);
			}
			string path = Path.Combine(Server.Project, "types", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = File.Create(path))
				EntityType.Serialize(stream, type);
			Server.Files["[" + classID + "].pc_entitytypeinfo"] = path;
		}

		/// <summary>Adds an entity; properties are name, type, value triples. Returns its ID.</summary>
		public string Entity(string name, string classID, string parentID, params string[] properties)
		{
			string id = Guid.NewGuid().ToString("N");
			entities.AppendFormat("<Entity Name=\"{0}\" Type=\"[{1}].entitytype\" ID=\"{2}\" Parent=\"{3}\">", name, classID, id, parentID ?? "SCENE");
			for (int i = 0; i < properties.Length; i += 3)
				entities.AppendFormat("<Property Name=\"{0}\" Type=\"{1}\">{2}</Property>", properties[i], properties[i + 1], SecurityElement.Escape(properties[i + 2]));
			entities.Append("</Entity>");
			return id;
		}

		/// <summary>Writes the scene as the expanded scene derived from the given source; returns its path.</summary>
		public string WriteScene(string sourceID)
		{
			string path = Server.Write("scenes/" + Guid.NewGuid().ToString("N") + ".entity",
				"<?xml version=\"1.0\"?><EntityGraphData xmlns=\"http://entityscene.example/EntitySceneVersion123.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				"xsi:schemaLocation=\"http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd\"><Version>127</Version><Content>" + entities + "</Content></EntityGraphData>");
			Server.Files["[" + sourceID + "].pc_expandedscene"] = path;
			entities.Length = 0;
			entities.Append(SceneRoot);
			return path;
		}

		public string[] PackedLines(string target)
		{
			return Encoding.UTF8.GetString(Server.PackedDerived(target)).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}
}
