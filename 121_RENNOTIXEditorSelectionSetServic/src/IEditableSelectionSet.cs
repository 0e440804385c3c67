/*
 * Extends a selection set with explicit Add and Remove of entity batches, each reporting whether
 * the set's membership changed.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.SelectionSetServices
{
	public interface IEditableSelectionSet : ISelectionSet
	{
		/// <returns>Whether something changed</returns>
		bool Add( IEnumerable< Entity > entities );

		/// <returns>Whether something changed</returns>
		bool Remove( IEnumerable< Entity > entities );
	}
}
