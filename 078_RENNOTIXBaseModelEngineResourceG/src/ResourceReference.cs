/*
 * Value object for an edge from a source node to a target resource, carrying an install-time flag
 * and a streaming policy. Equality covers all four fields and the hash mixes the same four, so
 * equal references hash alike and work as dictionary keys and diff entries.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public class ResourceReference
	{
		private readonly bool installTime;

		private readonly RENNOTIX.Base.Model.EngineResourceGraph.StreamingPolicy streamingPolicy;

		private readonly IRuntimeResourceNode target;

		private readonly IRuntimeResourceGraphNode source;

		/// <summary>
		/// Browsable(false) hides Target from property-grid style editors.
		/// </summary>
		[Browsable(false)]
		public IRuntimeResourceNode Target
		{
			get
			{
				return this.target;
			}
		}

		public IRuntimeResourceGraphNode Source
		{
			get
			{
				return this.source;
			}
		}

		public bool InstallTime
		{
			get
			{
				return this.installTime;
			}
		}

		public RENNOTIX.Base.Model.EngineResourceGraph.StreamingPolicy StreamingPolicy
		{
			get
			{
				return this.streamingPolicy;
			}
		}

		public ResourceReference(IRuntimeResourceGraphNode source, IRuntimeResourceNode target, bool installTime, RENNOTIX.Base.Model.EngineResourceGraph.StreamingPolicy streamingPolicy)
		{
			this.source = source;
			this.target = target;
			this.installTime = installTime;
			this.streamingPolicy = streamingPolicy;
		}

		public override bool Equals(object obj)
		{
			RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference resourceReference = obj as RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference;
			// The source is compared through SafeEquals, the target through its own Equals, and
			// the flag and policy directly.
			return resourceReference != null && ObjectUtil.SafeEquals(this.source, resourceReference.Source) && this.target.Equals(resourceReference.Target) && this.installTime == resourceReference.InstallTime && this.streamingPolicy == resourceReference.StreamingPolicy;
		}

		public override int GetHashCode()
		{
			Hasher hasher = new Hasher();
			hasher.AppendObject(this.source);
			hasher.AppendObject(this.target);
			hasher.Append(this.installTime);
			hasher.Append(this.streamingPolicy);
			return hasher.Value;
		}
	}
}
