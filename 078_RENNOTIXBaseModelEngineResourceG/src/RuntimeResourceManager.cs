using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// Owns a runtime resource list; disposing the manager disposes the list.
	/// </summary>
	public abstract class RuntimeResourceManager : StrictDisposable
	{
		private readonly RuntimeResourceList list = new RuntimeResourceList();

		public RuntimeResourceList List
		{
			get { return this.list; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.list.Dispose();
			}
		}
	}
}
