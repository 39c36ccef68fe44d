/*
 * Combines read queries that differ only in their single selected column into one select that
 * returns all of those columns. When a query's select list is one plain column, the query is
 * normalized, and its text from FROM onwards, together with its parameters, becomes a grouping
 * key. Queries with the same key collect their columns in one QueryMerge. Queries that cannot be
 * merged pass through as their own MergedSqlStatement, and all groups are emitted after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace BrideVik.EndPointAccessAdapter.Sql
{
    internal static class SqlQueryOptimizer
    {
        /// <summary>
        /// Collects one group. The three lists grow together, so position i refers to the same data
        /// point in each.
        /// </summary>
        private class QueryMerge
        {
            public string StringAfterColumn { get; }

            public GenericCommandParameter[] OptionalCommandParameters { get; }

            public List<int> DataPointIndicies = new List<int>();

            public List<string> ColumnNames = new List<string>();

            public List<SqlStatement> SingleSqlStatements = new List<SqlStatement>();

            public QueryMerge(string stringAfterColumn, GenericCommandParameter[] optionalCommandParameters)
            {
                StringAfterColumn = stringAfterColumn;
                OptionalCommandParameters = optionalCommandParameters;
            }

            public void AddColumn(int dataPointIndex, string column, SqlStatement singleSqlStatement)
            {
                DataPointIndicies.Add(dataPointIndex);
                ColumnNames.Add(column);
                SingleSqlStatements.Add(singleSqlStatement);
            }
        }

        /// <summary>
        /// Example: "select a from t where x=1" and "select b from t where x=1" with equal
        /// parameters share the key "from t where x=1". Together they yield "select a, b from t
        /// where x=1", with both statements and indices kept in input order. "select a, b from t"
        /// has more than one column and passes through alone. A group with only one query is still
        /// rebuilt as a new select.
        /// </summary>
        public static IEnumerable<MergedSqlStatement> GetMergedQueries(List<SqlReadQueryWithDataPointIndex> readQueryDataPoints)
        {
            var result = new List<MergedSqlStatement>();

            var queryMerges = new List<QueryMerge>();

            foreach (var queryDataPoint in readQueryDataPoints)
            {
                var sqlString = queryDataPoint.SqlQuery.CommandText;
                var columnNameExpression = GetSingleColumnNameExpressionOrNull(sqlString);
                if (string.IsNullOrEmpty(columnNameExpression))
                {
                    result.Add(new MergedSqlStatement(
                        queryDataPoint.SqlQuery,
                        new[] { queryDataPoint.SqlQuery },
                        new[] { queryDataPoint.DataPointIndex }));
                    continue;
                }
                var normalizedSql = NormalizeQuery(sqlString);
                var stringAfterColumn = GetQueryStringAfterColumn(normalizedSql);
                // A group matches only on identical normalized text and on equal parameter names
                // and values in the same order.
                var queryMerge = queryMerges.FirstOrDefault(a => a.StringAfterColumn == stringAfterColumn
                    && SameParameters(a.OptionalCommandParameters, queryDataPoint.SqlQuery.OptionalCommandParameters));
                if (queryMerge == null)
                {
                    queryMerge = new QueryMerge(stringAfterColumn, queryDataPoint.SqlQuery.OptionalCommandParameters);
                    queryMerges.Add(queryMerge);
                }
                queryMerge.AddColumn(queryDataPoint.DataPointIndex, columnNameExpression, queryDataPoint.SqlQuery);
            }

            foreach (var queryMerge in queryMerges)
            {
                var mergedSqlStatement = new MergedSqlStatement(
                    new SqlStatement($"select {string.Join(", ", queryMerge.ColumnNames)} {queryMerge.StringAfterColumn}", queryMerge.OptionalCommandParameters),
                    queryMerge.SingleSqlStatements,
                    queryMerge.DataPointIndicies);

                result.Add(mergedSqlStatement);
            }

            return result;
        }

        /// <summary>
        /// Null arrays count as empty. Order matters, so the same parameters in a different order
        /// prevent merging.
        /// </summary>
        private static bool SameParameters(GenericCommandParameter[] first, GenericCommandParameter[] second)
        {
            // Parameters are created per statement, so they are compared by name and value.
            return (first ?? new GenericCommandParameter[0]).Select(a => new { a.Name, a.Value })
                .SequenceEqual((second ?? new GenericCommandParameter[0]).Select(a => new { a.Name, a.Value }));
        }

        /// <summary>
        /// Returns the text between select and FROM only when it is one plain column. A space,
        /// bracket or comma there, a missing FROM, an empty list or any exception gives null.
        /// Example: "select a from t" loses its first seven characters to become "a from t", is cut
        /// at " FROM " (found case-insensitively) and returns "a"; a * passes as well.
        /// </summary>
        private static string GetSingleColumnNameExpressionOrNull(string query)
        {
            const string start = "select";
            const string fromStart = " FROM ";
            const string seperator = " ";
            try
            {
                //Check if the start is valid
                if (query.Length < start.Length + seperator.Length)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(query) || !query.StartsWith(start, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    return null;
                }
                //Trim the seperator behind select (should be one ' ' but might be more
                var tmp = query.Substring(7);
                //Cut the FROM part
                var index = tmp.IndexOf(fromStart, StringComparison.InvariantCultureIgnoreCase);
                if (index < 0)
                {
                    return null;
                }
                tmp = tmp.Substring(0, index);
                tmp = tmp.Trim();
                if (string.IsNullOrEmpty(tmp))
                {
                    return null;
                }
                //Check if there is only one columns selected
                var notAllowedCharacters = new[] { ' ', '(', ')', ',' };
                foreach (var notAllowedCharacter in notAllowedCharacters)
                {
                    if (tmp.Contains(notAllowedCharacter))
                    {
                        return null;
                    }
                }
                return tmp.Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Collapses runs of spaces into one, so "select  a   from t" becomes "select a from t" and
        /// queries that differ only in spacing share a key. Queries containing quotes are returned
        /// unchanged so that spaces inside literals are kept. Only the space character is split on.
        /// </summary>
        private static string NormalizeQuery(string query)
        {
            //Only normalize when there is not a string in it
            if (query.Contains("'") || query.Contains("\""))
            {
                return query;
            }
            string result = null;
            var splitted = query.Split(' ');
            for (int i = 0; i < splitted.Length; i++)
            {
                if (result == null)
                {
                    result = splitted[i].Trim();
                }
                else if (!string.IsNullOrEmpty(splitted[i]))
                {
                    result += " " + splitted[i].Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// Assumption: FROM is in sql string with space befor and after (checked in caller)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private static string GetQueryStringAfterColumn(string query)
        {
            // The +1 skips the leading space: in "select a from t" the match is at 8, so the
            // result starts at 9 and is "from t", keeping FROM's original case.
            var index = query.IndexOf(" FROM ", StringComparison.InvariantCultureIgnoreCase) + 1;
            return query.Substring(index, query.Length - index);
        }
    }

    /// <summary>
    /// Pairs a read statement with the position of its data point, so merged results can be mapped
    /// back.
    /// </summary>
    public class SqlReadQueryWithDataPointIndex
    {
        public int DataPointIndex { get; set; }
        public SqlStatement SqlQuery { get; set; }
    }
}
