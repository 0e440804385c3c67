/*
 * Registers the SQL Server Compact 3.5 provider factory in the in-memory system.data configuration
 * table, first removing any row with the same invariant name. A static flag makes later calls
 * return at once.
 */
using System;
using System.Data;
using System.Configuration;

namespace MetaDB
{
	public class SqlServerCeInit
	{
		static bool initialized;
		public static void Initialize()
		{
			if (initialized)
				return;

			try
			{
				DataSet dataSet = ConfigurationManager.GetSection("system.data") as DataSet;
				DataTable dataTable = dataSet.Tables[0];
				DataRow row = dataTable.Rows.Find("System.Data.SqlServerCe.3.5");
				if (row != null)
					dataTable.Rows.Remove(row);
				dataTable.Rows.Add(
						"Microsoft SQL Server Compact Data Provider",
						".NET Framework Data Provider for Microsoft SQL Server Compact",
						"System.Data.SqlServerCe.3.5",
						"System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe, Version=3.5.1.50, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
			}
			catch (ConstraintException)
			{
			}

			initialized = true;
		}
	}
}
