/*
 * Checks out what an allowed constraint result needs, then returns the same result object.
 * Read-only entity files that have a resource ID are checked out first, then extra resources. A
 * failure or cancellation marks the result as disallowed. The second method does the same and
 * shows an error dialog when the check failed.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
	/// <summary>
	/// Makes the files an allowed constraint result asks for writable by checking them out; a
	/// checkout that does not succeed disallows the result.
	/// </summary>
	public static class EntityFileActions
	{
		public static ConstraintResult TryEnsureModifiable(ConstraintResult constraintResult)
		{
			if (!constraintResult.IsAllowed)
				return constraintResult;

			// Unsaved files have no resource yet and writable files need no checkout.
			List<EntityFile> readOnlyFiles = constraintResult.FilesToCheckOut.Where(file => file.IsReadOnly && !ResourceID.IsNullOrEmpty(file.ResourceID)).ToList();
			List<ResourceID> resources = constraintResult.ResourcesToCheckOut.ToList();
			if (readOnlyFiles.Count == 0 && resources.Count == 0)
				return constraintResult;

			ISourceControlService sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			// Starts as CheckedOut so that a result with only resources to check out skips
			// straight to the second step.
			CheckoutState state = CheckoutState.CheckedOut;
			if (readOnlyFiles.Count > 0)
			{
				state = sourceControlService.TryEnsureEntityFilesCheckedOut(readOnlyFiles.Select(file => file.ResourceID).Distinct(), "The following files need to be checked out to complete the operation.");
				// Each file's resource state is refreshed after the attempt, whatever the outcome.
				foreach (EntityFile file in readOnlyFiles)
					file.UpdateResourceState();
			}
			// Resources are only tried when the file checkout succeeded. After a failure or
			// cancellation they are left alone.
			if (state == CheckoutState.CheckedOut && resources.Count > 0)
				state = sourceControlService.TryEnsureResourcesCheckedOut(resources, "The following files need to be checked out to complete the operation.", false);

			if (state != CheckoutState.CheckedOut)
				constraintResult.Disallow(ConstraintCategory.HARD, state == CheckoutState.Cancelled ? "Check out cancelled." : "Files could not be checked out.");
			return constraintResult;
		}

		public static ConstraintResult TryEnsureModifiableWithDialogOnError(ConstraintResult constraintResult)
		{
			constraintResult = TryEnsureModifiable(constraintResult);
			if (!constraintResult.IsAllowed && constraintResult.CheckFailed)
				Dialog.ShowError(constraintResult.ErrorText);
			return constraintResult;
		}
	}
}
