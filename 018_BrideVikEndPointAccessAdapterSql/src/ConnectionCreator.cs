using System;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Creates an opened database connection
    /// </summary>
    public class ConnectionCreator
    {
        private readonly DbProviderFactory m_ProviderFactory;
        private readonly string m_ConnectionString;

        public CommandParameterInfo CommandParameterInfo { get; }

        /// <summary>
        /// Whether connection opening during initialization should retry, instead of failing at the first attempt.
        /// </summary>
        public bool AllowOpenWithRetry { get; }

        public ConnectionCreator(DbProviderFactory factory, string connectionString, CommandParameterInfo commandParameterInfo, bool allowOpenWithRetry = false)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            if (commandParameterInfo == null)
                throw new ArgumentNullException(nameof(commandParameterInfo));

            m_ProviderFactory = factory;
            m_ConnectionString = connectionString;

            CommandParameterInfo = commandParameterInfo;
            
            AllowOpenWithRetry = allowOpenWithRetry;
        }

        /// <summary>
        /// Creates an opened connection which passes the IDisposable ownership to the caller
        /// </summary>
        public DbConnectionWrapper Create()
        {
            // m_ProviderFactory is checked in the constructor, so this null branch is never taken.
            if (m_ProviderFactory == null)
                return null;

            // A provider factory may return null from CreateConnection; Create then returns null
            // as well.
            var connection = m_ProviderFactory.CreateConnection();

            if (connection != null)
            {
                connection.ConnectionString = m_ConnectionString;

                try
                {
                    // Retrying is chosen per provider; in the factory only the Access path turns
                    // it on.
                    if (AllowOpenWithRetry)
                    {
                        TryOpenWithRetry(connection);
                    }
                    else
                    {
                        connection.Open();
                    }                    
                }
                catch (Exception)
                {
                    throw;
                }

                // The caller owns the wrapper and must dispose it to close the connection.
                return new DbConnectionWrapper(connection);
            }

            return null;
        }

        /// <summary>
        /// Makes this stronger for sporadic errors like "ODBC Error 701: [Oracle to ODBC driver][Oracle]ORA-01034: ORACLE not available" at connection.Open()
        /// with the OracleODBC driver.
        /// </summary>
        private void TryOpenWithRetry(IDbConnection connection)
        {
            // Up to three attempts with exceptions swallowed, then one more Open outside the loop,
            // four at most.
            const int maxRetryCount = 3;
            for (int currentRetryCount = 0; currentRetryCount < maxRetryCount; currentRetryCount++)
            {
                try
                {
                    connection.Open();
                    return;
                }
                catch (Exception)
                {
                    // A random wait of 200 to 599 ms between attempts spreads the retries out.
                    Thread.Sleep(new Random(Environment.TickCount).Next(200, 600));
                }
            }

            // additional last try, so that we always get an exception if the connection wasn't successfully opened. 
            if (connection.State != ConnectionState.Open)
            {
                // This last Open is not caught, so a connection that never opened ends with the
                // provider's exception.
                connection.Open();
            }
        }
        
    }
}
