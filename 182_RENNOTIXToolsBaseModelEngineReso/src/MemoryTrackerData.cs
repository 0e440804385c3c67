/*
 * Defines pool identifiers with explicit int values, and a struct pairing a name, path and entity
 * ID.
 */
namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter
{
	public enum MemoryTrackerPoolID : int
	{
		System = 0,
		GPU = 1,
		DebugMemory = 2,
		UnknownMemory = 3
	}

	public struct FullStreamingStateName
	{
		public string nameProperty;
		public string path;
		public RENNOTIX.Tools.G2Utility.EntityID entityID;
	}
}
