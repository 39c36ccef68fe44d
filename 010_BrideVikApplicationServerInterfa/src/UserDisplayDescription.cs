using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents the display configuration of the user roles and pre-defined users.
    /// </summary>
    [DataContract]
    public class UserDisplayConfigurationData
    {
        /// <summary>
        /// Gets or sets the user roles.
        /// </summary>
        /// <value>
        /// The user roles.
        /// </value>
        [DataMember]
        public UserRoleDisplayDescription[] UserRoles { get; set; }

        /// <summary>
        /// Gets or sets the pre-defined users.
        /// </summary>
        /// <value>
        /// The pre-defined users.
        /// </value>
        [DataMember]
        public PredefinedUserDescription[] PredefinedUsers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is local user management enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is local user management enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLocalUserManagementEnabled { get; set; }

        /// <summary>
        /// Gets or sets the login view identifier.
        /// </summary>
        /// <value>
        /// The login view identifier.
        /// </value>
        [DataMember]
        public string LoginViewId { get; set; }
    }

    /// <summary>
    /// Represents the display description of a user role.
    /// </summary>
    [DataContract]
    public class UserRoleDisplayDescription
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description text id.
        /// </summary>
        /// <value>
        /// The description text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is runtime disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is runtime disabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsRuntimeDisabled { get; set; }
    }
}
