using System.Collections.Generic;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.NamedParameters
{
    /// <summary>
    /// The named parameters shown under one UI category. A null UiCategory is the group of
    /// parameters that belong to no category; it has no title row.
    /// </summary>
    public class NamedParameterCategory
    {
        public NamedParameterCategory(ParameterUiCategory uiCategory, IEnumerable<INamedParameter> namedParameters)
        {
            UiCategory = uiCategory;
            NamedParameters = namedParameters;
        }

        public ParameterUiCategory UiCategory { get; }

        public IEnumerable<INamedParameter> NamedParameters { get; }
    }
}
