/*
 * Decides for the UI whether each endpoint parameter is shown, based on the values of other
 * parameters. GetParameterState first keeps a few parameters always visible, then reads
 * AdoConnectionType and hides anything not in SqlAccessSupport's list for that type. A per-type
 * case then applies configuration rules such as standard fields versus a custom connection string,
 * integrated security, TCP/IP and the ODBC DSN kind. A parameter that passes them jumps by goto to
 * the UnspecifiedAdoDotNetProvider case, which shows it. Every returned state is enabled; only
 * visibility varies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
	public class ParametersUiSupport : IParametersUiSupport
	{
		public ParameterUiState GetParameterState(string parameter, IEnumerable<OnlineNamedParameter> endPointParameters)
		{
			// This match is case-sensitive, unlike the name lookup in GetParameterValue, and skips
			// all parameter parsing below.
			if (m_AlwaysVisibleParameters.Contains(parameter))
			{
				return new ParameterUiState { IsEnabled = true, IsVisible = true };
			}

			ConnectionType connectionType = ConnectionUtilities.GetParameter(endPointParameters, "AdoConnectionType", ConnectionType.Sql);
			IReadOnlyList<string> toBeKeptParameter = SqlAccessSupport.GetSpecificConnectionParameters(connectionType);
			// Parameters outside the type-specific list come back hidden, so the switch only
			// refines parameters that belong to the chosen connection type.
			if (!toBeKeptParameter.Contains(parameter))
			{
				return new ParameterUiState { IsEnabled = true, IsVisible = false };
			}

			switch (connectionType)
			{

				case ConnectionType.MySql:
					// The configuration selector is always shown, so its own value can never hide
					// it.
					if (parameter == "ConnectionConfiguration")
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					// An entry with an empty value yields the enum's zero value rather than the
					// Standard default passed here.
					ConnectionConfigurationType cctMySql = GetParameterValue(endPointParameters, "ConnectionConfiguration", ConnectionConfigurationType.Standard);
					// In Standard mode the custom string is hidden, and the server address, port
					// and database are shown; other parameters reach the final goto and are shown
					// too.
					if (cctMySql == ConnectionConfigurationType.Standard)
					{
						if (parameter == "CustomConnectionString")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						if (parameter == "MysqlServerAddress")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = true };
						}
						if (parameter == "MysqlServerPort")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = true };
						}
						if (parameter == "MysqlServerDatabase")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = true};
						}
					}
					else if (cctMySql == ConnectionConfigurationType.ConnectionString)
					{
						// In connection-string mode only the string and the password stay visible.
						if (parameter == "CustomConnectionString" || parameter == "Password")
						{
							goto case ConnectionType.UnspecifiedAdoDotNetProvider;
						}
						return new ParameterUiState { IsEnabled = true, IsVisible = false };
					}

					// Any other configuration value, and Standard-mode parameters not named above,
					// end up visible.
					goto case ConnectionType.UnspecifiedAdoDotNetProvider;

				// Same pattern as MySQL, with Host and ServiceName as the standard-mode fields.
				case ConnectionType.Oracle:
					if (parameter == "ConnectionConfiguration")
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					ConnectionConfigurationType cctOracle = GetParameterValue(endPointParameters, "ConnectionConfiguration", ConnectionConfigurationType.Standard);
					if (cctOracle == ConnectionConfigurationType.Standard)
					{
						if (parameter == "CustomConnectionString")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						if (parameter == "Host")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = true };
						}
						if (parameter == "ServiceName")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = true };
						}
					}
					else if (cctOracle == ConnectionConfigurationType.ConnectionString)
					{
						if (parameter == "CustomConnectionString" || parameter == "Password")
						{
							goto case ConnectionType.UnspecifiedAdoDotNetProvider;
						}
						return new ParameterUiState { IsEnabled = true, IsVisible = false };
					}

					goto case ConnectionType.UnspecifiedAdoDotNetProvider;


				// Unlike the other cases, the Sql rules run in sequence: a parameter that one rule
				// does not hide is tested against the next before reaching the visible default.
				case ConnectionType.Sql:
					if (parameter == "ConnectionConfiguration")
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					ConnectionConfigurationType cctSql = GetParameterValue(endPointParameters, "ConnectionConfiguration", ConnectionConfigurationType.Standard);
					// Standard mode hides the custom string and InitialCatalog; any other mode
					// hides the TCP/IP switch.
					if (cctSql == ConnectionConfigurationType.Standard)
					{
						if (parameter == "CustomConnectionString")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						if (parameter == "InitialCatalog")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
					}
					else
					{
						if (parameter == "SqlServerUseTcpIp")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
					}

					// Connection-string mode hides everything except the string and the password.
					if (cctSql == ConnectionConfigurationType.ConnectionString && parameter != "CustomConnectionString" && parameter != "Password")
					{
						return new ParameterUiState { IsEnabled = true, IsVisible = false };
					}
					// Example: "True" converts to true and hides Username and Password; "False",
					// an absent entry or an empty value leave them to the next check.
					bool integrated = GetParameterValue(endPointParameters, "IntegratedSecurity", false);
					if (integrated)
					{
						if (parameter == "Username" || parameter == "Password")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
					}
					bool useTcpIp = GetParameterValue(endPointParameters, "SqlServerUseTcpIp", false);
					// The port is shown only when SqlServerUseTcpIp is true; a missing or empty
					// value counts as false.
					if (!useTcpIp && parameter == "SqlServerPort")
					{
						return new ParameterUiState { IsEnabled = true, IsVisible = false };
					}
					goto case ConnectionType.UnspecifiedAdoDotNetProvider;

				case ConnectionType.Access:
					if (parameter == "ConnectionConfiguration")
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					ConnectionConfigurationType cct = GetParameterValue(endPointParameters, "ConnectionConfiguration", ConnectionConfigurationType.Standard);
					// Standard mode hides the custom string, InitialCatalog and OraclePort for
					// this type.
					if (cct == ConnectionConfigurationType.Standard)
					{
						if (parameter == "CustomConnectionString")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						if (parameter == "InitialCatalog")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						if (parameter == "OraclePort")
						{
							return new ParameterUiState { IsEnabled = true, IsVisible = false };
						}
						bool integratedSecurity = GetParameterValue(endPointParameters, "IntegratedSecurity", false);
						if (connectionType == ConnectionType.Sql && integratedSecurity)
						{
							if (parameter == "Username" || parameter == "Password")
							{
								return new ParameterUiState { IsEnabled = true, IsVisible = false };
							}
						}
					}
					// Connection-string mode keeps only the string and the password visible; any
					// other value ends at the visible default.
					if (cct == ConnectionConfigurationType.ConnectionString)
					{
						if (parameter == "CustomConnectionString" || parameter == "Password")
						{
							goto case ConnectionType.UnspecifiedAdoDotNetProvider;
						}
						return new ParameterUiState { IsEnabled = true, IsVisible = false };
					}
					goto case ConnectionType.UnspecifiedAdoDotNetProvider;

				case ConnectionType.Odbc:
					// The DSN kind selector is always shown; when the entry is absent, SystemDsn
					// applies.
					if (parameter == "OdbcConnectionConfigurationType")
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					OdbcConnectionConfigurationType ct = GetParameterValue(endPointParameters, "OdbcConnectionConfigurationType", OdbcConnectionConfigurationType.SystemDsn);
					bool isNotApplicable = false;
					// Each DSN kind allows its own fields: the system DSN name or file DSN name
					// with Username and Password, or the custom string with Password. Any other
					// listed parameter is marked not applicable and hidden.
					switch (ct)
					{

						case OdbcConnectionConfigurationType.SystemDsn:
							if (parameter != "OdbcSystemDsnName" && parameter != "Username" && parameter != "Password")
							{
								isNotApplicable = true;
							}
							break;

						case OdbcConnectionConfigurationType.FileDsn:
							if (parameter != "OdbcFileDsnName" && parameter != "Username" && parameter != "Password")
							{
								isNotApplicable = true;
							}
							break;

						case OdbcConnectionConfigurationType.ConnectionString:
							if (parameter != "CustomConnectionString" && parameter != "Password")
							{
								isNotApplicable = true;
							}
							break;

						default:
							// An ODBC configuration value outside the three handled kinds throws
							// to the caller.
							throw new ArgumentOutOfRangeException();
					}
					if (!isNotApplicable)
					{
						goto case ConnectionType.UnspecifiedAdoDotNetProvider;
					}
					return new ParameterUiState { IsEnabled = true, IsVisible = false };

				// Shared target of every goto: the parameter is shown.
				case ConnectionType.UnspecifiedAdoDotNetProvider:
					return new ParameterUiState { IsEnabled = true, IsVisible = true };

				default:
					// A connection type without its own case throws ArgumentOutOfRangeException.
					throw new ArgumentOutOfRangeException();
			}
		}

		public ParameterUiCategory[] GetCategories(string languageId)
		{
			// Use default behavior: Generic categorization based on alphabetical order.
			return null;
		}

		/// <summary>
		/// Finds the entry by case-insensitive name and converts its text. Enums go through
		/// Enum.Parse, other types through Convert.ChangeType with invariant culture, e.g. "30"
		/// becomes 30. defaultValue is returned only when the entry is absent; a null or empty
		/// value returns default(T). Unparsable text throws, an ArgumentException from Enum.Parse
		/// or a FormatException from ChangeType.
		/// </summary>
		private static T GetParameterValue<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T defaultValue)
		{
			var p = parameters.FirstOrDefault(x => x.Name.ToLower() == parameterName.ToLower());

			if (p != null)
			{
				string parameterValueTxt = p.Value;
				if (string.IsNullOrEmpty(parameterValueTxt))
				{
					return default(T);
				}

				if (typeof(T).IsEnum)
				{
					return (T)Enum.Parse(typeof(T), parameterValueTxt);
				}

				return (T)Convert.ChangeType(parameterValueTxt, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}

			return defaultValue;
		}

		/// <summary>
		/// Parameters common to every connection type, never hidden by GetParameterState.
		/// </summary>
		private readonly List<string> m_AlwaysVisibleParameters
			= new List<string>(new[]
				{
					"AdoConnectionType",
					"DatabaseTimeZone",
					"TimeoutInSeconds",
				}
			);
	}
}
