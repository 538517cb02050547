/*
 * Reads one registry value as text from a subkey opened read-only, returning defaultValue when the
 * subkey or the value is missing.
 */
using Microsoft.Win32;

namespace Drarotro.Platform.CoreServices100
{
    public static class RegistryHelper
    {
        public static string ReadRegistryValue(RegistryKey registryKey, string registrySubkey, string keyValue, string defaultValue)
        {
            using (RegistryKey sKey = registryKey.OpenSubKey(registrySubkey, false))
            {
                object value = sKey?.GetValue(keyValue);
                return value != null ? value.ToString() : defaultValue;
            }
        }
    }
}
