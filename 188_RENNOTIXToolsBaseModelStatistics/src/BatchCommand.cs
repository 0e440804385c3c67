/*
 * Runs one parameterised SQL statement for each item of a sequence over an existing ODBC
 * connection and transaction, packing several statements into each command to cut round trips.
 * Submit splits the records into full batches of batchSize and at most one smaller trailing batch.
 * For each batch it builds a command and calls the CreateParameters callback once per statement to
 * give every record its own block of parameters. It then hands each record to the caller's
 * setParameters callback through ParamAccess, which only sees the current record's block.
 * CreateParameters must be assigned before Submit is called.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;

    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;

    public sealed class BatchCommand : IDisposable
    {
        /// <summary>
        /// Raised before each batch runs, with the zero-based index of the first record in that
        /// batch.
        /// </summary>
        public event UploadingRecordHandler UploadingRecord;

        /// <summary>
        /// Only stores its arguments, and Dispose leaves the connection and transaction untouched.
        /// </summary>
        public BatchCommand(
            string commandText,
            int batchSize,
            OdbcTransaction transaction,
            OdbcConnection connection)
        {
            this.commandText = commandText;
            this.batchSize = batchSize;
            this.transaction = transaction;
            this.connection = connection;
        }

        /// <summary>
        /// Must add the same number of parameters to the command on every call, because ParamAccess
        /// finds a record's block by multiplying that count by the record's position in the batch.
        /// </summary>
        public CreateParametersHandler CreateParameters
        { get; set; }

        /// <summary>
        /// Each Submit disposes the commands it creates, so nothing is held between submits; the
        /// upload listeners are let go.
        /// </summary>
        public void Dispose()
        {
            UploadingRecord = null;
        }

        /// <summary>
        /// Example: 25 records with batchSize 10 give fullBatchCount 2 and partialBatchSize 5. One
        /// 10-statement command runs twice, raising events at indices 0 and 10, then a 5-statement
        /// command runs once, raising an event at index 20. A single enumerator is shared by both
        /// phases, so the records are read in order exactly once.
        /// </summary>
        public void Submit<T>(IEnumerable<T> data, SetParametersHandler<T> setParameters)
        {
            G2Debug.Assert(batchSize > 0);
            G2Debug.Assert(CreateParameters != null);

            int recordCount = data.GetCountFast();
            if (recordCount == 0)
            {
                return;
            }

            int fullBatchCount = recordCount / batchSize;
            int partialBatchSize = recordCount % batchSize;

            IEnumerator<T> dataReader = data.GetEnumerator();
            int? paramCount = null;

            // When there are fewer records than batchSize, paramCount stays null, so the later
            // consistency assert is skipped.
            if (recordCount >= batchSize)
            {
                // The full-batch command is reused for every full batch, so setParameters must set
                // every parameter of each record, or values from the previous batch stay in place.
                using (OdbcCommand cmd = connection.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    // The text is commandText followed by ';', passed through Repeat with the
                    // batch size, so that the single command can carry one statement per record.
                    cmd.CommandText = (commandText + ';').Repeat(batchSize);
                    paramCount = AddParameters(cmd, batchSize);

                    ParamAccess paramAccess = new ParamAccess(cmd, paramCount.Value);

                    for (int batchIndex = 0; batchIndex < fullBatchCount; ++batchIndex)
                    {
                        RaiseUploadingRecord(batchIndex * batchSize);

                        for (int withinBatchIndex = 0; withinBatchIndex < batchSize; ++withinBatchIndex)
                        {
                            paramAccess.WithinBatchIndex = withinBatchIndex;
                            bool didMove = dataReader.MoveNext();
                            G2Debug.Assert(didMove);

                            setParameters(paramAccess, dataReader.Current);
                        }

                        cmd.ExecuteNonQuery();
                    }
                }
            }

            if (partialBatchSize > 0)
            {
                using (OdbcCommand cmd = connection.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = (commandText + ';').Repeat(partialBatchSize);
                    int partialBatchParamCount = AddParameters(cmd, partialBatchSize);
                    // The per-record parameter count must match the one used for full batches.
                    G2Debug.Assert(!paramCount.HasValue || paramCount.Value == partialBatchParamCount, "Inconsistent number of parameters added.");

                    ParamAccess paramAccess = new ParamAccess(cmd, partialBatchParamCount);

                    RaiseUploadingRecord(fullBatchCount * batchSize);

                    for (int withinBatchIndex = 0; withinBatchIndex < partialBatchSize; ++withinBatchIndex)
                    {
                        paramAccess.WithinBatchIndex = withinBatchIndex;
                        bool didMove = dataReader.MoveNext();
                        G2Debug.Assert(didMove);
                        setParameters(paramAccess, dataReader.Current);
                    }

                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void RaiseUploadingRecord(int recordIndex)
        {
            if (UploadingRecord != null)
            {
                UploadingRecord(recordIndex);
            }
        }

        /// <summary>
        /// Returns the number of parameters one CreateParameters call adds, and asserts that all
        /// count calls add the same number. It returns 0 when count is 0. The command must start
        /// with no parameters.
        /// </summary>
        private int AddParameters(OdbcCommand command, int count)
        {
            G2Debug.Assert(command.Parameters.Count == 0);

            int? paramCount = null;

            for (int i = 0; i < count; ++i)
            {
                int countBefore = command.Parameters.Count;
                CreateParameters(command);
                int paramsAdded = command.Parameters.Count - countBefore;
                if (!paramCount.HasValue)
                {
                    paramCount = paramsAdded;
                }
                else
                {
                    G2Debug.Assert(paramCount.Value == paramsAdded, "Inconsistent number of parameters added.");
                }
            }

            return paramCount ?? 0;
        }

        private readonly string commandText;

        private readonly int batchSize;

        private readonly OdbcTransaction transaction;

        private readonly OdbcConnection connection;

        /// <summary>
        /// Lets setParameters read and write parameters by name, limited to the block of the record
        /// at WithinBatchIndex.
        /// </summary>
        private sealed class ParamAccess : IParamAccess
        {
            public ParamAccess(OdbcCommand command, int paramCount)
            {
                this.command = command;
                this.paramCount = paramCount;
            }

            public object this[string paramName]
            {
                get
                {
                    return FindParameter(paramName).Value;
                }
                set
                {
                    FindParameter(paramName).Value = value;
                }
            }

            public int WithinBatchIndex
            { get; set; }

            private OdbcParameter FindParameter(string paramName)
            {
                // Example: with 3 parameters per record and WithinBatchIndex 2, only parameters 6
                // to 8 are searched.
                int offset = paramCount * WithinBatchIndex;

                for (int i = offset; i < offset + paramCount; ++i)
                {
                    if (command.Parameters[i].ParameterName == paramName)
                    {
                        return command.Parameters[i];
                    }
                }
                // A name that is missing from the current record's block throws, even if the same
                // name exists in another record's block.
                throw new IndexOutOfRangeException(string.Format("Unknown parameter {0} in batch {1}.", paramName, WithinBatchIndex));
            }

            private readonly OdbcCommand command;

            private readonly int paramCount;
        }
    }
}
