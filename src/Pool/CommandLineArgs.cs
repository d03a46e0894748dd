/*
 * Holds command-line values in static fields. DispatcherSettings.FileName uses ConfigPath whenever
 * it is non-empty.
 */
namespace Allabex.ReportManager
{
    /// <summary>
    /// Параметры командной строки Менеджера Печати
    /// </summary>
    public static class CommandLineArgs
    {
        public static bool IsArgs;
        public static int Port;
        public static string LogPath;
        public static string ConfigPath;
        public static string ModulesPath;
        public static bool NoUpdate;
    }
}
