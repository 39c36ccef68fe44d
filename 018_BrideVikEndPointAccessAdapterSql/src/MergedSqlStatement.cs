/*
 * Carries the result of merging read queries: one combined statement to run, plus the single
 * statements it replaces and the data point index of each, in matching order.
 */
using System;
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    class MergedSqlStatement
    {
        public SqlStatement CombinedSqlStatement { get; }
        public IReadOnlyList<SqlStatement> SingleSqlStatements { get; }
        public IReadOnlyList<int> DataPointIndicies { get; }

        /// <summary>
        /// Every argument is required, and a null one throws ArgumentNullException. Entry i of
        /// SingleSqlStatements belongs to entry i of DataPointIndicies.
        /// </summary>
        public MergedSqlStatement(SqlStatement combinedSqlStatement, IReadOnlyList<SqlStatement> singleStatements, IReadOnlyList<int> dataPointIndicies)
        {
            CombinedSqlStatement = combinedSqlStatement ?? throw new ArgumentNullException(nameof(combinedSqlStatement));
            SingleSqlStatements = singleStatements ?? throw new ArgumentNullException(nameof(singleStatements));
            DataPointIndicies = dataPointIndicies ?? throw new ArgumentNullException(nameof(dataPointIndicies));
        }

    }
}
