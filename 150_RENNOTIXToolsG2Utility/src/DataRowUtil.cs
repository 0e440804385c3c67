/*
 * Extension methods that read a typed field from a DataRow and fall back to a default when the
 * table has no such column or the stored value is DBNull; the second overload reads a chosen row
 * version such as Original.
 */
using System;
using System.Data;

namespace RENNOTIX.Tools.G2Utility
{
    public static class DataRowUtil
    {
        #region Static Methods

        public static T GetValueOrDefault<T>(this DataRow row, string fieldName, T defaultValue)
        {
            if (row.Table.Columns.Contains(fieldName))
            {
                object value = row[fieldName];
                if (!(value is DBNull))
                    return (T) value;
            }

            return defaultValue;
        }


        public static T GetValueOrDefault<T>(this DataRow srcRow, string fieldName, DataRowVersion version, T defaultValue)
        {
            if (srcRow.Table.Columns.Contains(fieldName))
            {
                object value = srcRow[fieldName, version];
                if (value is DBNull == false)
                    return (T) value;
            }

            return defaultValue;
        }

        #endregion
    }
}
