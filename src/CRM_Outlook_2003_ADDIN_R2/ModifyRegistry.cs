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

        public string Read(string KeyName)
        {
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
