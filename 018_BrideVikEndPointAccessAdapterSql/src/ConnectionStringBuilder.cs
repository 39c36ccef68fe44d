/*
 * Static helpers that compose provider-specific connection strings from separate fields for MySQL,
 * Oracle, SQL Server, Jet OLE DB and ODBC DSNs. Most set properties on the provider's connection
 * string builder class and return its ConnectionString. The Jet and ODBC helpers also append parts
 * as raw text. None of them opens a connection.
 */
using System;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public static class ConnectionStringBuilder
    {
        public static string BuildMysqlConnectionString(string mysqlServerAddress, string mysqlServerPort,
            string databaseName, string userId, string password, int connectionTimeoutInSeconds)
        {
            var stringBuilder = new MySqlConnectionStringBuilder();
            stringBuilder.Server = mysqlServerAddress;
            // A port that does not parse as an unsigned integer, including an empty one, leaves
            // Port unset, so the builder's default applies.
            if (uint.TryParse(mysqlServerPort, out uint mysqlPort))
                stringBuilder.Port = mysqlPort;

            stringBuilder.Database = databaseName;
            stringBuilder.UserID = userId;
            stringBuilder.Password = password;

            stringBuilder.ConvertZeroDateTime = true;
            stringBuilder.ConnectionTimeout = (uint)connectionTimeoutInSeconds;
            return stringBuilder.ConnectionString;
        }
        public static string BuildOracleConnectionString(string datasourceHost,
            string dataSourcePort, string dataSourceServiceName, string userId, string password, int connectionTimeoutInSeconds)
        {
            var stringBuilder = new SqlConnectionStringBuilder();

            // Host, port and service name are put into one DESCRIPTION data source. For example,
            // host db1, port 1521 and service ORCL give (HOST=db1)(PORT=1521) and
            // (SERVICE_NAME=ORCL). The values are inserted as given.
            stringBuilder.DataSource = $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={datasourceHost})(PORT={dataSourcePort})) (CONNECT_DATA=(SERVICE_NAME={dataSourceServiceName})))";
            
            stringBuilder.UserID = userId;
            stringBuilder.Password = password;
            stringBuilder.ConnectTimeout = connectionTimeoutInSeconds;
            return stringBuilder.ConnectionString;
        }

        public static string BuildSqlServerConnectionString(string sqlServerAddress, string sqlServerPort, string initialCatalog, bool integratedSecurity,
            string userId, string password, int connectionTimeoutInSeconds, bool useTcpIp)
        {
            // Without an initial catalog the method returns null rather than a partial string.
            if (string.IsNullOrEmpty(initialCatalog))
            {
                return null;
            }

            var serverNameWithoutPort = string.Empty;
            // An empty address leaves DataSource empty. Without TCP the address is used exactly as
            // entered.
            if (!string.IsNullOrEmpty(sqlServerAddress))
            {
                if (!useTcpIp)
                {
                    serverNameWithoutPort = sqlServerAddress;
                }
                else
                {
                    // With TCP, "tcp:" is prefixed unless the address already starts with it (in
                    // any case), and the port follows after a comma. For example, srv with port
                    // 1433 gives tcp:srv,1433.
                    if (!(sqlServerAddress?.StartsWith("tcp:", StringComparison.CurrentCultureIgnoreCase) ?? false))
                    {
                        serverNameWithoutPort = "tcp:";
                    }
                    else
                    {
                        serverNameWithoutPort = string.Empty;
                    }

                    serverNameWithoutPort += sqlServerAddress;

                    if (!string.IsNullOrEmpty(sqlServerPort))
                    {
                        serverNameWithoutPort = serverNameWithoutPort + "," + sqlServerPort;
                    }
                }
            }

            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = serverNameWithoutPort,
                InitialCatalog = initialCatalog,
                IntegratedSecurity = integratedSecurity,
                ConnectTimeout = connectionTimeoutInSeconds
            };

            // With integrated security, the user name and password are left out of the string.
            if (!integratedSecurity)
            {
                connectionStringBuilder.UserID = userId;
                connectionStringBuilder.Password = password;
            }

            return connectionStringBuilder.ConnectionString;
        }

        public static string BuildJetOleDbConnectionString(string dataSource, string password, int connectionTimeoutInSeconds)
        {
            var stringBuilder = new OleDbConnectionStringBuilder();
            stringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
            stringBuilder.DataSource = dataSource;

            // The share mode and the database password are appended as raw text after the
            // builder's output. The timeout argument is not used.
            return stringBuilder.ConnectionString + ";Mode=Share Deny None;Jet OLEDB:Database Password=" + password;
        }

        public static string BuildOdbcConnectionStringFromDsn(string dsnName, string userId, string pwd)
        {
            var connectionStringBuilder = new OdbcConnectionStringBuilder();
            connectionStringBuilder.Dsn = dsnName;

            // The DSN goes through the builder, while Uid and Pwd are appended to its output
            // afterwards.
            var connectionString = connectionStringBuilder.ConnectionString;

            var userPwdParameters = BuildOdbcUserPwdParameters(userId, pwd);
            if (!string.IsNullOrEmpty(userPwdParameters))
                connectionString = connectionString + ";" + userPwdParameters;

            return connectionString;
        }
        public static string BuildOdbcConnectionStringFromFileDsn(string dsnName, string userId, string pwd)
        {
            var userPwdParameters = BuildOdbcUserPwdParameters(userId, pwd);

            // The file DSN path is written directly as FILEDSN=path, without the builder.
            var connectionString = $"FILEDSN={dsnName}";

            if (!string.IsNullOrEmpty(userPwdParameters))
                connectionString = connectionString + ";" + userPwdParameters;

            return connectionString;
        }

        /// <summary>
        /// Returns "Uid=u;Pwd=p", "Uid=u" or "Pwd=p", and null when both are empty. Callers check
        /// for that before adding the ";" separator.
        /// </summary>
        private static string BuildOdbcUserPwdParameters(string userId, string pwd)
        {
            string connectionString = null;

            if (!string.IsNullOrEmpty(userId))
                connectionString = "Uid=" + userId;

            if (!string.IsNullOrEmpty(pwd))
            {
                if (!string.IsNullOrEmpty(connectionString))
                    connectionString += ";";

                connectionString = connectionString + "Pwd=" + pwd;
            }

            return connectionString;
        }
    }
}
