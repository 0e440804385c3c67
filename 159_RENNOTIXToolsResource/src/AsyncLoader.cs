/*
 * Loads a batch of resources through the ResourceDatabase singleton and reports a warning for each
 * one whose load did not succeed. Load raises a ReverseSemaphore count before each request and
 * then waits on it, and every callback lowers the count. The semaphore field is shared between
 * Load and the callback and is only set while Load runs.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	/// <summary>
	/// Asynchronous resource loader.
	/// </summary>
	public class AsyncLoader
	{
		private readonly IErrorContext errorContext;

		public AsyncLoader(IErrorContext errorContext)
		{
			this.errorContext = errorContext;
		}

		public void Load(IEnumerable<ResourceID> resourceIds) {
			semaphore = new ReverseSemaphore();

			foreach (ResourceID id in resourceIds)
			{
				semaphore.Increment();
				Singleton<ResourceDatabase>.Instance.BeginLoadResource(id, ResourceLoadedCallback);
			}

			semaphore.Wait();
			semaphore = null;
		}

		private void PrintWarning(string msg)
		{
			errorContext.ReportMessage("Warning: " + msg);
		}

		private void ResourceLoadedCallback(ResourceLoadedCallbackInfo info)
		{
			G2Debug.Assert(info.id != (ResourceID)null);
			if (!info.Succeded)
			{
				PrintWarning("Unable to load " + info.id);
			}
			semaphore.Decrement();
		}

		private ReverseSemaphore semaphore = null;
	}
}
