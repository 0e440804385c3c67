using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// A reference whose target is known only by its resource ID, recorded before the target node
	/// exists. LiveRuntimeResourceManager.UpdateUsers turns it into a LiveResourceReference once
	/// the node is found or made. Equality is by value over all four fields, so a removal built
	/// from an existing reference cancels the matching addition in a DiffList.
	/// </summary>
	public sealed class TemporaryResourceReference
	{
		/// <summary>
		/// The target of the reference: only its ID.
		/// </summary>
		public sealed class TargetResource
		{
			private readonly ResourceID id;

			public TargetResource(ResourceID id)
			{
				this.id = id;
			}

			public ResourceID ID
			{
				get { return this.id; }
			}
		}

		private readonly IRuntimeResourceGraphNode source;
		private readonly TargetResource target;
		private readonly bool installTime;
		private readonly StreamingPolicy streamingPolicy;

		public TemporaryResourceReference(IRuntimeResourceGraphNode source, ResourceID target, bool installTime, StreamingPolicy streamingPolicy)
		{
			this.source = source;
			this.target = new TargetResource(target);
			this.installTime = installTime;
			this.streamingPolicy = streamingPolicy;
		}

		public TemporaryResourceReference(ResourceReference reference)
			: this(reference.Source, reference.Target.ID, reference.InstallTime, reference.StreamingPolicy)
		{
		}

		public IRuntimeResourceGraphNode Source
		{
			get { return this.source; }
		}

		public TargetResource Target
		{
			get { return this.target; }
		}

		public bool InstallTime
		{
			get { return this.installTime; }
		}

		public StreamingPolicy StreamingPolicy
		{
			get { return this.streamingPolicy; }
		}

		public override bool Equals(object obj)
		{
			TemporaryResourceReference other = obj as TemporaryResourceReference;
			return other != null && ObjectUtil.SafeEquals(this.source, other.source) && ObjectUtil.SafeEquals(this.target.ID, other.target.ID) && this.installTime == other.installTime && this.streamingPolicy == other.streamingPolicy;
		}

		public override int GetHashCode()
		{
			Hasher hasher = new Hasher();
			hasher.AppendObject(this.source);
			hasher.AppendObject(this.target.ID);
			hasher.Append(this.installTime);
			hasher.Append(this.streamingPolicy);
			return hasher.Value;
		}
	}
}
