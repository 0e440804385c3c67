using System.Data;
using RENNOTIX.Base.Model.Budgets;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// Owns a runtime resource list; disposing the manager disposes the list. The budget its totals
	/// are checked against is kept here.
	/// </summary>
	public abstract class RuntimeResourceManager : StrictDisposable
	{
		private readonly RuntimeResourceList list = new RuntimeResourceList();

		private Budget budget;

		public event BudgetChangedHandler BudgetChanged;

		public RuntimeResourceList List
		{
			get { return this.list; }
		}

		public ITotalsMatrix Totals
		{
			get { return this.list.Totals; }
		}

		/// <summary>
		/// Setting another budget raises BudgetChanged.
		/// </summary>
		public Budget Budget
		{
			get { return this.budget; }
			set
			{
				if (this.budget != value)
				{
					this.budget = value;
					if (this.BudgetChanged != null)
					{
						this.BudgetChanged(this, value);
					}
				}
			}
		}

		public void BeginInit()
		{
			this.list.BeginInit();
		}

		public void EndInit()
		{
			this.list.EndInit();
		}

		/// <summary>
		/// A view over the list's table, owned by the caller.
		/// </summary>
		public DataView CreateView()
		{
			return this.list.CreateView();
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
