/*
 * Contract for a batch that can be cleared and reports its size.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls
{
	public interface IBatch
	{
		void Clear();
		int BatchSize { get; }
	}
}
