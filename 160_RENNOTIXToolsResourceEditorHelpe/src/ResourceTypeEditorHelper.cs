/*
 * Stores the resource type extension passed to its constructor in a private field.
 */
namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	public class ResourceTypeEditorHelper
	{
		private string resourceTypeExtension;

		public ResourceTypeEditorHelper(string resourceTypeExtension)
		{
			this.resourceTypeExtension = resourceTypeExtension;
		}
	}
}
