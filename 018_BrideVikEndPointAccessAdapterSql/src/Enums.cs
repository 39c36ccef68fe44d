/*
 * Declares the enums and constants shared by the SQL end point adapter. They cover the kinds of
 * addresses and data points, how command parameters appear in SQL text, connection types and
 * configuration styles, the database time zone, ODBC setup, placeholder data and wildcard types,
 * and the result codes from parsing placeholder and query addresses. Connection settings are read
 * under the key strings in ConnectionParameterNames, and ConnectionDefaultValues supplies the
 * fallbacks.
 */
using System;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public enum AddressType
    {
        PlaceholderAddress,
        QueryAddress
    }

    public enum CommandParameterInfoType
    {
        Disabled,
        PlaceHolderWithSingleSymbol,
        PlaceHolderWithStartSymbolAndName
    }

    public enum ConnectionConfigurationType
    {
        Standard,
        ConnectionString
    }

    public static class ConnectionDefaultValues
    {
        /// <summary>
        /// Ports and the TCP/IP flag are kept as text, while the timeout default is an int counted
        /// in seconds.
        /// </summary>
        public const string OracleDefaultPort = "1521";
        public const string SqlServerDefaultPort = "1433";
        public const string MySqlDefaultPort = "3306";
        public const string SqlServerDefaultUsTcpIp = "False";
        public const int DefaultTimeoutInSeconds = 5;
    }

    public static class ConnectionParameterNames
    {
        /// <summary>
        /// Several keys differ from their member names: UserId reads "Username", OracleHost reads
        /// "Host" and ConnectionString reads "CustomConnectionString". Settings must therefore be
        /// looked up through these constants, not by member name.
        /// </summary>
        public const string ConnectionType = "AdoConnectionType";
        public const string ConnectionConfigurationType = "ConnectionConfiguration";
        public const string DataSource = "DataSource";
        public const string UserId = "Username";
        public const string Password = "Password";
        public const string InitialCatalog = "InitialCatalog";
        public const string IntegratedSecurity = "IntegratedSecurity";
        public const string AccessDataSource = "AccessDataSource";
        public const string AdoNetProviderName = "AdoNetProviderName";
        public const string AdoNetParameterPrefix = "AdoNetParameterPrefix";
        public const string OdbcConnectionConfigurationType = "OdbcConnectionConfigurationType";
        public const string OdbcSystemDsnName = "OdbcSystemDsnName";
        public const string OdbcFileDsnName = "OdbcFileDsnName";
        public const string ConnectionString = "CustomConnectionString";
        public const string DatabaseTimeZone = "DatabaseTimeZone";
        public const string TimeoutInSeconds = "TimeoutInSeconds";
        public const string OracleHost = "Host";
        public const string OraclePort = "OraclePort";
        public const string OracleServiceName = "ServiceName";
        public const string SqlServerUseTcpIp = "SqlServerUseTcpIp";
        public const string SqlServerPort = "SqlServerPort";
        public const string SqlServerInitialCatalog = "SqlServerInitialCatalog";
        public const string SqlServerAddress = "SqlServerAddress";
        public const string MysqlServerPort = "MysqlServerPort";
        public const string MysqlServerDatabase = "MysqlServerDatabase";
        public const string MysqlServerAddress = "MysqlServerAddress";
    }

    /// <summary>
    /// No explicit values are given, so the members are numbered 0 to 5 in declared order, and
    /// inserting one shifts the numbers of every member after it.
    /// </summary>
    public enum ConnectionType
    {
        Sql,
        Odbc,
        Access,
        UnspecifiedAdoDotNetProvider,
        Oracle,
        MySql,
    }

    public enum DataPointAddressType
    {
        Placeholder,
        SqlReadQuery,
        SqlCommandQuery,
        Invalid
    }

    public enum DatabaseTimeZoneType
    {
        Local,
        Utc
    }

    public enum OdbcConnectionConfigurationType
    {
        SystemDsn,
        FileDsn,
        ConnectionString
    }

    /// <summary>
    /// Each member takes its TypeCode number, so a cast between this enum and TypeCode keeps the
    /// meaning; for example, Int32 equals (int)TypeCode.Int32. Invalid has no initializer and
    /// becomes one past TypeCode.String.
    /// </summary>
    public enum PlaceHolderDataType
    {
        Boolean = TypeCode.Boolean,
        Char = TypeCode.Char,
        SByte = TypeCode.SByte,
        Byte = TypeCode.Byte,
        Int16 = TypeCode.Int16,
        UInt16 = TypeCode.UInt16,
        Int32 = TypeCode.Int32,
        UInt32 = TypeCode.UInt32,
        Int64 = TypeCode.Int64,
        UInt64 = TypeCode.UInt64,
        Single = TypeCode.Single,
        Double = TypeCode.Double,
        Decimal = TypeCode.Decimal,
        DateTime = TypeCode.DateTime,
        String = TypeCode.String,
        Invalid
    }

    public enum PlaceholderAddressResultType
    {
        Succeeded,
        InvalidPlaceHolderNameCharacters,
        PlaceHolderNameMissing,
        InvalidProperty,
        InvalidDataType,
        InvalidWildcard,
        WildcardOnlyAllowedForStrings,
        CannotConvertDefaultValueToDataType
    }

    public enum QueryAddressResultType
    {
        Succeded,
        InvalidDatapointAddressType,
        ParsingError
    }

    public enum QueryType
    {
        Read,
        Command
    }

    /// <summary>
    /// SqlStatementBuilder starts each placeholder at None, and only non-system placeholders take a
    /// wildcard from their address info.
    /// </summary>
    public enum WildcardType
    {
        None,
        Before,
        After,
        BeforeAndAfter,
        Invalid
    }
}
