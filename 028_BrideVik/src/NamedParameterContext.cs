using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.NamedParameters;

namespace BrideVik
{
	/// <summary>
	/// A Base implementation for a parameter context.
	/// </summary>
	public abstract class NamedParameterContext
		: INamedParameterContext
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="NamedParameterContext"/> class.
		/// </summary>
		/// <param name="loadedEndPointAdapter">The loaded end point adapter.</param>
		/// <param name="languageCode">The language code.</param>
		/// <exception cref="System.ArgumentNullException">
		/// loadedEndPointAdapter
		/// or
		/// languageCode
		/// </exception>
		public NamedParameterContext(EndPointAdapter.LoadedEndPointAdapter loadedEndPointAdapter, string languageCode)
		{
			if (loadedEndPointAdapter == null)
			{
				throw new ArgumentNullException("loadedEndPointAdapter");
			}
			if (languageCode == null)
			{
				throw new ArgumentNullException("languageCode");
			}

			m_LanguageCode = languageCode;
			ParametersUiSupport = loadedEndPointAdapter.EndPointAccessParametersUiSupport;
		}

		#endregion // Constructors

		#region INamedParameterContext implementation

		/// <summary>
		/// Gets the named parameter categories.
		/// </summary>
		/// <value>The named parameter categories.</value>
		public IEnumerable<NamedParameterCategory> NamedParameterCategories
		{
			get
			{
				// Categories are built on first access and cached for the lifetime of the context.
				if (m_NamedParameterCategories == null)
				{
					m_NamedParameterCategories = CreateNamedParameterCategories();
				}
				return m_NamedParameterCategories;
			}
		}

		/// <summary>
		/// Gets the named parameters.
		/// </summary>
		/// <value>The named parameters.</value>
		public IEnumerable<INamedParameter> NamedParameters
		{
			get
			{
				// Parameters are flattened in category order, so uncategorized ones come first.
				return GetNamedParameters(NamedParameterCategories);
			}
		}

		/// <summary>
		/// Gets the state of the given parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>The Parameter State</returns>
		public ParameterUiState GetParameterState(string parameter)
		{
			if (ParametersUiSupport != null)
			{
				// Each call rebuilds the full name and value list, so the state can depend on the
				// current values of every parameter.
				return ParametersUiSupport.GetParameterState(parameter, GetEndPointParameters());
			}
			// Without UI support, every parameter is visible and enabled.
			return new ParameterUiState { IsEnabled = true, IsVisible = true };
		}

		#endregion // INamedParameterContext implementation

		#region Shared Stuff

		/// <summary>
		/// Creates the named parameter categories.
		/// </summary>
		/// <returns>The parameter categories</returns>
		protected abstract IEnumerable<NamedParameterCategory> CreateNamedParameterCategories();

		/// <summary>
		/// Gets the named parameter categories.
		/// </summary>
		/// <param name="namedParameters">The named parameters.</param>
		/// <returns>The parameter categories</returns>
		protected IEnumerable<NamedParameterCategory> CreateNamedParameterCategories(IEnumerable<INamedParameter> namedParameters)
		{
			// Get the categories
			var uiCategories = GetCategories();

			// This copy ends up holding the parameters that no category claims.
			var parameters = new List<INamedParameter>(namedParameters);
			var namedParameterCategories = new List<NamedParameterCategory>();
			if (uiCategories != null)
			{
				foreach (var uiCategory in uiCategories)
				{
					var parametersOfCategory = new List<INamedParameter>();
					foreach (var name in uiCategory.Parameters)
					{
						// Pick those parameters of the category parameters
						var parameter = namedParameters.FirstOrDefault(a => a.Description.Name == name);
						if (parameter != null)
						{
							parametersOfCategory.Add(parameter);
							parameters.Remove(parameter);
						}
					}

					// Create the new category
					var namedParameterCategory = new NamedParameterCategory(uiCategory, parametersOfCategory);
					namedParameterCategories.Add(namedParameterCategory);
				}
			}

			// Insert the "No Category" at beginning
			namedParameterCategories.Insert(0, new NamedParameterCategory(null, parameters));

			return namedParameterCategories;
		}

		private IEnumerable<OnlineNamedParameter> GetEndPointParameters()
		{
			var list = new List<OnlineNamedParameter>();
			foreach (var np in this.NamedParameters)
			{
				list.Add(new OnlineNamedParameter
				{
					Name = np.Description.Name,
					Value = np.Value
				});
			}
			return list;
		}

		/// <summary>
		/// Returns all named parameters in the given categories.
		/// </summary>
		/// <param name="namedParameterCategories">The named parameter categories.</param>
		/// <returns>The named parameters</returns>
		public static IEnumerable<INamedParameter> GetNamedParameters(IEnumerable<NamedParameterCategory> namedParameterCategories)
		{
			foreach (var category in namedParameterCategories)
			{
				foreach (var parameter in category.NamedParameters)
				{
					yield return parameter;
				}
			}
		}

		private ParameterUiCategory[] GetCategories()
		{
			if (ParametersUiSupport != null)
			{
				// Returns null when there is no UI support, and then all parameters fall into the
				// uncategorized entry.
				return ParametersUiSupport.GetCategories(m_LanguageCode);
			}
			return null;
		}

		#endregion // Shared Stuff

		#region Properties

		/// <summary>
		/// Gets the language code.
		/// </summary>
		/// <value>The language code.</value>
		protected string LanguageCode
		{
			get { return m_LanguageCode; }
		}

		private IParametersUiSupport ParametersUiSupport { get; }
		#endregion // Properties

		#region Fields

		private IEnumerable<NamedParameterCategory> m_NamedParameterCategories;
		private readonly string m_LanguageCode;

		#endregion // Fields

	}
}
