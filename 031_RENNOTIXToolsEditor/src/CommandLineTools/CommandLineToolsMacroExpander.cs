/*
 * Replaces "$(Name)" macros in a tool's file name, arguments and output resource IDs with paths
 * from the resource database, details of the current scene, and the current selections.
 * ExpandMacrosInTool returns a new Tool and leaves the input unchanged. ToolContainsMacro lets the
 * launcher decide whether a tool needs a saved scene or a selection before running it.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor.CommandLineTools
{
	public static class CommandLineToolsMacroExpander
	{
		/// <summary>
		/// Used for ToolContainsMacro lookups. $(SceneDirID) is expanded as well but has no member
		/// here.
		/// </summary>
		public enum Macro
		{
			ProjectPath,
			ConstructionPath,
			AssemblyPath,
			SelectedEntityIDs,
			SelectedResourceIDs,
			SceneID,
			ScenePath,
			SceneName,
		}

		public static bool ToolContainsMacro(CommandLineTools.Tool tool, Macro macro)
		{
			// For example, Macro.SceneName gives "$(SceneName)". The search is case-sensitive and
			// looks only in the file name and arguments, not in the output resource IDs.
			string macroPattern = "$(" + macro.ToString() + ")";
			return tool.fileName.Contains(macroPattern) || tool.arguments.Contains(macroPattern);
		}

		public static CommandLineTools.Tool ExpandMacrosInTool(
			CommandLineTools.Tool tool,
			ResourceID sceneResourceID,
			IEnumerable<EntityID> selectedEntityIDs,
			IEnumerable<ResourceID> selectedResourceIDs
		)
		{
			string expandedFileName = ExpandMacros(tool.fileName, sceneResourceID, selectedEntityIDs, selectedResourceIDs);
			string expandedArguments = ExpandMacros(tool.arguments, sceneResourceID, selectedEntityIDs, selectedResourceIDs);
			List<ResourceID> expandedOutResourceIDs = new List<ResourceID>();
			foreach(ResourceID outputResourceID in tool.outputResourceIDs)
			{
				// Each output ID is expanded through its string form and parsed back into a new
				// ResourceID.
				string expandedOutputResourceID = ExpandMacros(outputResourceID.ToString(), sceneResourceID, selectedEntityIDs, selectedResourceIDs);
				expandedOutResourceIDs.Add(new ResourceID(expandedOutputResourceID));
			}

			return new CommandLineTools.Tool(tool.type, tool.group, tool.name, expandedFileName, expandedArguments, expandedOutResourceIDs);
		}

		private static Dictionary<string, string> CreateMacroValuesDictionary(
			ResourceID sceneResourceID,
			IEnumerable<EntityID> selectedEntityIDs,
			IEnumerable<ResourceID> selectedResourceIDs
		)
		{
			var macroValues = new Dictionary<string, string>();

			macroValues.Add("$(ProjectPath)", ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("project:/")));
			macroValues.Add("$(ConstructionPath)", ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("construction:/")));
			macroValues.Add("$(AssemblyPath)", ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/")));
			macroValues.Add("$(SelectedEntityIDs)", BuildCommandLine(selectedEntityIDs));
			macroValues.Add("$(SelectedResourceIDs)", BuildCommandLine(selectedResourceIDs));

			// With no scene resource, SceneID, ScenePath, SceneName and SceneDirID all expand to
			// empty strings.
			string sceneID = (sceneResourceID == null) ? "" : sceneResourceID.ToString();
			macroValues.Add("$(SceneID)", sceneID);
			string scenePath = (sceneResourceID == null) ? "" : ResourceDatabase.Instance.ConvertResourceIDToFilePath(sceneResourceID);
			macroValues.Add("$(ScenePath)", scenePath);
			string sceneName = (sceneResourceID == null) ? "" : Path.GetFileNameWithoutExtension(sceneResourceID.CharacteristicName);
			macroValues.Add("$(SceneName)", sceneName);
			// Keeps everything up to and including the last slash. For example,
			// "levels/town.scene" gives "levels/", and an ID without a slash gives an empty
			// string.
			string sceneDirID = (!sceneID.Contains("/")) ? "" : sceneID.Substring(0, sceneID.LastIndexOf("/") + 1);
			macroValues.Add("$(SceneDirID)", sceneDirID);

			return macroValues;
		}

		private static string BuildCommandLine<T>(IEnumerable<T> objects)
		{
			// Each object's ToString is passed to CommandLineBuilder.AddPath, and the built
			// command line is the macro value.
			CommandLineBuilder commandLine = new CommandLineBuilder();
			foreach (T obj in objects)
				commandLine.AddPath(obj.ToString());
			return commandLine.ToString();
		}

		private static string ExpandMacros(
			string s,
			ResourceID sceneResourceID,
			IEnumerable<EntityID> selectedEntityIDs,
			IEnumerable<ResourceID> selectedResourceIDs
		)
		{
			// The value table, including its resource database lookups, is rebuilt on every call,
			// so one ExpandMacrosInTool builds it once per string it expands.
			var macroValues = CreateMacroValuesDictionary(sceneResourceID, selectedEntityIDs, selectedResourceIDs);

			string expandedString = s;
			// Each key is replaced in one pass over the table. Text of the form "$(...)" that
			// matches no key stays as written.
			foreach (string macro in macroValues.Keys)
				expandedString = expandedString.Replace(macro, macroValues[macro]);

			return expandedString;
		}
	}
}
