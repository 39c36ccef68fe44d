/*
 * Pairs a CIP type code with the .NET type used to convert its values; both are fixed at
 * construction.
 */
using System;

namespace BrideVik.Online.ControlLogix.Standard
{
    public class TagTypeInfo
    {
        public CipType CipType { get; private set; }

        public Type DotNetType { get; private set; }

        public TagTypeInfo(CipType cipType, Type dotNetType)
        {
            CipType = cipType;
            DotNetType = dotNetType;
        }
    }
}
