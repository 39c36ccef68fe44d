/*
 * Builds a map from object id to granted roles for one scope and answers whether a user role may
 * access an object. An object with no entry, or an empty object id, is open to every caller.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public sealed class AccessControlProvider
    {
        [NotNull]
        private readonly Dictionary<string, List<string>> m_GrantedRolesForMessages;

        /// <summary>
        /// Entries from other scopes are dropped. A null source leaves the map empty, and a
        /// repeated ObjectId within the scope makes Dictionary.Add throw.
        /// </summary>
        public AccessControlProvider(IEnumerable<AccessProtectedObjectData> accessProtectedObjectDatas, AccessProtectedObjectScope scope)
        {
            m_GrantedRolesForMessages = new Dictionary<string, List<string>>();
            if (accessProtectedObjectDatas != null)
            {
                foreach (var item in accessProtectedObjectDatas.Where(a => a.ObjectScope == scope))
                {
                    m_GrantedRolesForMessages.Add(item.ObjectId, item.GrantedRoles.ToList()); //item.GrantedRoles must not contain duplicate entries
                }
            }
        }

        /// <summary>
        /// Example: with granted roles ["Admin"], "Admin" gives true while "Guest" or an empty role
        /// gives false. An entry with an empty role list denies every caller, because both checks
        /// fail and the method reaches the final false.
        /// </summary>
        public bool IsUserRoleAllowed(string objectId, string userRole)
        {
            if (string.IsNullOrEmpty(objectId))
            {
                return true; // nothing to control
            }
            if (m_GrantedRolesForMessages.TryGetValue(objectId, out List<string> grantedRoles))
            {
                if (string.IsNullOrEmpty(userRole) && grantedRoles.Any())  // Has granted roles --> Anybody (without authtentication)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(userRole) && grantedRoles.Contains(userRole))                // User role is granted
                {
                    return true;
                }
                return false;
            }
            else
            {
                return true; // has no granted roles --> Anybody
            }
        }
    }
}
