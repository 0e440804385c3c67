/*
 * Wraps a ResourceID as an error origin named by its ToString text, with an AsOrigin extension for
 * building one inline.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	public static class ResourceOriginUtil
	{
		public static ResourceOrigin AsOrigin(this ResourceID resourceID)
		{
			return new ResourceOrigin(resourceID);
		}
	}

	public sealed class ResourceOrigin : IErrorMessageOrigin
	{
		private ResourceID resourceID;

		public string Name
		{
			get { return resourceID.ToString(); }
		}

		public ResourceOrigin(ResourceID resourceID)
		{
			this.resourceID = resourceID;
		}
	}
}
