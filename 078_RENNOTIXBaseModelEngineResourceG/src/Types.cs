/*
 * Declares an old/new version selector and the handler signature for reporting a new Budget.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Budgets;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
    public enum DataVersion
    {
        Old,
        New,
    }

    public delegate void BudgetChangedHandler(object sender, Budget newBudget);
}
