/*
 * Keeps a table's name, its column definition text and its index column lists, and CreateTable
 * runs CREATE TABLE followed by one CREATE INDEX per list, all on one command.
 */
using System;
using System.Data.SqlServerCe;

namespace MetaDB
{
	public class SqlCeTableDefinition
	{
		public SqlCeTableDefinition(string tableName, string tableDefinition, params string[] indices)
		{
			TableName = tableName;
			TableDefinition = tableDefinition;
			Indices = indices;
		}

		public void CreateTable(SqlCeConnection connection)
		{
			using (SqlCeCommand command = connection.CreateCommand())
			{
				command.CommandText = String.Format(@"CREATE TABLE {0} ({1})", TableName, TableDefinition);
				command.ExecuteNonQuery();

				foreach (string s in Indices)
				{
					// Commas in the column list become underscores in the index name, so "a,b" on
					// table T gives the index T_index_a_b.
					String indexName = String.Format(@"{0}_index_{1}", TableName, s.Replace(',', '_'));
					command.CommandText = String.Format(@"CREATE INDEX {0} ON {1}({2})", indexName, TableName, s);
					command.ExecuteNonQuery();
				}
			}
		}

		string TableName { get; set; }
		string TableDefinition { get; set; }
		string[] Indices { get; set; }
	}
}
