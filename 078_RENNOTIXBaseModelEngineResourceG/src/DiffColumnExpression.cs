/*
 * Gives first minus second as a StorageSize, treating DBNull as absent: a missing second returns
 * first unchanged, a missing first returns negated second, and both missing returns DBNull.
 */
namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using RENNOTIX.Base.Model.Budgets;
  using RENNOTIX.Tools.G2Utility;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;

  public sealed class DiffColumnExpression : DataColumnExpression {

    public DiffColumnExpression(string first, string second) : base(first, second) {}

    public override object GetValue(object[] args) {
      if (args[1] is System.DBNull) {
        return args[0];
      }
      if (args[0] is System.DBNull) {
        return -(StorageSize)args[1];
      }
      return (StorageSize)args[0] - (StorageSize)args[1];
    }
  }
}
