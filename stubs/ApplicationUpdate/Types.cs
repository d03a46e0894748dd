// Заглушка: замена клиента сервера обновлений, который здесь недоступен.
using System.ComponentModel;

namespace Allabex.ApplicationUpdate
{
    /// <summary>
    /// Режим обновления.
    /// </summary>
    public enum UpdateMode2
    {
        Visible,
        Invisible,
        Auto
    }

    /// <summary>
    /// Источник данных обновления.
    /// </summary>
    public enum DataSource
    {
        Database
    }

    /// <summary>
    /// Имена файлов и папок обновления.
    /// </summary>
    public static class AppUpdateConstants
    {
        public const string DefaultUpdateSettingsFileName = "update.xml";
        public const string UpdateFolderName = "Update";
        public const string DefaultUpdateLogFileName = "update.log";
    }

    /// <summary>
    /// Параметры уведомления о доступной новой версии.
    /// </summary>
    public class DownloadNotificationEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Закрыть форму хода обновления.
        /// </summary>
        public bool CloseForm { get; set; }

        /// <summary>
        /// Предлагаемая версия.
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Сведения об обновляемом приложении.
    /// </summary>
    public class AppInfo
    {
        public int BaseAppVersionParts { get; set; }
        public int BaseArchiveVersionParts { get; set; }
        public string Version { get; set; }
        public string BaseVersion { get; set; }
        public string Alias { get; set; }
        public string AppConfigFilePath { get; set; }
    }

    /// <summary>
    /// Параметры прокси-сервера.
    /// </summary>
    public class ProxySettings
    {
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Параметры сервера обновлений.
    /// </summary>
    public class UpdateServer
    {
        /// <summary>
        /// Прокси-сервер (null, если не используется).
        /// </summary>
        public ProxySettings Proxy { get; set; }

        /// <summary>
        /// Локальная папка, заменяющая сервер обновлений.
        /// </summary>
        public string Folder { get; set; }
    }
}
