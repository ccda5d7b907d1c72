using System;
using System.Security.Principal;
using obveza.Tools.Properties;

namespace obveza.Tools.UserTools
{
    public static class UserTools
    {
        /// <summary>
        /// Logon name of the user that runs the process.
        /// </summary>
        public static string CurrentUserName
        {
            get { return Environment.UserName; }
        }

        /// <summary>
        /// True when the process runs under an operating-system administrator.
        /// </summary>
        public static bool IsAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string GetUserRoleName(UserRole role)
        {
            return Resources.ResourceManager.GetString("UserRole" + role, Resources.Culture) ?? role.ToString();
        }
    }
}
