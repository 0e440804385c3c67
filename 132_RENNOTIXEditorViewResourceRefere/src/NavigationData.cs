/*
 * Holds one immutable history entry, a reference direction paired with a resource ID, which the
 * references view pushes onto its back and forward stacks so it can later restore that state.
 */
using System;
using RENNOTIX.Editor.Model.ResourceReferences;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.View.ResourceReferences
{
	internal class NavigationData
	{
		private readonly ReferenceDirection direction;
		private readonly ResourceID resourceID;

		public NavigationData(ReferenceDirection direction, ResourceID resourceID)
		{
			this.direction = direction;
			this.resourceID = resourceID;
		}

		public override string ToString()
		{
			return String.Format("direction: {0}, resourceID: {1}", direction, resourceID);
		}

		public ReferenceDirection Direction
		{
			get { return direction; }
		}

		public ResourceID ResourceID
		{
			get { return resourceID; }
		}
	}
}
