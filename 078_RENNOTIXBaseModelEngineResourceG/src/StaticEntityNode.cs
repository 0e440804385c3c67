/*
 * Entity node for a fixed entity whose path and streaming flag are set once at construction and
 * returned by the base-class overrides.
 */
using System;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class StaticEntityNode : EntityNode
	{
		public StaticEntityNode(EntityID id, string path, bool isStreaming, GlobalResourceGraphState globalResourceGraphState)
		: base(id, globalResourceGraphState)
		{
			this.path = path;
			this.isStreaming = isStreaming;
		}
		public override string Path
		{
			get { return path; }
		}
		public override string Name
		{
			// Takes the text after the last backslash, so "a\b\c" yields "c"; with no backslash,
			// LastIndexOf gives -1 and the whole path is returned.
			get { return path.Substring(path.LastIndexOf("\\") + 1); }
		}
		protected override bool IsStreaming
		{
			get { return isStreaming; }
		}
		private readonly bool isStreaming;
		private readonly string path;
	}
}
