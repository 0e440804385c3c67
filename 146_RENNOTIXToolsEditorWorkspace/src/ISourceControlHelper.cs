using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Provides a helper interface for performing common source control changes.
	/// </summary>
	public interface ISourceControlHelper
	{
		/// <summary>
		/// Returns whether a resource is under source control or not.
		/// </summary>
		/// <param name="resourceID">The resource to determine if it is under source control.</param>
		/// <returns>Whether the resource is under source control or not.</returns>
		bool IsUnderSourceControl(ResourceID resourceID);

		/// <summary>
		/// Checks whether the specified file is checked out, or attempts to do so, otherwise.
		/// </summary>
		/// <param name="resourceID">The resource to determine if it is checked-out for editing.</param>
		/// <param name="heading">The heading to display to the user if the file is not checked out.</param>
		/// <param name="checkOutPerformed">Whether a check-out was performed by calling this method.</param>
		/// <returns>Whether the method concluded with success.</returns>
		bool EnsureResourceCheckedOut(ResourceID resourceID, string heading, out bool checkOutPerformed);

		/// <summary>
		/// Checks whether the specified file is under source control,
		/// or attempts to add it otherwise, including an optional checkout.
		/// </summary>
		/// <param name="resourceID">The resource to determine if it is under source control.</param>
		/// <param name="heading">The heading to display to the user if the file is not checked out.</param>
		/// <param name="addPerformed">Whether an add was performed by calling this method.</param>
		/// <returns>Whether the method concluded with success.</returns>
		bool EnsureResourceUnderSourceControl(ResourceID resourceID, string heading, out bool addPerformed);

		/// <summary>
		/// Checks whether the specified files are under source control,
		/// or attempts to add them otherwise, including an optional checkout.
		/// </summary>
		/// <param name="resourceIDs">The resources to determine if they are under source control.</param>
		/// <param name="heading">The heading to display to the user if the file is not checked out.</param>
		/// <param name="addPerformed">Whether an add was performed by calling this method.</param>
		/// <returns>Whether the method concluded with success.</returns>
		bool EnsureResourcesUnderSourceControl(IEnumerable<ResourceID> resourceIDs, string heading, out bool addPerformed);
	}
}
