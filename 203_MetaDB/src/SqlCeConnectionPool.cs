/*
 * Hands out open SQL Server Compact connections wrapped in disposable handles and takes them back
 * when a handle is disposed, reusing the most recently returned connection first. Allocate and
 * Handle.Dispose lock the same object around the shared list, so handles can be taken and returned
 * from different threads. Returned connections are kept open for the next caller.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace MetaDB
{
	class SqlCeConnectionPool
	{
		readonly string connectionString;
		readonly object lockObj = new object();
		readonly List<SqlCeConnection> pool = new List<SqlCeConnection> { };

		public SqlCeConnectionPool(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public Handle Allocate()
		{
			SqlCeConnection connection;
			lock (lockObj)
			{
				if (pool.Count == 0)
				{
					connection = new SqlCeConnection(connectionString);
					connection.Open();
				}
				else
				{
					// Takes from the end of the list, so the last connection returned is the first
					// reused.
					connection = pool[pool.Count - 1];
					pool.RemoveAt(pool.Count - 1);
				}

				return new Handle(connection, this);
			}
		}

		internal class Handle : System.IDisposable
		{
			public SqlCeConnection connection;

			readonly SqlCeConnectionPool connectionPool;

			public SqlCeConnection Connection => connection;

			public Handle(SqlCeConnection connection, SqlCeConnectionPool connectionPool)
			{
				this.connectionPool = connectionPool;
				this.connection = connection;
			}

			public void Dispose()
			{
				lock (connectionPool.lockObj)
				{
					// A second Dispose on the same handle finds connection null and returns, so
					// one connection is not added to the pool twice.
					if (connection == null)
						return;

					connectionPool.pool.Add(Connection);
					connection = null;
				}
			}
		}
	}
}
