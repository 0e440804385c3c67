using System.ServiceModel;

namespace RENNOTIX.Tools.ResourceServerServices
{
	/// <summary>
	/// The resource server's WCF service at net.pipe://localhost/RuntimeResourceIDsResolver: turns a
	/// 64-bit runtime resource id into the resource id text, or null/empty when it is unknown.
	/// </summary>
	[ServiceContract]
	public interface IRuntimeResourceIDsResolver
	{
		[OperationContract]
		string ResolveRuntimeResourceID(ulong rid64);
	}
}
