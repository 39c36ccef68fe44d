/*
 * Keys under which adapter settings are looked up among the named adapter parameters.
 * DataPointAddressConverter reads OperationMode through the first key. The key strings match the
 * setting names, except that AuthenticationParameterName maps to AuthenticationType. A change to a
 * string must match the parameter names the adapter is configured with.
 */
namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    internal static class StandardWebHttpParameterNames
    {
        public const string OperationModeParameterName = "OperationMode";
        public const string ProtocolParameterName = "Protocol";
        public const string PortParameterName = "Port";
        public const string TimeoutMillisecondsParameterName = "TimeoutMilliseconds";
        public const string HttpNamespaceParameterName = "HttpNamespace";
        public const string AuthenticationParameterName = "AuthenticationType";
        public const string UserNameParameterName = "UserName";
        public const string PasswordParameterName = "Password";
        public const string DataPointContextTypeParameterName = "DataPointContextType";
        public const string AccessTypeParameterName = "AccessType";
        public const string ReadPathExtensionParameterName = "ReadPathExtension";
        public const string WriteRequestMethodTypeParameterName = "WriteRequestMethodType";
        public const string IsAlivePathExtensionParameterName = "IsAlivePathExtension";
    }
}
