/*
 * Small helpers plus per-user registry storage for the print manager's settings. Every read and
 * write goes through ReadRegisrty and WriteRegistry under one subkey of HKEY_CURRENT_USER, and the
 * port and editor-path helpers are thin wrappers over that pair.
 */
using System;
using System.IO;
using System.Linq;
using Allabex.Core.Utils;
using Microsoft.Win32;

namespace Allabex.Core.Functions
{
    public static class CoreFunctions
    {
        public static bool inList(object value, object[] list)
        {
            // Uses static object.Equals, so a null value matches a null item, and boxed numbers
            // match only when their types agree: 1 and 1L do not match.
            return list.Any(item => Equals(item, value));
        }

        public static string SubString(string s, int start)
        {
            return s.Substring(start);
        }
    }

    /// <summary>
    /// Параметры Менеджера Печати в реестре
    /// </summary>
    public static class Functions
    {
        private const string REGISTRY_KEY = "Software\\Allabex\\ReportManager";
        private const string PORT = "PORT";
        public const int DefaultPort = 18589;

        /// <summary>
        /// Записывает путь к Редактору Отчётов (RE_PATH), если его ещё нет
        /// </summary>
        public static void SetPathRegister()
        {
            // Writes only when the value is missing or empty, so a path that is already set is
            // kept.
            if (String.IsNullOrEmpty(ReadRegisrty("RE_PATH")))
                WriteRegistry("RE_PATH", Path.Combine(PathHelper.ApplicationPath, "ReportEdit.exe"));
        }

        public static string ReadRegisrty(string name)
        {
            // The key is null when the subkey does not exist; a value is returned only if it is
            // stored as a string, otherwise the result is null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
                return key == null ? null : key.GetValue(name) as string;
        }

        public static void WriteRegistry(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
                key.SetValue(name, value);
        }

        public static int ReadPortToListen()
        {
            int port;
            // A missing, empty or non-numeric value falls back to DefaultPort, 18589.
            return int.TryParse(ReadRegisrty(PORT), out port) ? port : DefaultPort;
        }

        public static void WritePortToListen(int port)
        {
            WriteRegistry(PORT, port.ToString());
        }
    }
}
