/*
 * Helps build ODBC command parameters from the columns of a DataTable, mapping each column's CLR
 * type to an ODBC type.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using System;
    using System.Data;
    using System.Data.Odbc;

    using RENNOTIX.Tools.G2Utility;

    public static class OdbcUtil
    {
        /// <summary>
        /// Adds one parameter per field name, in the given order, each named "@" plus the column
        /// name and bound to that column as its source. A name not found in the table makes the
        /// column null, so the ColumnName access throws.
        /// </summary>
        public static void AddParametersForFields(OdbcCommand cmd, DataTable table, params string[] fieldNames)
        {
            foreach (string fieldName in fieldNames)
            {
                DataColumn col = table.Columns[fieldName];
                OdbcParameter param = cmd.CreateParameter();
                param.ParameterName = "@" + col.ColumnName;
                param.OdbcType = GetOdbcType(col.DataType);
                param.SourceColumn = col.ColumnName;
                cmd.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Only int, DateTime, byte, long and string are mapped; any other type fails a debug check
        /// and then falls back to Int.
        /// </summary>
        private static OdbcType GetOdbcType(Type type)
        {
            if (type == typeof(int))
            {
                return OdbcType.Int;
            }
            if (type == typeof(DateTime))
            {
                return OdbcType.DateTime;
            }
            if (type == typeof(byte))
            {
                return OdbcType.TinyInt;
            }
            if (type == typeof(long))
            {
                return OdbcType.BigInt;
            }
            if (type == typeof(string))
            {
                return OdbcType.VarChar;
            }
            RENNOTIX.Tools.Base.G2Debug.Fail(string.Format("Unsupported data type {0}.", type));
            return OdbcType.Int;
        }
    }
}
