/*
 * Builds NLog file loggers at run time and exposes the program's own log as a lazily created
 * singleton. CreateLogger adds a file target and a rule to one shared LoggingConfiguration and
 * reassigns it to LogManager each time, so every logger created so far stays active. TextLogger
 * only forwards calls to the NLog logger it wraps. Logger.Instance creates the program log on
 * first access, and FileName builds the path that FormSendMail also uses to find the log.
 */
using System;
using System.IO;
using Allabex.Core.Utils;
using Allabex.ReportManager;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Allabex.Core.Logging
{
    /// <summary>
    /// Order matters: CreateLogger casts the value to an NLog ordinal, so Trace is 0 through Fatal
    /// at 5, which matches NLog's own ordinals.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ITextLogger
    {
        void Info(string message);
        void Error(string message);
        void Error(string message, Exception e);
    }

    /// <summary>
    /// Журнал поверх NLog
    /// </summary>
    public class TextLogger : ITextLogger
    {
        public TextLogger(NLog.Logger logger)
        {
            NLogger = logger;
        }

        public NLog.Logger NLogger { get; private set; }

        public void Info(string message)
        {
            NLogger.Info(message);
        }

        public void Error(string message)
        {
            NLogger.Error(message);
        }

        public void Error(string message, Exception e)
        {
            NLogger.Error(e, message);
        }
    }

    public static class Loggers
    {
        /// <summary>
        /// Shared by all loggers and also used as the lock object, so concurrent CreateLogger calls
        /// cannot interleave rule additions.
        /// </summary>
        private static readonly LoggingConfiguration config = new LoggingConfiguration();

        /// <summary>
        /// Создаёт журнал name в файле file с уровнем level и числом архивов archives
        /// </summary>
        public static TextLogger CreateLogger(string name, string file, LogLevel level, int archives)
        {
            lock (config)
            {
                // The file rolls over once it passes 1 MB (1024 * 1024 bytes), and at most
                // archives old files are kept.
                var target = new FileTarget(name)
                    {
                        FileName = file,
                        Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}",
                        ArchiveAboveSize = 1024 * 1024,
                        MaxArchiveFiles = archives
                    };
                // The rule covers the chosen level up to Fatal and matches only loggers named
                // name, so each name writes to its own file.
                config.AddRule(NLog.LogLevel.FromOrdinal((int) level), NLog.LogLevel.Fatal, target, name);
                LogManager.Configuration = config;
            }
            return GetLogger(name);
        }

        public static TextLogger GetLogger(string name)
        {
            return new TextLogger(LogManager.GetLogger(name));
        }
    }

    /// <summary>
    /// Журнал программы: в папке /RM_LOG_PATH, иначе в папке Logs рядом с программой
    /// </summary>
    public static class Logger
    {
        private static ITextLogger instance;

        public static ITextLogger Instance
        {
            get
            {
                // Created on first use at Info level with five archived files, in the folder given
                // by CommandLineArgs.LogPath.
                return instance ?? (instance = Loggers.CreateLogger("ReportManager", FileName(CommandLineArgs.LogPath), LogLevel.Info, 5));
            }
        }

        /// <summary>
        /// Файл журнала в папке logPath, а если она не задана - в папке Logs рядом с программой
        /// </summary>
        public static string FileName(string logPath)
        {
            // For example, an empty logPath gives <program folder>\Logs\ReportManager.log.
            return Path.Combine(String.IsNullOrEmpty(logPath) ? Path.Combine(PathHelper.ApplicationPath, "Logs") : logPath, "ReportManager.log");
        }
    }
}
