// Заглушка: замена клиента сервера обновлений, который здесь недоступен.
namespace Allabex.ApplicationUpdate.Logger
{
    /// <summary>
    /// Протоколирование обновления через NLog.
    /// </summary>
    public class NLogLogger
    {
        private readonly NLog.Logger m_logger;

        public NLogLogger(NLog.Logger logger)
        {
            m_logger = logger;
        }

        public void Info(string message)
        {
            m_logger.Info(message);
        }

        public void Error(string message)
        {
            m_logger.Error(message);
        }
    }
}
