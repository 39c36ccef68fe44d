namespace BrideVik.Online.OpcUa.Standard
{
    /// <summary>
    /// Defines constants that indicate the type of object security used for data and commands.
    /// </summary>
    public enum SecurityMode
    {
        /// <summary>
        /// Indicates a valid security mode hasn't been specified.
        /// </summary>
        Invalid,
        /// <summary>
        /// Indicates that no security mode is applied to data and commands.
        /// </summary>
        None,
        /// <summary>
        /// Indicates that all data and commands should be signed using the Hash-based Message Authentication Code (HMAC) created from the signing key of the communication session.
        /// </summary>
        Sign,
        /// <summary>
        /// Indicates that all data and commands should be signed and encrypted using the communication session keys of a symmetric algorithm.
        /// </summary>
        SignAndEncrypt,
    }

    /// <summary>
    /// Defines constants that indicate the type of addressing that the service should use for data points.
    /// </summary>
    public enum NodeAddressingMode
    {
        /// <summary>
        /// Indicates nodes should be addressed using their full NodeId.
        /// </summary>
        NodeId = 0,
        /// <summary>
        /// Indicates nodes should be addressed using their local name.
        /// </summary>
        BrowseName,
        /// <summary>
        /// Indicates nodes should be addressed using their description.
        /// </summary>
        DisplayName,
        /// <summary>
        /// Indicates that nodes should be addressed using their symbol name.
        /// </summary>
        SymbolicName,
    }

    /// <summary>
    /// Defines constants that indicates the source location of the history items to be read.
    /// </summary>
    public enum HistoryListContentType
    {
        /// <summary>
        /// Indicates that all available history items should be read.
        /// </summary>
        AllItems = 0,
        /// <summary>
        /// Indicates that only newly added history items should be read.
        /// </summary>
        AddedItems = 1,
    }


    /// <summary>
    /// Defines flags that indicate the current access rights the client has to a node.
    /// </summary>
    [System.Flags]
    public enum AccessLevelType
    {
        /// <summary>
        /// Indicates that the client has no access to a node. This is typically the result of an error.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates that the client has read access to the current value of a node.
        /// </summary>
        CurrentRead = 0x1,
        /// <summary>
        /// Indicates that the client has write access to the current value of a node.
        /// </summary>
        CurrentWrite = 0x2,
        /// <summary>
        /// Indicates that the client has read access to the history of a node.
        /// </summary>
        HistoryRead = 0x4,
        /// <summary>
        /// Indicates that the client has write access to the history of a node.
        /// </summary>
        HistoryWrite = 0x8,
        /// <summary>
        /// Indicates that the client has writen access to the semantics of a node.
        /// </summary>
        SemanticChange = 0x10,
    }
}
