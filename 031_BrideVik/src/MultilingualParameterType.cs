using System;
using BrideVik;

namespace BrideVik
{
    /// <summary>
    /// Defines the type for a multilingual parameter.
    /// </summary>
    public enum MultilingualParameterType
    {
        /// <summary>
        /// Type with an invariant value
        /// </summary>
        InvariantText = 0,

        /// <summary>
        /// Type with multilingual values
        /// </summary>
        MultilingualText,
    }
}
