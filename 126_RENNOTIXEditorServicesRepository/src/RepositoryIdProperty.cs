using System;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Services.Repository.Implementation {

	internal class RepositoryIdProperty {
		
		/// <summary>
		/// Only the KNOWN_EXISTS_HAS_NONDEFAULT_VALUE state counts as a set id, so an id read in any other state is
		/// left out.
		/// </summary>
		public static bool HasNonDefaultValue(RepositoryIdProperty property) {
			return property.State == Entity.PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE;
		}
		
		public string Name;
		public Guid Id;
		public Entity.PropertyState State;
	}
}
