using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The service's folder under CommonApplicationData (logs, config) must be writable by the
    /// users' processes too, which write their own logs there.
    /// </summary>
    public static class DirPrivilege
    {
        private const string ClassName = nameof(DirPrivilege);

        private static readonly SecurityIdentifier UsersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// Makes sure the folder exists and users may modify it; grants it where missing.
        /// </summary>
        public static bool CheckDirectoryPermission(string path)
        {
            try
            {
                if (!Directory.Exists(path) || !UsersCanModify(path))
                {
                    return NewDirectoryPermission(path);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "CheckDirectoryPermission", "Failed for {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the folder and grants users modify rights on it and on all it holds.
        /// </summary>
        public static bool NewDirectoryPermission(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                DirectorySecurity security = Directory.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(UsersSid, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
                return true;
            }
            catch (Exception e)
            {
                // Where the file system keeps no access lists the folder itself is all there is.
                Logger.Instance.Error(ClassName, "NewDirectoryPermission", "Failed for {0}", e.Message);
                return Directory.Exists(path);
            }
        }

        private static bool UsersCanModify(string path)
        {
            AuthorizationRuleCollection rules = Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule rule in rules)
            {
                if (rule.IdentityReference.Equals(UsersSid) && rule.AccessControlType == AccessControlType.Allow
                    && (rule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
