/*
 * Reads external tool definitions from the editor settings XML into a set exposed through Tools.
 * There is one settings path per ToolType. Each matching node becomes a Tool with a name, a file
 * name, an optional group, optional arguments and a one-entry output resource list. Load adds to
 * the existing set and never clears it.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Selection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
				
namespace RENNOTIX.Tools.Editor.CommandLineTools
{
	public class CommandLineTools
	{
		public enum ToolType
		{
			LaunchTool,
			ResourceProducingTool
		}

		/// <summary>
		/// All fields are readonly and set only by the constructor. Macro expansion produces a new
		/// Tool rather than changing this one.
		/// </summary>
		public class Tool
		{
			public readonly ToolType type;
			public readonly string name;
			public readonly string group;
			public readonly string fileName;
			public readonly string arguments;
			public readonly List<ResourceID> outputResourceIDs;

			public Tool(ToolType type, string group, string name, string fileName, string arguments, List<ResourceID> outputResourceIDs)
			{
				this.type = type;
				this.name = name;
				this.group = group;
				this.fileName = fileName;
				this.arguments = arguments;
				this.outputResourceIDs = outputResourceIDs;
			}
		}

		public void Load()
		{
			IEditorSettingsService editorSettings = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();

			foreach (IXmlNodeListOccurence toolNodeOccurrences in editorSettings.GetEditorSettingsNodes("/Settings/Tools/LaunchTool"))
			{
				foreach (XmlNode toolNode in toolNodeOccurrences.Nodes)
				{
					Tool tool = ExtractToolFromToolNode(toolNode, ToolType.LaunchTool);
					tools.Add(tool);
				}
			}

			foreach (IXmlNodeListOccurence toolNodeOccurrences in editorSettings.GetEditorSettingsNodes("/Settings/Tools/ResourceProducingTool"))
			{
				foreach (XmlNode toolNode in toolNodeOccurrences.Nodes)
				{
					Tool tool = ExtractToolFromToolNode(toolNode, ToolType.ResourceProducingTool);
					tools.Add(tool);
				}
			}
		}

		public IEnumerable<Tool> Tools { get { return tools; } }

		private Tool ExtractToolFromToolNode(XmlNode toolNode, ToolType type)
		{
			// Name and FileName are required. SelectSingleNode returns null when a child is
			// missing, so reading InnerText then throws, and the launcher wraps that in a
			// LoadException.
			string name = toolNode.SelectSingleNode("Name").InnerText;
			string fileName = toolNode.SelectSingleNode("FileName").InnerText;
			XmlNode groupNode = toolNode.SelectSingleNode("Group");
			// Group and Arguments default to empty strings when their nodes are absent.
			string group = (groupNode == null) ? "" : groupNode.InnerText;
			XmlNode argumentsNode = toolNode.SelectSingleNode("Arguments");
			string arguments = (argumentsNode == null) ? "" : argumentsNode.InnerText;
			XmlNode outputResourceIDNode = toolNode.SelectSingleNode("OutputResourceID");
			// Without an OutputResourceID node a default ResourceID is still added, so every
			// loaded tool, LaunchTool type included, has exactly one output entry.
			ResourceID outputResourceID = (outputResourceIDNode == null) ? new ResourceID() : new ResourceID(outputResourceIDNode.InnerText);
			List<ResourceID> outputResourceIDs = new List<ResourceID>();
			outputResourceIDs.Add(outputResourceID);

			return new Tool(type, group, name, fileName, arguments, outputResourceIDs);
		}

		/// <summary>
		/// Shared by every Load call on this instance.
		/// </summary>
		Set<Tool> tools = new Set<Tool>();
	}
}
