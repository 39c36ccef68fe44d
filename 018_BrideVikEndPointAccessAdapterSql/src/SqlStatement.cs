/*
 * Holds SQL text with its optional command parameters. The text is required, while the parameter
 * array may be null, which SqlQueryOptimizer treats as having no parameters.
 */
using System;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public class SqlStatement
    {
        public string CommandText { get; }
        public GenericCommandParameter[] OptionalCommandParameters { get; }
        public SqlStatement(string sqlStatement, GenericCommandParameter[] optionalCommandParameters)
        {
            if (sqlStatement == null) { throw new ArgumentNullException(nameof(sqlStatement)); }
            CommandText = sqlStatement;
            OptionalCommandParameters = optionalCommandParameters;
        }
    }
}
