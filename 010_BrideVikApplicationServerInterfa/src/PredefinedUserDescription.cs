using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents the display description of a pre-defined User.
    /// </summary>
    [DataContract]
    public class PredefinedUserDescription
    {
        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        /// <value>
        /// The login name.
        /// </value>
        [DataMember]
        public string LoginName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the name of the role.
        /// </summary>
        /// <value>
        /// The name of the role.
        /// </value>
        [DataMember]
        public string RoleName { get; set; }

        /// <summary>
        /// Gets or sets the auto logout mode.
        /// </summary>
        /// <value>
        /// The auto logout mode.
        /// </value>
        [DataMember]
        public AutoLogoutMode AutoLogoutMode { get; set; }

        /// <summary>
        /// Gets or sets the logout after inactivity in minutes.
        /// </summary>
        /// <value>
        /// The logout after inactivity in minutes.
        /// </value>
        [DataMember]
        public double LogoutAfterInactivityInMinutes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a built in user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is built in user; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsBuiltInUser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user can change the password.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user can change password; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool CanUserChangePassword { get; set; }
    }
}
