/*
 * Turns a list of named adapter parameters into a ConnectionCreator for one of six provider kinds,
 * chosen by "AdoConnectionType" and defaulting to Sql. Each builder reads its own parameter names
 * through ConnectionUtilities.GetParameter. It then either composes a connection string from
 * separate fields through ConnectionStringBuilder, or takes a custom connection string and
 * substitutes the password for its "{Password}" placeholder. Each builder also fixes the parameter
 * marking its provider expects: named "@" for SQL Server and MySQL and, by default, for a generic
 * ADO.NET provider; named ":" for Oracle; and positional "?" for ODBC and Access.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using MySql.Data.MySqlClient;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public static class ConnectionCreatorFactory
    {
        public static ConnectionCreator Create(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // The lookup ignores case and falls back to Sql when the parameter is missing or
            // empty. A value that is no member name and no number makes Enum.Parse throw here.
            var connectionType = ConnectionUtilities.GetParameter(
                parameters, "AdoConnectionType", ConnectionType.Sql);

            switch (connectionType)
            {
                case ConnectionType.Sql:
                    return CreateSqlServerConnectionCreator(parameters);
                case ConnectionType.Odbc:
                    return CreateOdbcProviderConnectionCreator(parameters);
                case ConnectionType.Access:
                    return CreateAccessDatabaseConnectionCreator(parameters);
                case ConnectionType.UnspecifiedAdoDotNetProvider:
                    return CreateAdoDotNetProviderConnectionCreator(parameters);
                case ConnectionType.Oracle:
                    return CreateOracleServerConnectionCreator(parameters);
                case ConnectionType.MySql:
                    return CreateMysqlServerConnectionCreator(parameters);
                // Reached for a value that Enum.Parse accepts but no case handles, such as a
                // numeric string outside the defined members.
                default:
                    throw new ArgumentOutOfRangeException(); 
            }
        }

        private static ConnectionCreator CreateSqlServerConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            // When "ConnectionConfiguration" is absent, the custom connection string path is
            // taken, not the field-based Standard path.
            var configurationType = ConnectionUtilities.GetParameter(parameters, 
                "ConnectionConfiguration", ConnectionConfigurationType.ConnectionString);
            
            string connectionString;

            // The catalog comes from "SqlServerInitialCatalog". In Standard mode an empty catalog
            // makes the builder return null, and that null becomes the connection string.
            var serverName = ConnectionUtilities.GetParameter(parameters, "SqlServerInitialCatalog", "");
            var integratedSecurity = ConnectionUtilities.GetParameter(parameters, "IntegratedSecurity", false);
            var sqlServerAddress = ConnectionUtilities.GetParameter(parameters, "SqlServerAddress", "");
            var sqlServerPort = ConnectionUtilities.GetParameter(parameters, "SqlServerPort", "");
            var useTcpIp = ConnectionUtilities.GetParameter(parameters, "SqlServerUseTcpIp", false);
            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");
            var username = ConnectionUtilities.GetParameter(parameters, "Username", "");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");
            // The timeout defaults to 5 seconds. Text that is not an integer makes
            // Convert.ChangeType throw at this point.
            var timeoutInSeconds = ConnectionUtilities.GetParameter(parameters, "TimeoutInSeconds", 5);

            if (password == null)
                password = string.Empty;

            if (configurationType == ConnectionConfigurationType.Standard)
            {
                connectionString = ConnectionStringBuilder.BuildSqlServerConnectionString(sqlServerAddress, sqlServerPort, serverName, integratedSecurity,
                    username, password, timeoutInSeconds, useTcpIp);
            }
            else
            {
                // The SQL Server path always quotes the password (escapeAlways is true), so a
                // password with no special characters is quoted too before it replaces {Password}.
                connectionString = ReplacePasswordPlaceHolder(customConnectionString, password, true);

                try
                {
                    // The string is parsed only to check its syntax. A parse error is written to
                    // the console and the string is still used, so the failure shows up later,
                    // when the connection is opened.
                    new SqlConnectionStringBuilder(connectionString);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            // SQL Server commands use named parameters prefixed with "@". Opening is not retried.
            return new ConnectionCreator(SqlClientFactory.Instance, connectionString, 
                new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithStartSymbolAndName, "@"));
        }

        private static ConnectionCreator CreateAccessDatabaseConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            // Access goes through the Jet OLE DB provider. "AccessDataSource" holds the data
            // source passed to the Jet builder.
            var sqlServerName = ConnectionUtilities.GetParameter(parameters, "AccessDataSource", "");
            var configurationType = ConnectionUtilities.GetParameter(parameters, "ConnectionConfiguration",
                ConnectionConfigurationType.ConnectionString);
            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");
            var timeoutInSeconds = ConnectionUtilities.GetParameter(parameters, "TimeoutInSeconds", 5);

            string connectionString;

            if (configurationType == ConnectionConfigurationType.Standard)
            {
                // The timeout is read and passed here, but the Jet builder does not put it into
                // the string.
                connectionString = ConnectionStringBuilder.BuildJetOleDbConnectionString(sqlServerName, password, timeoutInSeconds);
            }
            else
            {
                // In custom mode the password is quoted only when it contains ', ; or ".
                connectionString = ReplacePasswordPlaceHolder(customConnectionString, password);
            }

            // Access is the only kind created with retried opening and with IsOADateRequired set.
            // Its parameters are positional "?" markers, so their order in a command matters.
            return new ConnectionCreator(OleDbFactory.Instance, connectionString, 
                new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithSingleSymbol, "?", true), true);
        }

        private static ConnectionCreator CreateAdoDotNetProviderConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");
            var providerInvariantName = ConnectionUtilities.GetParameter(parameters, "AdoNetProviderName", "");
            // The prefix defaults to "@" but can be set for providers that mark named parameters
            // differently.
            var parameterPrefix = ConnectionUtilities.GetParameter(parameters, "AdoNetParameterPrefix", "@");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");

            // GetFactory throws for an invariant name that is not registered. The null check turns
            // a missing factory into a NotSupportedException that names the provider.
            var providerFactory = DbProviderFactories.GetFactory(providerInvariantName);
            if (providerFactory == null)
                throw new NotSupportedException($"Can't find provider={providerInvariantName}");
            
            // This kind has no Standard mode: the custom connection string is always used, with
            // the password substituted.
            var connectionString = ReplacePasswordPlaceHolder(customConnectionString, password);

            return new ConnectionCreator(providerFactory, connectionString, 
                new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithStartSymbolAndName, parameterPrefix, false));
        }

        private static ConnectionCreator CreateOdbcProviderConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            // ODBC defaults to a system DSN. Its mode is read from
            // "OdbcConnectionConfigurationType", not from "ConnectionConfiguration".
            var odbcConnectionConfigurationType = ConnectionUtilities.GetParameter(parameters, "OdbcConnectionConfigurationType", 
                OdbcConnectionConfigurationType.SystemDsn);

            var odbcFileDsnName = ConnectionUtilities.GetParameter(parameters, "OdbcFileDsnName", "");
            var odbcSystemDsnName = ConnectionUtilities.GetParameter(parameters, "OdbcSystemDsnName", "");
            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");

            var userId = ConnectionUtilities.GetParameter(parameters, "Username", "");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");

            string connectionString;

            switch (odbcConnectionConfigurationType)
            {
                case OdbcConnectionConfigurationType.SystemDsn:
                    // In both DSN modes Uid and Pwd are appended as raw text, so the password
                    // quoting applies only in the ConnectionString mode.
                    connectionString = ConnectionStringBuilder.BuildOdbcConnectionStringFromDsn(
                        odbcSystemDsnName, userId, password);
                    break;

                case OdbcConnectionConfigurationType.FileDsn:
                    connectionString = ConnectionStringBuilder.BuildOdbcConnectionStringFromFileDsn(
                        odbcFileDsnName, userId, password);
                    break;

                case OdbcConnectionConfigurationType.ConnectionString:
                    connectionString = ReplacePasswordPlaceHolder(customConnectionString, password);
                    break;

                default: 
                    // Reached for a parsed value that is not one of the three handled
                    // configuration types.
                    throw new NotSupportedException();
            }

            // ODBC parameters are positional "?" markers, so values must be added in the order the
            // markers appear.
            return new ConnectionCreator(OdbcFactory.Instance, connectionString,
                    new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithSingleSymbol, "?"));
        }

        private static ConnectionCreator CreateMysqlServerConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            var configurationType = ConnectionUtilities.GetParameter(parameters, 
                "ConnectionConfiguration", ConnectionConfigurationType.ConnectionString);
            string connectionString;

            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");
            var username = ConnectionUtilities.GetParameter(parameters, "Username", "");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");
            var address = ConnectionUtilities.GetParameter(parameters, "MysqlServerAddress", "");
            var port = ConnectionUtilities.GetParameter(parameters, "MysqlServerPort", "");
            var database = ConnectionUtilities.GetParameter(parameters, "MysqlServerDatabase", "");
            var timeoutInSeconds = ConnectionUtilities.GetParameter(parameters, "TimeoutInSeconds", 5);

            if (configurationType == ConnectionConfigurationType.Standard)
            {
                // In Standard mode, port text that is not an unsigned integer is dropped and the
                // driver's default port applies.
                connectionString = ConnectionStringBuilder.BuildMysqlConnectionString(address, port, database, username, password, timeoutInSeconds);
            }
            else
            {
                connectionString = ReplacePasswordPlaceHolder(customConnectionString, password);
            }

            return new ConnectionCreator(MySqlClientFactory.Instance, connectionString,
                        new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithStartSymbolAndName, "@"));
        }

        private static ConnectionCreator CreateOracleServerConnectionCreator(IEnumerable<Interfaces.OnlineNamedParameter> parameters)
        {
            var configurationType = ConnectionUtilities.GetParameter(parameters,
                "ConnectionConfiguration", ConnectionConfigurationType.ConnectionString);
            string connectionString;

            var customConnectionString = ConnectionUtilities.GetParameter(parameters, "CustomConnectionString", "");
            var username = ConnectionUtilities.GetParameter(parameters, "Username", "");
            var password = ConnectionUtilities.GetParameter(parameters, "Password", "");
            var host = ConnectionUtilities.GetParameter(parameters, "Host", "");
            var port = ConnectionUtilities.GetParameter(parameters, "OraclePort", "");
            var serviceName = ConnectionUtilities.GetParameter(parameters, "ServiceName", "");
            var timeoutInSeconds = ConnectionUtilities.GetParameter(parameters, "TimeoutInSeconds", 5);

            // Standard mode builds a DESCRIPTION-style data source from the host, port and service
            // name.
            if (configurationType == ConnectionConfigurationType.Standard)
            {
                connectionString = ConnectionStringBuilder.BuildOracleConnectionString(host, port, serviceName, username, password, timeoutInSeconds);
            }
            else
            {
                connectionString = ReplacePasswordPlaceHolder(customConnectionString, password);
            }

            // Oracle takes named parameters marked with ":", for example :id. Its provider
            // (Oracle.ManagedDataAccess) is not shipped; it is found through its registration.
            return new ConnectionCreator(DbProviderFactories.GetFactory("Oracle.ManagedDataAccess.Client"), connectionString,
                new CommandParameterInfo(CommandParameterInfoType.PlaceHolderWithStartSymbolAndName, ":"));
        }

        /// <summary>
        /// A null or empty password comes back unchanged, so no empty quotes appear in the
        /// connection string. Any other value goes through EscapeUtilities.Escape for embedded
        /// double quotes.
        /// </summary>
        private static string EscapePassword(string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                return password;
            }

            //   If the value of a keyword-value pair contains an equal sign, an embedded quotation mark, or an embedded apostrophe, then the keyword-value pair must be surrounded by double quotation marks.
            //   Embedded quotation marks must be doubled.
            password = EscapeUtilities.Escape(password, "\"", '"');

            // The surrounding quotes let the value contain ;, ' or = without ending the
            // keyword-value pair.
            password = "\"" + password + "\"";
            return password;
        }

        /// <summary>
        /// Quotes the password first if needed, then replaces only the first "{Password}" found,
        /// ignoring case. Example: "Server=x;Password={password};" with password abc becomes
        /// "Server=x;Password=abc;". An empty connection string, an empty password or a missing
        /// placeholder returns the entered string unchanged, so the placeholder text stays in.
        /// </summary>
        private static string ReplacePasswordPlaceHolder(string enteredConnectionString, string password, bool escapeAlways = false)
        {
            if (escapeAlways || HasSpecialCharacters(password))
            {
                password = EscapePassword(password);
            }

            if (string.IsNullOrEmpty(enteredConnectionString) || (string.IsNullOrEmpty(password)))
            {
                return enteredConnectionString;
            }
            else
            {
                const string passwordPlaceHolder = "{Password}";

                var indexOfPasswordPlaceHolder = enteredConnectionString.IndexOf(passwordPlaceHolder, 0, StringComparison.InvariantCultureIgnoreCase);

                if (indexOfPasswordPlaceHolder >= 0)
                {
                    var connectionString = new System.Text.StringBuilder(enteredConnectionString.Substring(0, indexOfPasswordPlaceHolder));
                    connectionString.Append(password);

                    var indexAfterPasswordPlaceHolder = indexOfPasswordPlaceHolder + passwordPlaceHolder.Length;

                    // When the placeholder ends the string, there is no tail to copy.
                    if (indexAfterPasswordPlaceHolder < enteredConnectionString.Length)
                    {
                        connectionString.Append(enteredConnectionString.Substring(indexAfterPasswordPlaceHolder, enteredConnectionString.Length - indexAfterPasswordPlaceHolder));
                    }

                    return connectionString.ToString();
                }
                else
                {
                    // no password placeholder found
                    return enteredConnectionString;
                }
            }
        }

        /// <summary>
        /// Only a single quote, a semicolon or a double quote triggers quoting. A password
        /// containing just "=" is left unquoted on the non-SQL-Server paths.
        /// </summary>
        private static bool HasSpecialCharacters(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (password.Contains('\'') || password.Contains(';') || password.Contains('"'))
            {
                return true;
            }

            return false;
        }
    }
}
