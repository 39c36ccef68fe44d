using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents script function for a data point.
    /// </summary>
    [DataContract]
    public class ScriptFunctionInfo
    {
        /// <summary>
        /// Gets or sets the input parameters.
        /// </summary>
        /// <value>
        /// The input parameters.
        /// </value>
        [DataMember]
        public ScriptDataPointParameterInfo[] InParameters { get; set; }

        /// <summary>
        /// Gets or sets the output parameters.
        /// </summary>
        /// <value>
        /// The output parameters.
        /// </value>
        [DataMember]
        public ScriptDataPointParameterInfo[] OutParameters { get; set; }

        /// <summary>
        /// Gets or sets the script.
        /// </summary>
        /// <value>
        /// The script.
        /// </value>
        [DataMember]
        public string Script { get; set; }
    }

    /// <summary>
    /// Represents a function inside a global script.
    /// </summary>
    [DataContract]
    public class GlobalScriptFunctionData
    {
        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        /// <value>
        /// The name of the function.
        /// </value>
        [DataMember]
        public string FunctionName { get; set; }

        /// <summary>
        /// Gets or sets the script code.
        /// </summary>
        /// <value>
        /// The script code.
        /// </value>
        [DataMember]
        public string ScriptCode { get; set; }
    }

    /// <summary>
    /// Represents the script data defined in the mapping tables.
    /// </summary>
    [DataContract]
    public class GlobalScriptsData
    {
        /// <summary>
        /// Gets or sets the application manager interface version which is used by the scripts.
        /// </summary>
        /// <value>
        /// The application manager interface version which is used by the scripts.
        /// </value>
        [DataMember]
        public string AppManagerInterfaceVersion { get; set; }

        /// <summary>
        /// Gets or sets the script functions.
        /// </summary>
        /// <value>
        /// The script functions.
        /// </value>
        [DataMember]
        public GlobalScriptFunctionData[] ScriptFunctions { get; set; }
    }

    /// <summary>
    /// Represents a data point information including the script information.
    /// </summary>
    [DataContract]
    public class ScriptDataPointInfo
    {
        /// <summary>
        /// Gets or sets the type of the source value.
        /// </summary>
        /// <value>
        /// The type of the source value.
        /// </value>
        [DataMember]
        public SourceValueType SourceValueType { get; set; }

        /// <summary>
        /// Gets or sets the script data point type.
        /// </summary>
        /// <value>
        /// The script data point type.
        /// </value>
        [DataMember]
        public ScriptDataPointType Type { get; set; }

        /// <summary>
        /// Gets or sets the read script.
        /// </summary>
        /// <value>
        /// The read script.
        /// </value>
        [DataMember]
        public ScriptFunctionInfo ReadScript { get; set; }

        /// <summary>
        /// Gets or sets the write script.
        /// </summary>
        /// <value>
        /// The write script.
        /// </value>
        [DataMember]
        public ScriptFunctionInfo WriteScript { get; set; }
    }

    /// <summary>
    /// Represents a parameter information for a data point.
    /// </summary>
    [DataContract]
    public class ScriptDataPointParameterInfo
    {
        /// <summary>
        /// Gets or sets the name of the data point.
        /// </summary>
        /// <value>
        /// The name of the data point.
        /// </value>
        [DataMember]
        public string DataPoint { get; set; }

        /// <summary>
        /// Gets or sets the type of the access.
        /// </summary>
        /// <value>
        /// The type of the access.
        /// </value>
        [DataMember]
        public DataPointDataType AccessType { get; set; }

        /// <summary>
        /// Gets or sets the type of the source value.
        /// </summary>
        /// <value>
        /// The type of the source value.
        /// </value>
        [DataMember]
        public SourceValueType SourceValueType { get; set; }

        /// <summary>
        /// Gets or sets the name of the mapped.
        /// </summary>
        /// <value>
        /// The name of the mapped.
        /// </value>
        [DataMember]
        public string MappedName { get; set; }
    }
}
