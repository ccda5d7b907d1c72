/*
 * Collects user account names from the local machine's WinNT directory and, when the machine name
 * differs from the user's domain name, from that domain as well. ListUser fills a list through the
 * private helper and returns it as an array. Any exception is swallowed, so callers get whatever
 * names were gathered before the failure, possibly none.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace beltatra.Cfg
{
    public static class BeltatraSec
    {
        public static string[] ListUser()
        {
            List<string> users = new List<string>();
            getUsersListForWindows(users);
            return users.ToArray();
        }

        private static void getUsersListForWindows(List<string> users)
        {
            try
            {
                using DirectoryEntry machineDirEntry = new DirectoryEntry("WinNT://" + Environment.MachineName);

                foreach (DirectoryEntry child in machineDirEntry.Children)
                {
                    // Only entries with schema class "User" are kept; groups and other objects are
                    // skipped.
                    if (child.SchemaClassName == "User")
                    {
                        users.Add(child.Name);
                    }
                    child.Dispose();
                }
                if (Environment.MachineName != Environment.UserDomainName)
                {
                    using DirectoryEntry domainDirEntry = new DirectoryEntry("WinNT://" + Environment.UserDomainName);
                    foreach (DirectoryEntry child in domainDirEntry.Children)
                    {
                        // The case-insensitive check stops a name already found on the machine
                        // from being added twice.
                        if (child.SchemaClassName == "User" && !users.Contains(child.Name, StringComparer.OrdinalIgnoreCase))
                        {
                            users.Add(child.Name);
                        }
                        child.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                // Manage AD not present/reachable
            }
        }
    }
}
