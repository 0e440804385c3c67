using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Apps.Editor.View.ProgressUnlock
{
	internal static class EntityEnumerable
	{
		/// <summary>
		/// Each entity of the source with all its descendants; the descendants come before the
		/// entity.
		/// </summary>
		internal static IEnumerable<Entity> ExpandToIncludeChildrenEntities(this IEnumerable<Entity> source)
		{
			foreach (Entity entity in source)
			{
				foreach (Entity child in entity.ChildrenRecursive)
					yield return child;

				yield return entity;
			}
		}
	}
}
