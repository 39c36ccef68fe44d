namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public static class DataTableDataPointUtilities
    {
        private const int m_ClientMaxRowCount = 5000;
        private const int m_OfflineServerClientMaxRowCount = 100;

        /// <summary>
        /// The most rows a client gets of one data table; a gateway running as offline server (for
        /// trying out an app) hands out fewer.
        /// </summary>
        public static int GetClientMaxRowCount(bool isOfflineServer)
        {
            return isOfflineServer ? m_OfflineServerClientMaxRowCount : m_ClientMaxRowCount;
        }
    }
}
