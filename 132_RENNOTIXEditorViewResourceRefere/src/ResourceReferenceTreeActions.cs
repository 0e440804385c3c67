/*
 * Builds the static action groups for the references tree: an empty main group, and a context-menu
 * group that nests the resource actions published by the plugin service manager's
 * IResourceActionsService. Initialize must run before ContextActions is read, and the view does
 * this before registering its context menu. Each call replaces both groups.
 */
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.ResourceReferences
{
	internal static class ResourceReferenceTreeActions
	{
		#region Fields

		private static ActionGroup actions;
		private static ActionGroup contextActions;
		private static IResourceActionsService resourceActionsService;

		#endregion

		#region Static Properties

		public static ActionGroup Actions
		{
			get { return actions; }
		}

		public static ActionGroup ContextActions
		{
			get { return contextActions; }
		}

		#endregion

		#region Methods

		public static void Initialize(ResourceReferencesView view)
		{
			CreateActions();
		}

		private static void CreateActions()
		{
			actions = new ActionGroup("ResourceReferenceTreeActions");
			contextActions = new ActionGroup("ResourceReferenceTreeActions.ContextMenu");

			resourceActionsService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

			// The service's shared ResourceActions group is nested inside an unnamed group instead
			// of being added directly.
			contextActions.AddAction(new ActionGroup(null, new ActionGroup[] { resourceActionsService.ResourceActions }), true);
		}

		#endregion
	}
}
