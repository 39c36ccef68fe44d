using System;
using System.Data;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Wrapper/container for an opened IDbConnection that can be used with the using statement to be sure that the connection is closed/disposed which leads 
    /// to a correct closing/disposing of the underlying connection.
    /// </summary>
    public sealed class DbConnectionWrapper : IDisposable
    {
        /// <summary>
        /// One static lock protects the count of live wrappers across all instances.
        /// </summary>
        private static readonly object m_LockObject = new object();

        private static int m_IntanceCount;

        public IDbConnection DbConnection { get; private set; }

        public static int InstanceCount
        {
            get
            {
                lock (m_LockObject)
                {
                    return m_IntanceCount;
                }
            }
        }

        public DbConnectionWrapper(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            DbConnection = connection;

            lock (m_LockObject)
            {
                m_IntanceCount++;
            }
        }

        /// <summary>
        /// Can be called more than once; only the first call disposes the connection and lowers the
        /// count.
        /// </summary>
        public void Dispose()
        {
            lock (m_LockObject)
            {
                if (DbConnection != null)
                {
                    if (DbConnection != null)
                    {
                        DbConnection.Dispose();
                        DbConnection = null;
                        m_IntanceCount--;
                    }
                }
            }
        }
    }
}
