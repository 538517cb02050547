// Replacement for UpgradeHelpers.SupportHelper.Support (a code-migration helper library that no
// registry serves). There is no COM here: CreateObject looks the ProgId up among the loaded classes.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace UpgradeHelpers.SupportHelper
{
    public static class Support
    {
        /// <summary>
        /// Creates an instance of the loaded class whose ProgId attribute or full name is progId;
        /// null when none matches.
        /// </summary>
        public static object CreateObject(string progId)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract &&
                    (string.Equals(t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().FirstOrDefault()?.Value, progId, StringComparison.OrdinalIgnoreCase)
                     || t.FullName == progId));
            return type == null ? null : Activator.CreateInstance(type);
        }
    }
}
