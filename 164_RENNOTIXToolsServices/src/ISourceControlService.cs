using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Services
{
  /// <summary>
  /// Source-control operations used by editors before changing resources, plus events that let the
  /// UI veto entity checkouts and lock submits.
  /// </summary>
  public interface ISourceControlService : IPlugin
  {
    /// <summary>
    /// Handlers may cancel through the event args to abort the submit.
    /// </summary>
    event QuerySubmitLockEntityFilesHandler QuerySubmitLockEntityFiles;
    /// <summary>
    /// Handlers may cancel through the event args or clear LockingEnabled before the checkout
    /// proceeds.
    /// </summary>
    event QueryCheckoutEntityFilesHandler QueryCheckoutEntityFiles;

    /// <summary>
    /// When true, checkouts may go ahead without obtaining a lock.
    /// </summary>
    bool AllowUnlockedCheckouts { get; set; }

    /// <summary>
    /// Returns false when the source-control environment could not be set up; callers should not
    /// attempt other operations then.
    /// </summary>
    bool TryPrepareEnvironment();

    /// <summary>
    /// Inform the SCC system when a resource's modified state changes.
    /// </summary>
    void SetResourceModifiedStatus(ResourceID resourceID, bool modified);

    /// <summary>
    /// Clear any cached knowledge (e.g. which resource files we think are modified).
    /// Subsequent updated of resource modified states are only applied to files which we have explicitly
    /// set using SetResourceModifiedStatus.
    /// </summary>
    void ClearResourceModifiedStatus();

    /// <summary>
    /// Is this resource an entity file ({logic|presentation}-{...}.bytes)?
    /// </summary>
    bool IsEntityFile(ResourceID resourceID);

    /// <summary>
    /// Is this resource under source control?
    /// </summary>
    bool IsUnderSourceControl(ResourceID resourceID);

    /// <summary>
    /// Is this resource recorded as existing on the server?
    /// (Does not mean that it still exists on the server, just records the status as established by our application's copy of the SCC manager data.)
    /// </summary>
    bool ExistsOnServer(ResourceID resourceID);

    /// <summary>
    /// Invoke plain old Checkout (with exclusive open) on a non-entity file.
    /// </summary>
    /// <param name="resourceID">The resource to check out.</param>
    /// <param name="failIfNotLatestVersion">If true, fail immediately if we don't have the latest version.</param>
    /// <returns>Indication of completed/cancelled.</returns>
    CheckoutState TryCheckOutResource(ResourceID resourceID, bool failIfNotLatestVersion);

    /// <summary>
    /// As in <see cref="TryEnsureResourcesCheckedOut"/> but with a single resource.
    /// </summary>
    CheckoutState TryEnsureResourceCheckedOut(ResourceID resourceID, string caption, bool failIfNotLatestVersion);

    /// <summary>
    /// Ensure that all specified non-entity-file resources are checked out, and if not,
    /// check them out with a plain old Checkout (with exclusive open),
    /// performing any needed Adds and subsequently subjecting the added resources
    /// to a plain old Checkout (with exclusive open).
    /// </summary>
    /// <param name="resourceIDs">The resources to (possibly) check out.</param>
    /// <param name="failIfNotLatestVersion">If true, fail if these resources are on an old version.</param>
    /// <param name="caption">Title for the progress window and prompting dialogs; e.g. if user needs to confirm Add.</param>
    /// <returns>Indication of completed/cancelled/failed.</returns>
    CheckoutState TryEnsureResourcesCheckedOut(IEnumerable<ResourceID> resourceIDs, string caption, bool failIfNotLatestVersion);

    /// <summary>
    /// Ensure we have the latest version of the resources, without checking out.
    /// </summary>
    /// <param name="resourceIDs">The resources to (possibly) check out.</param>
    /// <param name="caption">Title for the progress window and prompting dialogs; e.g. if user needs to confirm Add.</param>
    /// <returns>Indication of completed/cancelled/failed.</returns>
    CheckoutState TryGetLatestEnsureResourcesCheckedOut(IEnumerable<ResourceID> resourceIDs, string caption);

    /// <summary>
    /// Invoke special entity file Checkout (no exclusive open, poll to honor readOnly) on one entity file.
    /// </summary>
    /// <param name="resourceID">The resource to check out.</param>
    CheckoutState TryCheckOutEntityFile(ResourceID resourceID);
    /// <summary>
    /// Invoke special entity file Checkout (no exclusive open, poll to honor readOnly) on multiple entity files.
    /// </summary>
    CheckoutState TryCheckOutEntityFiles(IEnumerable<ResourceID> resourceIDs);

    /// <summary>
    /// Ensure that the specified entity file is checked out, and if not,
    /// invoke special entity file Checkout ((no exclusive open, poll to honor readOnly)).
    /// </summary>
    /// <param name="resourceID">The resource to (possibly) check out.</param>
    /// <param name="caption">Title for the progress window and prompting dialogs; e.g. if user needs to confirm Add.</param>
    /// <returns>Indication of completed/cancelled.</returns>
    CheckoutState TryEnsureEntityFileCheckedOut(ResourceID resourceID, string caption);
    /// <summary>
    /// Ensure that all specified entity file resources are checked out, and if not,
    /// invoke special entity file Checkout ((no exclusive open, poll to honor readOnly)),
    /// performing any needed Adds and subsequently subjecting the added resources
    /// to the special entity file Checkout.
    /// </summary>
    /// <param name="resourceIDs">The resources to (possibly) check out.</param>
    /// <param name="caption">Title for the progress window and prompting dialogs; e.g. if user needs to confirm Add.</param>
    /// <returns>Indication of completed/cancelled.</returns>
    CheckoutState TryEnsureEntityFilesCheckedOut(IEnumerable<ResourceID> resourceIDs, string caption);

    /// <summary>
    /// Single-resource form of TryEnsureResourcesUnderSourceControl; addPerformed reports whether
    /// an Add actually happened, so callers can follow up with a checkout.
    /// </summary>
    bool TryEnsureResourceUnderSourceControl(ResourceID resourceID, string caption, out bool addPerformed);

    /// <summary>
    /// Ensure that all specified resources are added to source control, subject
    /// to any necessary user confirmation and permission errors. Does not check out files.
    /// </summary>
    /// <param name="resourceIDs">The resources.</param>
    /// <param name="caption">Title for the progress window and prompting dialogs; e.g. if user needs to confirm Add.</param>
    /// <returns>true if successful, false if cancelled or failed.</returns>
    bool TryEnsureResourcesUnderSourceControl(IEnumerable<ResourceID> resourceIDs, string caption, out bool addPerformed);

    /// <summary>
    /// Is a given resource currently updatable/editable? (Does not itself cause a file system or remote command.)
    /// </summary>
    bool CanCheckOut(ResourceID resourceID);

    /// <summary>
    /// Is a given resource currently updatable/editable? (Does not itself cause a file system or remote command.)
    /// </summary>
    bool IsCheckedOut(ResourceID resourceID);

    /// <summary>
    /// Attempt a GetLatest of the specified resources synchronously.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    bool GetLatest(IEnumerable<ResourceID> resourceIDs);
  }
}
