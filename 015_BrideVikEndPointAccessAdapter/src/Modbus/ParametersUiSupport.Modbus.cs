using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.Modbus.Standard;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
	/// <summary>
	/// Support for dynamic UI description in the Parametersdialog
	/// </summary>
	public class ParametersUiSupport : MarshalByRefObject, IParametersUiSupport
	{
		/// <summary>
		/// Text Section definition
		/// </summary>
		private const string m_TextSection = "Group.";

		//###################################################################

		private ParameterUiCategory m_SerialCategory;
		private ParameterUiCategory m_TcpCategory;

		/// <summary>
		/// return the current visibililty state of the parameters
		/// </summary>
		/// <param name="parameter">one of the Names retrieved by <see cref="GetCategories" /></param>
		/// <param name="endPointParameters">all current parameter values of the endpoint</param>
		/// <returns>state of the parameter</returns>
		public ParameterUiState GetParameterState(string parameter, IEnumerable<OnlineNamedParameter> endPointParameters)
		{
			ParameterUiState state;

			// Categories are built once and cached. Language "en" is enough because only the Ids
			// and parameter names are read, never the display titles.
			if(m_SerialCategory == null)
			{
				ParameterUiCategory[] cat = GetCategories("en");
				m_SerialCategory = cat.First(a => a.Id == "Serial");
				m_TcpCategory = cat.First(a => a.Id == "Tcp");
			}

			// A missing or empty CommunicationType counts as Tcp, so the Tcp settings stay
			// visible by default. An unknown name makes Enum.Parse throw.
			if(GetParameter<CommunicationType>(endPointParameters, "CommunicationType", CommunicationType.Tcp) == CommunicationType.Tcp)
			{
				// In Tcp mode the serial group is hidden and the Tcp group stays visible. The else
				// branch does the same with the groups swapped. The parameter names must match
				// those listed in GetCategories.
				if(m_SerialCategory.Parameters.Contains(parameter))
				{
					state = new ParameterUiState()
					{
						IsEnabled = true,
						IsVisible = false,
					};
					return state;
				}
			}
			else
			{
				if(m_TcpCategory.Parameters.Contains(parameter))
				{
					state = new ParameterUiState()
					{
						IsEnabled = true,
						IsVisible = false,
					};
					return state;
				}
			}

			// Common parameters, and names outside every group, are always visible and enabled.
			state = new ParameterUiState()
			{
				IsEnabled = true,
				IsVisible = true,
			};

			return state;
		}

		/// <summary>
		/// Get dynamic category description
		/// </summary>
		public ParameterUiCategory[] GetCategories(string languageId)
		{
			ParameterUiCategory common = new ParameterUiCategory()
			{
				Id = "Common",
				DisplayName = GetText(languageId, "Common"),
				Parameters = new[] { "CommunicationType", "SlaveId", "StartAddress", "ByteOrdering", },
			};

			ParameterUiCategory tcp = new ParameterUiCategory()
			{
				Id = "Tcp",
				DisplayName = GetText(languageId, "Tcp"),
				Parameters = new[] { "TcpPort", "TcpTimeoutInMilliseconds", },
			};

			ParameterUiCategory serial = new ParameterUiCategory()
			{
				Id = "Serial",
				DisplayName = GetText(languageId, "Serial"),
				Parameters = new[] { "BaudRate", "Parity", "StopBits", "SerialTimeoutInMilliseconds", },
			};

			// GetParameterState looks groups up by these Ids, so they must stay "Tcp" and
			// "Serial".
			return new[] { common, tcp, serial, };
		}

		//###################################################################

		private static T GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T defaultValue)
		{
			// Names match case-insensitively, and the first match wins when a name is duplicated.
			OnlineNamedParameter parameter = parameters.FirstOrDefault(a => a.Name.ToLower() == parameterName.ToLower());

			if(parameter != null)
			{
				string value = parameter.Value;

				// Null or empty values fall back to the default instead of failing to parse.
				if(string.IsNullOrEmpty(value))
				{
					return defaultValue;
				}

				if(typeof(T).IsEnum)
				{
					return (T)Enum.Parse(typeof(T), value);
				}
				else
				{
					// The invariant culture makes "1.5" parse the same way under every UI locale.
					return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
				}
			}
			else
			{
				return defaultValue;
			}

		}

		/// <summary>
		/// Returns the text the a text id in a language
		/// </summary>
		/// <param name="languageId">Language</param>
		/// <param name="textId">text id</param>
		/// <returns>Text</returns>
		private static string GetText(string languageId, string textId)
		{
			return TextService.Instance.GetText(languageId, m_TextSection + textId);
		}
	}
}
