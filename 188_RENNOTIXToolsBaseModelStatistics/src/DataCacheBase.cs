/*
 * Base class for caches that keep their own open ODBC connection to the statistics database,
 * opened when the object is constructed. It also records the creation time, so callers can judge
 * staleness through Age. Derived classes add to errors, and Errors hands out a copy taken under
 * mutex.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;

    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;

    public abstract class DataCacheBase : DisposableUtil.Disposable, ICachedObject
    {
        public abstract bool IsValid
        { get; }

        public IEnumerable<ErrorMessage> Errors
        {
            get
            {
                lock (mutex)
                {
                    // The copy lets callers enumerate while other threads add errors, as long as
                    // writers also lock mutex.
                    return new List<ErrorMessage>(errors);
                }
            }

        }

        public TimeSpan Age
        {
            get { return DateTime.Now.Subtract(creationTime); }
        }

        /// <summary>
        /// The connection is opened here, so construction fails if the connection string is missing
        /// or the database cannot be reached.
        /// </summary>
        protected DataCacheBase()
        {
            connection = new OdbcConnection(ConnectionHelper.ConnectionString);
            connection.Open();
        }

        protected OdbcConnection Connection
        {
            get { return connection; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposableUtil.DisposeAndNull(ref connection);
            }
        }

        /// <summary>
        /// Shared with derived classes, which must hold it while changing errors for the snapshot
        /// in Errors to stay consistent.
        /// </summary>
        protected readonly object mutex = new object();

        private readonly DateTime creationTime = DateTime.Now;

        private OdbcConnection connection;

        protected readonly ICollection<ErrorMessage> errors = new List<ErrorMessage>();
    }
}
