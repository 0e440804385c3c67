/*
 * Exposes the current resource selection, with its change event, a default action per resource ID,
 * and several grouped resource actions.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services
{
    public interface IResourceActionsService : IPlugin
    {
        event System.Action SelectedResourcesChanged;
        IEnumerable<ResourceID> SelectedResources { get; set; }

        /// <summary>
        /// Fully qualified because Action would otherwise be ambiguous between System and
        /// ActionSystem; the event above spells out System.Action for the same reason.
        /// </summary>
        RENNOTIX.Tools.ActionSystem.Action GetDefaultAction(ResourceID id);

        ActionGroup ClipboardResourceActions { get; }
        ActionGroup NavigationResourceActions { get; }
        ActionGroup EditResourceActions { get; }
        ActionGroup CustomResourceActionGroups { get; }
        ActionGroup ResourceActions { get; }
    }
}
