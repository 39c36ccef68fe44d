/*
 * Builds the editable named parameters for an end point adapter and lets each one check new values
 * through the adapter. EndPointNamedParameterContext pairs each parameter description with a saved
 * value of the same name, falling back to the description's default. It then hands the resulting
 * EndPointNamedParameter objects to the base class to group into categories. Each parameter checks
 * a value with the adapter's access support before storing it, and reports every attempted change.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.NamedParameters;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using EndPointAdapter;

	public class EndPointNamedParameter : INamedParameter, INotifyPropertyChanged
	{
		private readonly IEndPointAccessSupport m_EndPointAccessSupport;
		private string                          m_Value;

		public OnlineNamedParameterDescription Description { get; private set; }

		/// <summary>
		/// Validation goes through the adapter: the parameter's name and the candidate value are
		/// wrapped in a new OnlineNamedParameter and passed to IsParameterValid.
		/// </summary>
		public bool IsValueValid(string newValue)
		{
			return m_EndPointAccessSupport.IsParameterValid(new EndPointAdapterFeedbackContextDialog(), new OnlineNamedParameter(Description.Name, newValue));
		}

		public string Value
		{
			get { return m_Value; }
			set
			{
				// A rejected value is dropped, and the previously stored value stays in place.
				if (IsValueValid(value))
				{
					m_Value = value;
				}

				// Raised whether or not the value was accepted, so a binding reads Value again and
				// shows the kept value instead of the rejected input.
				OnValuePropertyChanged();
			}
		}

		public EndPointNamedParameter(OnlineNamedParameterDescription description, string currentValue, IEndPointAccessSupport support)
		{
			Description = description;
			// The starting value is stored without validation, unlike values set through Value
			// later.
			m_Value = currentValue;
			m_EndPointAccessSupport = support;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnValuePropertyChanged()
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
		}
	}

	public sealed class EndPointNamedParameterContext : NamedParameterContext
	{
		private readonly List<OnlineNamedParameterDescription>       m_Descriptions;
		private readonly List<NamedParameterData>                    m_InitialParameters;
		private readonly IEndPointAccessSupport m_EndPointAccessSupport;

		public EndPointNamedParameterContext(List<OnlineNamedParameterDescription> descriptions, List<NamedParameterData> namedParameters, LoadedEndPointAdapter loadedEndPointAdapter, string languageCode)
			: base(loadedEndPointAdapter, languageCode)
		{
			if (descriptions == null)
			{
				throw new ArgumentNullException("descriptions");
			}

			if (namedParameters == null)
			{
				throw new ArgumentNullException("namedParameters");
			}

			m_Descriptions = descriptions;
			m_InitialParameters = namedParameters;
			// Taken once from the loaded adapter and shared by every parameter this context
			// creates.
			m_EndPointAccessSupport = loadedEndPointAdapter.EndPointAccessSupport;
		}

		protected override IEnumerable<NamedParameterCategory> CreateNamedParameterCategories()
		{
			var parameters = new List<EndPointNamedParameter>();

			foreach (OnlineNamedParameterDescription description in m_Descriptions)
			{
				// Matching is by exact name, and with duplicate names the first saved entry wins.
				NamedParameterData initialParam = m_InitialParameters.FirstOrDefault(a => a.Name == description.Name);
				// For example, a description named Port with default 80 and no saved entry named
				// Port gets the value 80.
				string currentValue = initialParam != null ? initialParam.Value : description.DefaultValue;
				parameters.Add(new EndPointNamedParameter(description, currentValue, m_EndPointAccessSupport));
			}

			return CreateNamedParameterCategories(parameters);
		}
	}
}
