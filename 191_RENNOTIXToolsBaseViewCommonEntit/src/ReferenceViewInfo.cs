/*
 * Holds a property name and a single string made by joining the given entity IDs' string forms end
 * to end, with no separator.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
	internal struct ReferenceViewInfo
	{
		private readonly string entityString;
		private readonly string propertyName;

		public ReferenceViewInfo(IEnumerable<EntityID> entities, string propertyName)
		{
			// At least one entity is needed, because Aggregate without a seed throws on an empty
			// sequence.
			entityString = entities
				.Select(x => x.ToString())
				.Aggregate((a, b) => a + b);

			this.propertyName = propertyName;
		}
	}
}
