// Заглушка: замена клиента сервера обновлений, который здесь недоступен.
// Сервер обновлений представлен локальной папкой с файлом version.txt; скачивания нет.
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Allabex.ApplicationUpdate
{
    /// <summary>
    /// Проверка наличия новой версии приложения.
    /// </summary>
    public class AppUpdate : Component
    {
        private const string VERSION_FILE = "version.txt";

        private string m_paramsPath;
        private volatile bool m_stop;

        public string ArchiveCommandArgs { get; set; }
        public bool AutoCloseProgressForm { get; set; }
        public Control ControlOwner { get; set; }
        public DataSource DataSource { get; set; }
        public bool DbEnabled { get; set; }
        public bool Enabled { get; set; }
        public TransferMode FileDownloadMode { get; set; }
        public bool IsAdmin { get; set; }
        public bool LoggingOn { get; set; }
        public UpdateMode2 Mode { get; set; }
        public Form ProgressForm { get; set; }
        public bool ProtectDbServerConfigParams { get; set; }
        public bool ShowTrayIcon { get; set; }
        public string UpdateDescriptionMetadataFileName { get; set; }
        public bool UseOutsideAccount { get; set; }
        public bool ZipDownload { get; set; }
        public string WorkingDir { get; set; }
        public AppInfo AppInfo { get; } = new AppInfo();
        public UpdateServer UpdateServer { get; } = new UpdateServer();
        public Logger.NLogLogger Logger { get; set; }

        /// <summary>
        /// Уведомление о доступной новой версии.
        /// </summary>
        public event EventHandler<DownloadNotificationEventArgs> DownloadNotification;

        /// <summary>
        /// Читает параметры обновления из файла (если он есть).
        /// </summary>
        public void ReadParams(string path)
        {
            m_paramsPath = path;
            if (!File.Exists(path))
                return;
            XElement root = XDocument.Load(path).Root;
            Mode = (UpdateMode2) Enum.Parse(typeof(UpdateMode2), (string) root.Element("Mode") ?? Mode.ToString());
            UpdateServer.Folder = (string) root.Element("Folder");
            XElement proxy = root.Element("Proxy");
            UpdateServer.Proxy = proxy == null ? null : new ProxySettings
            {
                Address = (string) proxy.Attribute("Address"),
                UserName = (string) proxy.Attribute("UserName"),
                Password = (string) proxy.Attribute("Password")
            };
        }

        /// <summary>
        /// Сохраняет параметры обновления в файл, указанный в ReadParams.
        /// </summary>
        public void SaveParams()
        {
            if (String.IsNullOrEmpty(m_paramsPath))
                return;
            var root = new XElement("UpdateParams", new XElement("Mode", Mode));
            if (UpdateServer.Folder != null)
                root.Add(new XElement("Folder", UpdateServer.Folder));
            ProxySettings proxy = UpdateServer.Proxy;
            if (proxy != null)
            {
                root.Add(new XElement("Proxy",
                    new XAttribute("Address", proxy.Address ?? ""),
                    new XAttribute("UserName", proxy.UserName ?? ""),
                    new XAttribute("Password", proxy.Password ?? "")));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_paramsPath)));
            new XDocument(root).Save(m_paramsPath);
        }

        /// <summary>
        /// Сравнивает версию на сервере обновлений с установленной и сообщает о новой.
        /// </summary>
        public void StartUpdate()
        {
            m_stop = false;
            string file = String.IsNullOrEmpty(UpdateServer.Folder) ? null : Path.Combine(UpdateServer.Folder, VERSION_FILE);
            if (file == null || !File.Exists(file))
            {
                LogError(String.Format("Сервер обновлений недоступен: {0}", file ?? "(папка не задана)"));
                return;
            }
            string version = File.ReadAllText(file).Trim();
            if (m_stop)
                return;
            if (CompareVersions(version, AppInfo.Version) <= 0)
            {
                LogInfo(String.Format("Установлена актуальная версия {0}", AppInfo.Version));
                return;
            }
            LogInfo(String.Format("Доступна новая версия {0} (установлена {1})", version, AppInfo.Version));
            var args = new DownloadNotificationEventArgs { Version = version };
            DownloadNotification?.Invoke(this, args);
            if (args.Cancel)
                LogInfo("Обновление отменено пользователем");
        }

        /// <summary>
        /// Останавливает проверку обновления.
        /// </summary>
        public void StopUpdate()
        {
            m_stop = true;
        }

        /// <summary>
        /// Завершает программу перезапуска (в заглушке её нет).
        /// </summary>
        public void KillReloader()
        {
            LogInfo("Программа перезапуска не используется");
        }

        private static int CompareVersions(string a, string b)
        {
            string[] pa = (a ?? "").Split('.');
            string[] pb = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int x, y;
                int.TryParse(i < pa.Length ? pa[i] : "0", out x);
                int.TryParse(i < pb.Length ? pb[i] : "0", out y);
                if (x != y)
                    return x.CompareTo(y);
            }
            return 0;
        }

        private void LogInfo(string message)
        {
            if (LoggingOn && Logger != null)
                Logger.Info(message);
        }

        private void LogError(string message)
        {
            if (LoggingOn && Logger != null)
                Logger.Error(message);
        }
    }
}
