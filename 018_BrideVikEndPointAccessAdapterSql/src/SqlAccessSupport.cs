using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Object that is used to provide support for the SQL EndPointAccessAdapter database types
    /// </summary>
    internal class SqlAccessSupport : IEndPointAccessSupport, IParametersSupport, IEndPointAddressUsage, IServiceProvider
    {
        #region Data declarations

        /// <summary>
        /// The section of text to be used for getting parameters related to this object
        /// </summary>
        private readonly String _textSection = "AdapterParameters.";

        #endregion

        #region Implementation of IParametersSupport interface

        /// <summary>
        /// Gets all parameter specific to a given provider type
        /// </summary>
        /// <param name="providerType">Specified provider whose parameters are wanted</param>
        /// <returns>List of currently defined parameters specific to this provider. Will be null if
        /// the provider has no specific parameters</returns>
        public static List<String> GetSpecificConnectionParameters(ConnectionType providerType)
        {
            // Each call builds a new list, so callers may change the result without affecting
            // later calls.
            List<String> returnList = new List<String>();

            // Each name returned here must match a parameter name created in
            // GetParameterDescriptions, or it refers to no description.
            switch (providerType)
            {
                case ConnectionType.Sql:
                {
                    // ConnectionConfiguration picks between the standard fields and
                    // CustomConnectionString, so both are listed for this type.
                    returnList.Add("ConnectionConfiguration");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("SqlServerAddress");
                    returnList.Add("SqlServerInitialCatalog");
                    returnList.Add("SqlServerUseTcpIp");
                    returnList.Add("SqlServerPort");
                    returnList.Add("Username");
                    returnList.Add("Password");
                    returnList.Add("IntegratedSecurity");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                case ConnectionType.Access:
                {
                    returnList.Add("ConnectionConfiguration");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("Password");
                    returnList.Add("AccessDataSource");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                case ConnectionType.Odbc:
                {
                    // ODBC uses its own configuration selector with three choices (system DSN,
                    // file DSN or connection string) instead of ConnectionConfiguration.
                    returnList.Add("OdbcConnectionConfigurationType");
                    returnList.Add("OdbcSystemDsnName");
                    returnList.Add("OdbcFileDsnName");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("Username");
                    returnList.Add("Password");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                case ConnectionType.UnspecifiedAdoDotNetProvider:
                {
                    // No provider-specific address fields are listed here; the connection string
                    // and the parameter prefix carry what the chosen provider needs.
                    returnList.Add("AdoNetProviderName");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("AdoNetParameterPrefix");
                    returnList.Add("Password");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                case ConnectionType.Oracle:
                {
                    returnList.Add("ConnectionConfiguration");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("Host");
                    returnList.Add("OraclePort");
                    returnList.Add("ServiceName");
                    returnList.Add("Username");
                    returnList.Add("Password");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                case ConnectionType.MySql:
                {
                    returnList.Add("ConnectionConfiguration");
                    returnList.Add("CustomConnectionString");
                    returnList.Add("MysqlServerAddress");
                    returnList.Add("MysqlServerPort");
                    returnList.Add("MysqlServerDatabase");
                    returnList.Add("Username");
                    returnList.Add("Password");
                    returnList.Add("DatabaseTimeZone");
                    returnList.Add("TimeoutInSeconds");
                    return returnList;
                }
                // Unknown types return null, not an empty list, so callers must check for null
                // before iterating.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get the defined parameters for this object
        /// </summary>
        /// <param name="feedbackContext">The feedback context to be used for any language support needed</param>
        /// <returns>Collection of supported parameters, including their default type and value, as well as
        /// either allowable values for this parameter</returns>
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(
            IEndPointAdapterFeedbackContext feedbackContext)
        {
            // The Port text key is shared by the MySQL, SQL Server and Oracle port parameters.
            // 3306 is the usual MySQL port.
            OnlineNamedParameterDescription mysqlServerPort = new OnlineNamedParameterDescription("MysqlServerPort",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Port"),
                NamedParameterType.UseConverter, new Int32Converter(), "3306");
            OnlineNamedParameterDescription mysqlInitialCatalog = new OnlineNamedParameterDescription("MysqlServerDatabase",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Database"),
                NamedParameterType.String, null, "");
            OnlineNamedParameterDescription mysqlServerAddress = new OnlineNamedParameterDescription("MysqlServerAddress",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ServerAddress"),
                NamedParameterType.String, null, "");
            // 1433 is the usual SQL Server TCP port.
            OnlineNamedParameterDescription sqlServerPort = new OnlineNamedParameterDescription("SqlServerPort",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Port"),
                NamedParameterType.UseConverter, new Int32Converter(), "1433");
            OnlineNamedParameterDescription sqlServerInitialCatalog = new OnlineNamedParameterDescription("SqlServerInitialCatalog",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "InitialCatalog"),
                NamedParameterType.String, null, "");
            OnlineNamedParameterDescription sqlServerAddress = new OnlineNamedParameterDescription("SqlServerAddress",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ServerAddress"),
                NamedParameterType.String, null, "",
                null,
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "SqlServerHostHint"));
            // The default false.ToString() gives "False", which must equal one of the values from
            // GetUsTcpIp. Both sides use Boolean.ToString, which does not depend on culture.
            OnlineNamedParameterDescription sqlServerUseTcpIp = new OnlineNamedParameterDescription("SqlServerUseTcpIp",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "UseTcpIp"),
                NamedParameterType.PredefinedValues, null, false.ToString(), GetUsTcpIp(feedbackContext.LanguageId),
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "UseTcpIpHint"));
            OnlineNamedParameterDescription host = new OnlineNamedParameterDescription("Host",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Host"),
                NamedParameterType.String, null, "");
            // 1521 is the usual Oracle listener port.
            OnlineNamedParameterDescription oraclePort = new OnlineNamedParameterDescription("OraclePort",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Port"),
                NamedParameterType.UseConverter, new Int32Converter(), "1521");
            OnlineNamedParameterDescription serviceName = new OnlineNamedParameterDescription("ServiceName",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ServiceName"),
                NamedParameterType.String, null, "");
            OnlineNamedParameterDescription username = new OnlineNamedParameterDescription("Username",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Username"),
                NamedParameterType.String, null, "");
            // The PasswordStringType type is what separates this field from the plain string
            // parameters.
            OnlineNamedParameterDescription password = new OnlineNamedParameterDescription("Password",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "Password"),
                NamedParameterType.PasswordString, null, "");
            OnlineNamedParameterDescription dataSource = new OnlineNamedParameterDescription("DataSource",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "DataSource"),
                NamedParameterType.String, null, "");
            OnlineNamedParameterDescription initialCatalog = new OnlineNamedParameterDescription("InitialCatalog",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "DatabaseName"),
                NamedParameterType.String, null, "");
            OnlineNamedParameterDescription customConnectionString = new OnlineNamedParameterDescription("CustomConnectionString",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ConnectionString"),
                NamedParameterType.LargeString, null, "");
            // FileNameType lets the user pick the Access database file as a file name rather than
            // typing free text.
            OnlineNamedParameterDescription accessDataSource = new OnlineNamedParameterDescription("AccessDataSource",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "AccessFileMdb"),
                NamedParameterType.FileString, null, "");
            // The default "False" must equal a value in the GetIntegratedSecurity list, which is
            // also built with Boolean.ToString.
            OnlineNamedParameterDescription integratedSecurity = new OnlineNamedParameterDescription("IntegratedSecurity",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "IntegratedSecurity"),
                NamedParameterType.PredefinedValues, null, false.ToString(), GetIntegratedSecurity(feedbackContext.LanguageId));
            // The default Local must match a value from GetDatabaseTimeZoneTypes, since both come
            // from the same enum's ToString.
            OnlineNamedParameterDescription databaseTimeZone = new OnlineNamedParameterDescription("DatabaseTimeZone",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "DatabaseTimeZone"),
                NamedParameterType.PredefinedValues, null, DatabaseTimeZoneType.Local.ToString(),
                GetDatabaseTimeZoneTypes(feedbackContext.LanguageId));
            // InvariantCulture keeps the default text as "5" whatever the current culture, so the
            // Int32Converter can parse it.
            OnlineNamedParameterDescription timeoutInSeconds = new OnlineNamedParameterDescription("TimeoutInSeconds",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "CommandTimeoutInSeconds"),
                NamedParameterType.UseConverter, new Int32Converter(), 5.ToString(CultureInfo.InvariantCulture));

            // The default Sql must match one of the enum names produced by
            // GetConnectionStringTypes.
            OnlineNamedParameterDescription adoConnectionType =
                new OnlineNamedParameterDescription("AdoConnectionType",
                    TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ConnectionType"),
                    NamedParameterType.PredefinedValues, null, ConnectionType.Sql.ToString(),
                    GetConnectionStringTypes(feedbackContext.LanguageId));

            // The default Standard must match a value from GetConnectionConfigurationTypes.
            OnlineNamedParameterDescription connectionConfiguration = new OnlineNamedParameterDescription("ConnectionConfiguration",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ConnectionConfiguration"),
                NamedParameterType.PredefinedValues, null, ConnectionConfigurationType.Standard.ToString(),
                GetConnectionConfigurationTypes(feedbackContext.LanguageId));

            // The default SystemDsn must match a value from GetOdbcConnectionConfigurationTypes.
            OnlineNamedParameterDescription odbcConnectionConfigurationType =
                new OnlineNamedParameterDescription("OdbcConnectionConfigurationType",
                    TextService.Instance.GetText(feedbackContext.LanguageId,
                        _textSection + "OdbcConnectionConfiguration"),
                    NamedParameterType.PredefinedValues, null, OdbcConnectionConfigurationType.SystemDsn.ToString(),
                    GetOdbcConnectionConfigurationTypes(feedbackContext.LanguageId));

            // FileNameType is used here because a file DSN is referenced by its file, unlike a
            // system DSN chosen from the registry.
            OnlineNamedParameterDescription odbcFileDsnName = new OnlineNamedParameterDescription("OdbcFileDsnName",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "DsnFile"),
                NamedParameterType.FileString, null, "");

            // No default is given because the choices depend on the DSNs defined on this machine,
            // and the list may be empty.
            OnlineNamedParameterDescription odbcSystemDsnName = new OnlineNamedParameterDescription("OdbcSystemDsnName",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "SystemDsn"),
                NamedParameterType.PredefinedValues, null, null, GetRegisteredOdbcSystemDsns());

            // Providers are read from the machine's registered factories on every call, so the
            // choices reflect the configuration at call time.
            IEnumerable<StandardValue> providers = GetAdoNetProviderNames();

            // No default is given because the registered providers vary by machine.
            OnlineNamedParameterDescription adoNetProviderName = new OnlineNamedParameterDescription("AdoNetProviderName",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "ProviderName"),
                NamedParameterType.PredefinedValues, null, null, providers);
            // The default "@" is the named-parameter marker used by SQL Server style providers;
            // other providers may need a different prefix.
            OnlineNamedParameterDescription adoNetParameterPrefix = new OnlineNamedParameterDescription("AdoNetParameterPrefix",
                TextService.Instance.GetText(feedbackContext.LanguageId, _textSection + "AdoNetParameterPrefix"),
                NamedParameterType.String, null, "@");


            // Descriptions are returned in this order. DataSource, InitialCatalog and
            // AdoConnectionType appear here but in none of the per-type lists from
            // GetSpecificConnectionParameters.
            List<OnlineNamedParameterDescription> returnValue =
                new List<OnlineNamedParameterDescription>
                {
                    adoConnectionType,
                    adoNetProviderName,
                    odbcConnectionConfigurationType,
                    connectionConfiguration,
                    customConnectionString,
                    odbcFileDsnName,
                    odbcSystemDsnName,
                    dataSource,
                    accessDataSource,
                    initialCatalog,
                    adoNetParameterPrefix,
                    host,
                    oraclePort,
                    serviceName,
                    sqlServerAddress,
                    sqlServerInitialCatalog,
                    sqlServerUseTcpIp,
                    sqlServerPort,
                    mysqlServerAddress,
                    mysqlServerPort,
                    mysqlInitialCatalog,
                    integratedSecurity,
                    username,
                    password,
                    databaseTimeZone,
                    timeoutInSeconds
                };

            return returnValue;
        }

        /// <summary>
        /// Asks this object to test a parameter for validity.
        /// </summary>
        /// <param name="feedbackContext">The feedback context to be used for any language support needed</param>
        /// <param name="parameter">Parameter to be tested</param>
        /// <returns>True if this parameter is valid. False if the parameter's value is unsupported</returns>
        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            // Every parameter is accepted here, so values reach later stages without being checked
            // by this method.
            return true;
        }

        /// <summary>
        /// Gets the type of data point identification used by this access object
        /// </summary>
        /// <returns>Object to be used to identify what data is to be provided from a data adapter</returns>
        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            // Data points are identified by an address given as a string.
            return DataPointIdentificationType.Address;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// a database time zone indicator
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Ordered list of supported time zone strings and their associated strings</returns>
        private List<StandardValue> GetDatabaseTimeZoneTypes(string languageId)
        {
            // The choices are listed as Utc then Local, while the default set in
            // GetParameterDescriptions is Local.
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(DatabaseTimeZoneType.Utc.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "Utc")),
                new StandardValue(DatabaseTimeZoneType.Local.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "Local")),
            };
            return returnValue;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// a data access type
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Ordered list of supported data access types in a collection of StandardValue objects</returns>
        private List<StandardValue> GetConnectionStringTypes(string languageId)
        {
            // The stored value is the ConnectionType enum name, and that name is what
            // GetSpecificConnectionParameters switches on. Renaming an enum member changes values
            // that were already stored.
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(ConnectionType.Sql.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "MicrosoftSqlServer")),
                new StandardValue(ConnectionType.Oracle.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "OracleDatabase")),
                new StandardValue(ConnectionType.Access.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "MicrosoftAccessDatabaseFile")),
                new StandardValue(ConnectionType.MySql.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "MySqlDatabase")),
                new StandardValue(ConnectionType.Odbc.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "MicrosoftOdbcDataSource")),
                new StandardValue(ConnectionType.UnspecifiedAdoDotNetProvider.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "OtherAdoDotNetDataSource")),
            };
            return returnValue;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// a connection configuration method
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Ordered list of data connection methods in a collection of StandardValue objects</returns>
        private List<StandardValue> GetConnectionConfigurationTypes(string languageId)
        {
            // These enum names are the stored values for ConnectionConfiguration, shared by the
            // Sql, Access, Oracle and MySql types.
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(ConnectionConfigurationType.Standard.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "Standard")),
                new StandardValue(ConnectionConfigurationType.ConnectionString.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "ConnectionString")),
            };
            return returnValue;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// a data source name type
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Ordered list of ODBC connection methods in a collection of StandardValue objects</returns>
        private List<StandardValue> GetOdbcConnectionConfigurationTypes(string languageId)
        {
            // The ConnectionString choice here is a separate enum from
            // ConnectionConfigurationType, even though both use the same text key.
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(OdbcConnectionConfigurationType.SystemDsn.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "SystemDsn")),
                new StandardValue(OdbcConnectionConfigurationType.FileDsn.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "FileDsn")),
                new StandardValue(OdbcConnectionConfigurationType.ConnectionString.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "ConnectionString")),
            };
            return returnValue;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// an IntegratedSecurity assignment
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Collection in a collection of StandardValue objects</returns>
        private List<StandardValue> GetIntegratedSecurity(string languageId)
        {
            // The values are Boolean.ToString results, "True" and "False", matching the default
            // set in GetParameterDescriptions.
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(true.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "Yes")),
                new StandardValue(false.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "No"))
            };
            return returnValue;
        }

        /// <summary>
        /// Get a list of service standard values that can be used to populate any parameter requiring
        /// an us TCP/IP assignment
        /// </summary>
        /// <param name="languageId">The feedback context to be used for any language support needed</param>
        /// <returns>Collection in a collection of StandardValue objects</returns>
        private List<StandardValue> GetUsTcpIp(string languageId)
        {
            // Built the same way as GetIntegratedSecurity so that the stored values are "True" and
            // "False".
            List<StandardValue> returnValue = new List<StandardValue>
            {
                new StandardValue(true.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "Yes")),
                new StandardValue(false.ToString(),
                    TextService.Instance.GetText(languageId, _textSection + "No"))
            };
            return returnValue;
        }

        /// <summary>
        /// Gets the available ADO.NET provider names from the registered provider factories
        /// </summary>
        /// <returns>List of registered provider names</returns>
        private List<StandardValue> GetAdoNetProviderNames()
        {
            List<StandardValue> returnValue = new List<StandardValue>();
            // Each row of the provider factory table has Name in column 0 and InvariantName in
            // column 2, so reading by index depends on that column order. The invariant name
            // becomes the stored value and the friendly name becomes the display text. The `as
            // string` casts give null for a DBNull cell rather than throwing.
            foreach (DataRow dataRow in DbProviderFactories.GetFactoryClasses().Rows)
            {
                string nameString = dataRow[0] as string;
                StandardValue value = new StandardValue(dataRow[2] as string, nameString);
                returnValue.Add(value);
            }

            return returnValue;
        }

        /// <summary>
        /// Get all of the ODBC data sources currently defined in the registry
        /// </summary>
        /// <returns>List of all currently supplied ODBC data sources. List may be empty if
        /// none are defined</returns>
        private List<StandardValue> GetRegisteredOdbcSystemDsns()
        {
            List<StandardValue> returnValue = new List<StandardValue>();
            try
            {
                // EnumSystemDsns is a lazy iterator, so registry access happens only while this
                // loop runs. The try therefore has to enclose the loop, not just the call, for
                // registry errors to be caught here.
                foreach (string sourceName in EnumSystemDsns())
                {
                    string returnString = sourceName;
                    StandardValue value = new StandardValue(sourceName, returnString);
                    returnValue.Add(value);
                }
            }
            catch (Exception)
            {
                // Not much we can do here - the registry likely isn't present
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all of the available SQL data source names (DSN) in the registry
        /// </summary>
        /// <returns>Enumerable of DSN names, suitable for iterating</returns>
        private static IEnumerable<string> EnumSystemDsns()
        {
            RegistryKey dsnRegKey = Registry.LocalMachine;
            // System DSN names are stored as value names under this machine-wide key, and only the
            // names are yielded. Under WOW64 a 32-bit process reads the redirected 32-bit view of
            // this key, so the list follows the process bitness.
            RegistryKey regKey = dsnRegKey.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources");
            // A missing key produces an empty sequence rather than an error.
            if (regKey != null)
            {
                foreach (string keyName in regKey.GetValueNames())
                {
                    // ReSharper disable once UnusedVariable
                    string value = regKey.GetValue(keyName, "").ToString();
                    yield return keyName;
                }
            }
        }

        #endregion

        #region IServiceProvider implementation

        /// <summary>
        /// Gets a supporting service
        /// </summary>
        /// <param name="serviceType">Type of service that is being requested</param>
        /// <returns>Null if the service is not supported. Converted object
        /// as an object type otherwise</returns>
        public Object GetService(Type serviceType)
        {
            // A new ParametersUiSupport is created on every request, and any other service type
            // returns null.
            if (serviceType == typeof(IParametersUiSupport))
                return new ParametersUiSupport();
            return null;
        }

        #endregion

        #region IEndPointAccessSupport implementation

        /// <summary>
        /// Gets an indication as to whether or not the specified end point access object allows 
        /// or uses isolated end point addresses
        /// </summary>
        public bool IsAddressSupported { get { return false; } }

        #endregion
    }
}
