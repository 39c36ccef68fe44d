/*
 * Immutable description of how a provider marks command parameters: the placeholder style, its
 * symbol such as "@", ":" or "?", and the IsOADateRequired flag, which defaults to false.
 */
using System;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public class CommandParameterInfo
    {
        public CommandParameterInfoType Type { get; }

        public string Symbol { get; }

        public bool IsOADateRequired { get; }

        public CommandParameterInfo(CommandParameterInfoType type, string symbol, bool isOADateRequired = false)
        {
            Type = type;
            Symbol = symbol;
            IsOADateRequired = isOADateRequired;
        }
    }
}
