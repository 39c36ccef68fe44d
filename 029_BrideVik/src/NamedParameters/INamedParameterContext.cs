/*
 * Supplies named parameter categories and the UI state of a parameter looked up by name.
 */
using System.Collections.Generic;

using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.NamedParameters
{
    public interface INamedParameterContext
    {
        IEnumerable<NamedParameterCategory> NamedParameterCategories { get; }
        ParameterUiState GetParameterState(string parameter);
    }
}
