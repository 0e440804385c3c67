/*
 * Carries the outcome of one resource load to a load callback: the resource ID, the resulting
 * path, a monitor ID and the output and error text. Success means a path that is neither empty nor
 * "[invalid-path]".
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	public class ResourceLoadedCallbackInfo
	{
		public readonly ResourceID id;
		public readonly string path;
		public readonly int monitorID;
		public string outputMessage, errorMessage;

		public ResourceLoadedCallbackInfo(ResourceID id, string path, int monitorID, string outputMessage, string errorMessage)
		{
			this.id = id;
			this.path = path;
			this.monitorID = monitorID;
			this.outputMessage = outputMessage;
			this.errorMessage = errorMessage;
		}

		public bool Succeded { get { return !string.IsNullOrEmpty(path) && path != "[invalid-path]"; } }
	}
}
