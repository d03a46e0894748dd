/*
 * Keeps a single lazily loaded settings object that XmlSerializer reads from and writes to an XML
 * file. The file is the command-line config path when one is given, otherwise ReportManager.config
 * in the application folder. Public fields are serialized and the two version strings are not.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Allabex.Core.Utils;

namespace Allabex.ReportManager
{
    /// <summary>
    /// Настройки Менеджера Печати: файл конфигурации программы или файл, заданный /RM_CONFIG_PATH
    /// </summary>
    public class DispatcherSettings
    {
        private static DispatcherSettings current;

        public bool UseOldRepmaker;
        public bool CacheEnabled;
        public bool CacheLocalApplicationUsing = true;
        public string CacheBaseDir = "";
        public long CacheSizeLimit;
        public string WorkDir = "Reports\\";
        public bool UseInnerViewerByDefault;
        public string ServiceIP = "127.0.0.1";
        public bool OpenAfterGenerate;
        public int TaskFormat;
        public string SmtpServer = "localhost";
        public int SmtpPort = 25;
        public string MailTo = "";

        [XmlIgnore] public string verGenerator = "<n/a>";
        [XmlIgnore] public string verCalculator = "<n/a>";

        public static DispatcherSettings Current
        {
            // Loads only on first access. Later edits stay in memory until Save, and the file is
            // not read again.
            get { return current ?? (current = Load()); }
        }

        public static string FileName
        {
            get
            {
                return !String.IsNullOrEmpty(CommandLineArgs.ConfigPath)
                           ? CommandLineArgs.ConfigPath
                           : Path.Combine(PathHelper.ApplicationPath, "ReportManager.config");
            }
        }

        private static DispatcherSettings Load()
        {
            // A missing file yields the field defaults, and the file is not created until Save is
            // called.
            if (!File.Exists(FileName)) return new DispatcherSettings();
            using (var stream = File.OpenRead(FileName))
                return (DispatcherSettings) new XmlSerializer(typeof(DispatcherSettings)).Deserialize(stream);
        }

        public void Save()
        {
            // File.Create overwrites any existing file, so its contents are replaced entirely by
            // this object's fields.
            using (var stream = File.Create(FileName))
                new XmlSerializer(typeof(DispatcherSettings)).Serialize(stream, this);
        }

        /// <summary>
        /// Рабочая папка отчётов; "Reports\" по умолчанию - папка Reports в текущем каталоге
        /// </summary>
        public string WorkDirPath
        {
            // Only the exact default "Reports\\" maps to a Reports folder under the current
            // directory. For example, "Reports" without the backslash is returned unchanged, as a
            // relative path.
            get { return WorkDir == "Reports\\" ? Path.Combine(Environment.CurrentDirectory, "Reports") : WorkDir; }
        }
    }
}
