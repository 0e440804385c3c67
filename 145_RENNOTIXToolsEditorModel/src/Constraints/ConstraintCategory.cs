using ICollection = System.Collections.ICollection;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
	/// <summary>
	/// Property constraints, e.g., soft constraints require to be exposed while hard are not modified.
	/// </summary>
	public enum ConstraintCategory
	{
		/// <summary>
		/// HARD is 0, which makes it the default value of the type.
		/// </summary>
		HARD = 0,
		SOFT,
		Editing
	}
}
