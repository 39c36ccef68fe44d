namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using BrideVik.ApplicationServer.Interfaces;

    internal static class ScriptHelper_1_34
    {
        /// <summary>
        /// Never throws. Empty input or a failure gives no names, so an expression data point
        /// becomes a script with no parameters.
        /// </summary>
        public static IEnumerable<string> GetUniqueDataPointParameterNames(string expressionString)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                return new string[0];
            }

            try
            {
                DataPointExpression_1_34 expression = new DataPointExpression_1_34(expressionString);
                return expression.OperandNames;
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);

                // do not stop
                return new string[0];
            }
        }

        /// <summary>
        /// parameterInfos must match the placeholders in count and order, otherwise
        /// GetExpressionAsString throws and the step fails.
        /// </summary>
        public static string BuildScript(List<ScriptDataPointParameterInfo> parameterInfos, string expression)
        {
            DataPointExpression_1_34 dataPointExpression = new DataPointExpression_1_34(expression);
            List<DataPointExpression_1_34.OperandValue> values = new List<DataPointExpression_1_34.OperandValue>();
            int index = 0;
            foreach (var parameterInfo in parameterInfos)
            {
                values.Add(new DataPointExpression_1_34.OperandValue(index, parameterInfo.MappedName));
                index++;
            }

            string script = dataPointExpression.GetExpressionAsString(values);

            // make sure case of operands and expressions is the same
            script = script.ToLowerInvariant();

            // add the keyword return
            script = "return " + script + ";";

            // replace the old expression keywords by script operators
            script = Regex.Replace(script, @"\band\b", "&&");
            // Whole-word replacement, so these words are left alone inside longer
            // identifiers. It runs after lowercasing, which makes both upper-case and lower-case
            // keywords match.
            script = Regex.Replace(script, @"\bor\b", "||");
            script = Regex.Replace(script, @"\bnot\b", "!");

            return script;
        }
    }
}
