using System;
using Microsoft.Win32;

namespace TelteRo
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Opens HKEY_CURRENT_USER\path for writing, creating it when it is missing, and hands it to
        /// the action.
        /// </summary>
        public static void AccessCurrentUserNodeForWrite(string path, Action<RegistryKey> action)
        {
            Check.ThrowIfArgIsNull(action, nameof(action));

            using (var node = Registry.CurrentUser.CreateSubKey(path, true))
            {
                action(node);
            }
        }
    }
}
