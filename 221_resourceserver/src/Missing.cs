using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace resourceserver
{
	internal abstract class ResourceRequester
	{
		protected ResourceRequester(bool hasAncestor) { }
		public abstract string RequesterInfo { get; }
		public virtual void DispatchResult(LoadResourceResult result) { }
		public DateTime? AnswerTime;
		public DateTime CreationTime;
	}
	internal class RemoteCallResourceRequester : ResourceRequester { public RemoteCallResourceRequester(RENNOTIX.Tools.Connection.RemoteCallManager.RemoteCall call, bool hasAncestor, bool usesRuntimeResourceIDs) : base(hasAncestor) {} public override string RequesterInfo => ""; }
	internal class LeafResourceRequest : ResourceRequest { }
	internal class Logger : IDisposable { public Logger(ResourceServer s, Settings settings) {} public void Dispose(){} }
	internal class Gui { }
	internal class G2Form : System.Windows.Forms.Form { }
	internal class ErrorListSorter : System.Collections.IComparer { public int Compare(object a, object b) => 0; }
	internal class FileServer { }
	internal class ThrottleCounters { }
	internal class ProtocolWrapper { }
	internal class ProtocolManager { }
	internal class ProtocolHandler { }
}
