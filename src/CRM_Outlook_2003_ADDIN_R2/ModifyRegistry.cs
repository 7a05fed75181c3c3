using System;
using Microsoft.Win32;

namespace Utility.ModifyRegistry
{
    /// <summary>
    /// Reads and writes the add-in's settings as values under one key of the current user.
    /// </summary>
    public class ModifyRegistry
    {
        private const string subKey = "Software\\CrmOutlook2003Addin";
        // the automatic sync reads the settings from two threads at once; Mono's registry is not thread-safe
        private static readonly object registryLock = new object();

        public string Read(string KeyName)
        {
            lock (registryLock)
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                if (key == null)
                    return null;
                object value = key.GetValue(KeyName);
                return value == null ? null : value.ToString();
            }
        }

        public bool Write(string KeyName, object Value)
        {
            try
            {
                lock (registryLock)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    key.SetValue(KeyName, Value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteKey(string KeyName)
        {
            try
            {
                lock (registryLock)
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
                {
                    if (key != null)
                        key.DeleteValue(KeyName, false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
