/*
 * Turns the loaded tool definitions into menu items and actions, and runs them as external
 * processes. LoadDefinitions must be called before either builder, which asserts this. A menu
 * click or an action execution reaches LaunchTool(tool). That method checks preconditions, may ask
 * to save the scene, expands macros from the current scene and selections, and starts the process.
 * Resource-producing tools also check out their expanded outputs first and are tracked by process
 * ID. Their exit is handled on the dispatcher, which reports failure or offers to add the outputs
 * to source control. When no source control service is set, checkouts and adds are skipped.
 */
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor.CommandLineTools
{
	internal sealed class CommandLineToolsLauncher
	{
		internal CommandLineToolsLauncher(
			Workspace.Workspace workspace,
			IResourceChooser resourceChooser,
			IDispatcher dispatcher)
		{
			this.workspace = workspace;
			this.resourceChooser = resourceChooser;
			this.dispatcher = dispatcher;
		}

		/// <summary>
		/// Write-only and optional; while it is null, TryCheckOut succeeds without doing anything
		/// and HandleResourceProduced does nothing.
		/// </summary>
		public ISourceControlService SourceControlHelper { set { sourceControlHelper = value; } }

		internal void LoadDefinitions()
		{
			// A fresh CommandLineTools instance is made on each call, so reloading starts from an
			// empty tool set rather than appending.
			commandLineTools = new CommandLineTools();
			Load();

			definitionsLoaded = true;
		}

		internal IEnumerable<ToolStripItem> CreateMenuItems()
		{
			G2Debug.Assert(definitionsLoaded, "You need to call LoadDefinitions before you can call CreateMenu");

			List<ToolStripItem> menu = new List<ToolStripItem>();
			foreach (CommandLineTools.Tool tool in commandLineTools.Tools)
			{
				ToolStripMenuItem toolMenuItem = new ToolStripMenuItem()
				{
					Text = tool.name,
					Tag = tool
				};
				// The Tool is stored in Tag so that OnLaunchToolClicked can recover it from the
				// sender.
				toolMenuItem.Click += OnLaunchToolClicked;
				menu.Add(toolMenuItem);
			}

			return menu;
		}

		internal void CreateActions(ActionGroup toolsGroup)
		{
			G2Debug.Assert(definitionsLoaded, "You need to call LoadDefinitions before you can call CreateMenu");

			// Each tool's group is looked up as "Tools." plus its group name. For example, group
			// "Art" finds "Tools.Art". If that is missing, the lookup falls back to
			// "Tools.Generic", and if that is missing too, to toolsGroup itself.
			ActionGroup genericGroup = toolsGroup.FindGroup("Tools.Generic") ?? toolsGroup; 

			ActionExecuter launchExecuter = executedAction => LaunchTool((CommandLineTools.Tool)executedAction.Tag);

			// Action IDs are numbered in the order Tools enumerates: "Tools.CommandLineTools-1",
			// "-2", and so on.
			int subIndex = 1;
			foreach (CommandLineTools.Tool tool in commandLineTools.Tools)
			{
				ActionGroup actionGroup = toolsGroup.FindGroup("Tools." + tool.group) ?? genericGroup;

				var action = new DelegateAction("Tools.CommandLineTools-" + subIndex, tool.name, actionGroup, false, null, launchExecuter);
				action.Tag = tool;
				subIndex++;
			}
		}

		private void Load()
		{
			try
			{
				commandLineTools.Load();
			}
			catch (Exception exception)
			{
				// Any failure while reading definitions, including a missing Name or FileName
				// node, reaches callers as a LoadException.
				throw new LoadException("Error loading tool definitions.", exception);
			}
		}

		private void OnLaunchToolClicked(object sender, EventArgs e)
		{
			ToolStripItem tsi = sender as ToolStripItem;
			if (tsi != null)
			{
				CommandLineTools.Tool tool = tsi.Tag as CommandLineTools.Tool;
				if (tool != null)
					LaunchTool(tool);
			}
		}

		/// <summary>
		/// Picks the preparation path by type; the two-argument overload below does the actual
		/// process start.
		/// </summary>
		private void LaunchTool(CommandLineTools.Tool tool)
		{
			G2Debug.Assert(tool != null);

			switch (tool.type)
			{
				case CommandLineTools.ToolType.LaunchTool:
					LaunchNormalTool(tool);
					break;

				case CommandLineTools.ToolType.ResourceProducingTool:
					LaunchResourceProducingTool(tool);
					break;

				default:
					G2Debug.Fail("Unknown CommandLine Tool Type: " + tool.type);
					break;
			}
		}

		private void LaunchNormalTool(CommandLineTools.Tool tool)
		{
			G2Debug.Assert(tool != null);

			// Because && short-circuits, the save prompt is shown only after the launch
			// preconditions pass.
			if (IsToolLaunchable(tool) && AskSaveSceneBeforeRunning(tool))
			{
				ResourceID sceneResourceID = workspace.CurrentDocument.MainResource;
				IEnumerable<EntityID> selectedEntities = GetSelectedEntityIDs();
				IEnumerable<ResourceID> selectedResources = resourceChooser.SelectedResources;

				// Macros are expanded at launch time, so they reflect the scene and selections of
				// that moment rather than those present at load time.
				CommandLineTools.Tool macroExpandedTool = CommandLineToolsMacroExpander.ExpandMacrosInTool(tool, sceneResourceID, selectedEntities, selectedResources);
				LaunchTool(macroExpandedTool, CommandLineTools.ToolType.LaunchTool);
			}
		}

		/// <summary>
		/// Returns true when no service is set. Otherwise it stops at the first output that does
		/// not end up CheckedOut. Entity files and other resources are checked out through
		/// different service calls.
		/// </summary>
		private bool TryCheckOut(CommandLineTools.Tool tool)
		{
			bool succeeded = true;
			if (sourceControlHelper != null)
			{
				foreach (ResourceID outputResourceID in tool.outputResourceIDs)
				{					
					if (sourceControlHelper.IsEntityFile(outputResourceID))
					{
						var checkoutResult = sourceControlHelper.TryEnsureEntityFileCheckedOut(outputResourceID, "The target resource for this tool needs to be checked out");
						if (checkoutResult != CheckoutState.CheckedOut)
						{
							succeeded = false;
							break;
						}
					}
					else
					{
						var checkoutResult = sourceControlHelper.TryEnsureResourceCheckedOut(outputResourceID, "The target resource for this tool needs to be checked out", false);
						if (checkoutResult != CheckoutState.CheckedOut)
						{
							succeeded = false;
							break;
						}
					}
				}
			}			

			return succeeded;
		}

		private void LaunchResourceProducingTool(CommandLineTools.Tool tool)
		{
			G2Debug.Assert(tool != null);

			if (IsToolLaunchable(tool))
			{
				if (!AskSaveSceneBeforeRunning(tool))
					return;
				ResourceID sceneResourceID = workspace.CurrentDocument.MainResource;
				IEnumerable<EntityID> selectedEntities = GetSelectedEntityIDs();
				IEnumerable<ResourceID> selectedResources = resourceChooser.SelectedResources;

				// Checkout happens after expansion because output resource IDs may themselves
				// contain macros such as $(SceneDirID).
				CommandLineTools.Tool macroExpandedTool = CommandLineToolsMacroExpander.ExpandMacrosInTool(tool, sceneResourceID, selectedEntities, selectedResources);
				if (!TryCheckOut(macroExpandedTool))
					return;
				
				LaunchTool(macroExpandedTool, CommandLineTools.ToolType.ResourceProducingTool);
			}
		}

		public void LaunchResourceProducer(string command, string arguments, ResourceID outID)
		{
			List<ResourceID> outIDs = new List<ResourceID>();
			outIDs.Add(outID);
			// An ad hoc tool whose name and file name are both the command. It skips the
			// launchability checks, the save prompt and macro expansion.
			CommandLineTools.Tool tool = new CommandLineTools.Tool(CommandLineTools.ToolType.ResourceProducingTool, "", command, command, arguments, outIDs);
			
			TryCheckOut(tool);
			LaunchTool(tool, CommandLineTools.ToolType.ResourceProducingTool);

		}

		public void LaunchResourceProducer(string command, string arguments, List<ResourceID> outIDs)
		{
			CommandLineTools.Tool tool = new CommandLineTools.Tool(CommandLineTools.ToolType.ResourceProducingTool, "", command, command, arguments, outIDs);

			TryCheckOut(tool);
			LaunchTool(tool, CommandLineTools.ToolType.ResourceProducingTool);

		}

		private void LaunchTool(CommandLineTools.Tool macroExpandedTool, CommandLineTools.ToolType toolType)
		{
			try
			{
				Process process = new Process();;
				// The file name is taken relative to BuildPath.Path. Path.Combine returns the
				// second argument unchanged when it is rooted.
				process.StartInfo.FileName = Path.Combine(BuildPath.Path, macroExpandedTool.fileName);
				process.StartInfo.Arguments = macroExpandedTool.arguments;

				if (toolType == CommandLineTools.ToolType.ResourceProducingTool)
				{
					// Exited is raised only if EnableRaisingEvents is set before Start, and only
					// resource-producing tools need the exit handling.
					process.EnableRaisingEvents = true;
					process.Exited += new EventHandler(process_Exited);
				}
				
				process.Start();

				if (toolType == CommandLineTools.ToolType.ResourceProducingTool)
					runningProcesses[process.Id] = macroExpandedTool;
			}
			catch (Exception e)
			{
				// Any exception from setup or Start, such as a missing executable, becomes an
				// error dialog instead of propagating.
				Dialog.ShowError("Could not run: " + macroExpandedTool.fileName + ". " + e.Message);
			}
		}

		private void process_Exited(object sender, EventArgs e)
		{
			// Exited can arrive on a worker thread, so the dictionary access and the dialogs are
			// posted to the dispatcher.
			dispatcher.BeginInvoke(() =>
			{
				Process process = sender as Process;
				CommandLineTools.Tool toolDefinition = runningProcesses[process.Id];
				runningProcesses.Remove(process.Id);

				// A nonzero exit code shows an error, and the outputs are not offered to source
				// control.
				if (process.ExitCode != 0)
				{
					Dialog.ShowError(string.Format("The {0} tool failed", toolDefinition.name));
					return;
				}
				
				HandleResourceProduced(toolDefinition); 
			});
		}

		private void HandleResourceProduced(CommandLineTools.Tool tool)
		{
			if (sourceControlHelper != null)
			{
				foreach (ResourceID outputResourceID in tool.outputResourceIDs)
				{
					bool fileChanged;
					// Each output is offered separately; the fileChanged result is discarded.
					sourceControlHelper.TryEnsureResourceUnderSourceControl(outputResourceID, tool.name + " completed. Add result to source control?", out fileChanged);
				}
			}
		}

		private static IEnumerable<EntityID> GetSelectedEntityIDs()
		{
			// ToList takes a snapshot of the IDs at the moment of launch.
			return SelectionManager.Instance.GetMainSelection<Entity>().Select((entity) => entity.ID).ToList();
		}

		private bool IsToolLaunchable(CommandLineTools.Tool tool)
		{
			if (workspace.CurrentDocument.IsUnsaved && ToolRequiresSavedScene(tool))
			{
				Dialog.ShowError("Unable to run tool. Tool requires a saved scene.");
				return false;
			}

			if (SelectionManager.Instance.GetMainSelection<Entity>().IsNullOrEmpty() && ToolRequiresSelectedEntities(tool))
			{
				Dialog.ShowError("Unable to run tool. Tool requires at least one selected entity.");
				return false;
			}

			// Emptiness is tested by advancing an enumerator once, because SelectedResources is
			// only an IEnumerable.
			if (!resourceChooser.SelectedResources.GetEnumerator().MoveNext() && ToolRequiresSelectedResources(tool))
			{
				Dialog.ShowError("Unable to run tool. Tool requires at least one selected resource from the resource browser.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true if the tool needs no saved scene, if the document is unmodified, or if the
		/// user picks "Don't Save" (index 0, which uses the last saved scene) or "Save" (index 1,
		/// which saves first). Any other answer, such as Cancel at index 2, returns false.
		/// </summary>
		private bool AskSaveSceneBeforeRunning(CommandLineTools.Tool tool)
		{
			if (ToolRequiresSavedScene(tool))
			{
				if (! workspace.CurrentDocument.IsModified)
					return true;

				var question = new DialogQuestion
				(
					"Save the current scene before running?",
					"If you don't save, the tool will use the last saved scene.",
					new[] { "Do&n't Save", "&Save", DialogQuestion.Cancel },
					"&Save");

				int choice = Dialog.Ask(question);
				if (choice == 1)
				{
					workspace.SaveDocument();
					return true;
				}
				else if (choice == 0)
					return true;
			}
			else
				return true;

			return false;
		}

		private static bool ToolRequiresSavedScene(CommandLineTools.Tool tool)
		{
			// A saved scene is required when any of SceneID, SceneName or ScenePath appears.
			// SceneDirID is not tested here.
			return CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SceneID) ||
					CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SceneName) ||
					CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.ScenePath);
		}

		private static bool ToolRequiresSelectedEntities(CommandLineTools.Tool tool)
		{
			return CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SelectedEntityIDs);
		}

		private static bool ToolRequiresSelectedResources(CommandLineTools.Tool tool)
		{
			return CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SelectedResourceIDs);
		}

		/// <summary>
		/// Written when a resource-producing process starts and read only inside the dispatched
		/// exit handler.
		/// </summary>
		private readonly Dictionary<int, CommandLineTools.Tool> runningProcesses = new Dictionary<int, CommandLineTools.Tool>();
		private readonly IDispatcher dispatcher;

		private CommandLineTools commandLineTools;
		private bool definitionsLoaded;

		private readonly Workspace.Workspace workspace;
		private readonly IResourceChooser resourceChooser;
		private ISourceControlService sourceControlHelper;
	}
}
