/*
 * Groups the table name, column name and description of one column.
 */
namespace Metrics
{
  public struct FieldDesc
  {
    public string table;
    public string column;
    public string desc;
  }
}
