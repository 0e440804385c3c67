using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.SelectionSetServices
{
	/// <summary>
	/// Answer for HiddenEntities and FrozenEntities.
	/// </summary>
	public enum AffectedEntities
	{
		/// <summary>
		/// No entity is affected, including when the set is empty.
		/// </summary>
		NoEntities,
		AllEntities,
		SomeEntities,
	}
	
	/// <summary>
	/// Holds a group of entities for selection, hiding, freezing, etc.
	/// </summary>
	public interface ISelectionSet
	{
		string Name { get; set; }
		bool CanRename { get; }
		bool IsCollapsed { get; set; }
		
		bool IsHidden { get; set; }
		bool IsFrozen { get; set; }
		
		/// <summary>
		/// Whether some or all the included entities are invisible (including entities from child groups) according to
		/// this set only
		/// </summary>
		AffectedEntities HiddenEntities { get; }
		
		/// <summary>
		/// Whether some or all the included entities are frozen (including entities from child groups) according to
		/// this set only
		/// </summary>
		AffectedEntities FrozenEntities { get; }
		
		/// <summary>
		/// Whether the set should be saved, false for example for an automatically collected set of entities based on
		/// their classname
		/// </summary>
		bool ShouldSerialize { get; }
		
		/// <summary>
		/// Whether the set is still valid, i.e. whether it can still potentially still contain entities
		/// (a set based on the file name of a .level file would be invalid once that level is closed).
		/// If false, the set should no longer be used.
		/// </summary>
		bool IsValid { get; }
		
		IEnumerable< Entity > Entities { get; }
		bool Contains( Entity entity );
		
		/// <returns>Whether something changed</returns>
		bool OnEntitiesAddedToScene( IEnumerable< Entity > entities );

		/// <returns>Whether something changed</returns>
		bool OnEntitiesRemovedFromScene( IEnumerable< Entity > entities );
		
		/// <summary>
		/// Writes the children of the SelectionSet element; the start tag and attributes are
		/// already written.
		/// </summary>
		void SerializeContent( SelectionSetManager manager, XmlWriter writer );
		/// <summary>
		/// Starts on the first node inside the SelectionSet element and must leave the reader on
		/// its end tag.
		/// </summary>
		void DeserializeContent( SelectionSetManager manager, XmlReader reader );
	}

	public delegate void SelectionSetEventHandler( SelectionSetManager manager, ISelectionSet set );
	/// <summary>
	/// structural is true when sets were added or removed rather than only changed.
	/// </summary>
	public delegate void SelectionSetsChangeHandler( SelectionSetManager manager, bool structural );
}
