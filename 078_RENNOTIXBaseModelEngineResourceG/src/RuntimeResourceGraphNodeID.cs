/*
 * Identity of a graph node. Each constructor sets either a ResourceID or an EntityID and leaves
 * the other null. Equality compares both fields and the hash combines both, so a resource id and
 * an entity id never match each other.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public class RuntimeResourceGraphNodeID
	{
		private readonly RENNOTIX.Tools.G2Utility.ResourceID resourceID;

		private readonly RENNOTIX.Tools.G2Utility.EntityID entityID;

		public RENNOTIX.Tools.G2Utility.ResourceID ResourceID
		{
			get
			{
				return this.resourceID;
			}
		}

		public RENNOTIX.Tools.G2Utility.EntityID EntityID
		{
			get
			{
				return this.entityID;
			}
		}

		public RuntimeResourceGraphNodeID(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
		{
			this.resourceID = resourceID;
		}

		public RuntimeResourceGraphNodeID(RENNOTIX.Tools.G2Utility.EntityID entityID)
		{
			this.entityID = entityID;
		}

		public override bool Equals(object obj)
		{
			RuntimeResourceGraphNodeID runtimeResourceGraphNodeID = obj as RuntimeResourceGraphNodeID;
			return runtimeResourceGraphNodeID != null && this.resourceID == runtimeResourceGraphNodeID.resourceID && this.entityID == runtimeResourceGraphNodeID.entityID;
		}

		public override int GetHashCode()
		{
			Hasher hasher = new Hasher();
			hasher.AppendObject(this.resourceID);
			hasher.AppendObject(this.entityID);
			return hasher.Value;
		}

		public override string ToString()
		{
			string result;
			// Prints whichever id is set, checking the resource id first.
			if (this.resourceID != null)
			{
				result = this.resourceID.ToString();
			}
			else
			{
				result = this.entityID.ToString();
			}
			return result;
		}
	}
}
