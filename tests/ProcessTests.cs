/*
 * Runs the built program under mono as a separate process, with its own temporary folder, port,
 * log and config paths. Startup, command handling and shutdown are checked through the log file,
 * the listening port and the exit code. TMPDIR and XDG_DATA_HOME point the child at the test
 * folder, so the update settings and cache written there are what it finds. Each test starts one
 * process, and a notification-area process is started for every test instance. Dispose kills the
 * program if it is still running, and the notification-area process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace ReportManager.Tests
{
    /// <summary>
    /// Программа, запущенная так, как её запускает README: в своём процессе под Mono
    /// </summary>
    public class ProcessTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rm process " + Guid.NewGuid().ToString("N"));
        private readonly int port = FormFixture.FreePort();
        private Process process;
        /// <summary>Область уведомлений (trayer) на дисплее, как у пользователя: значок программы встраивается в неё</summary>
        private readonly Process tray = Process.Start(new ProcessStartInfo("trayer") {UseShellExecute = false});

        public ProcessTests()
        {
            // The logs folder must exist before start, because the log path argument points into
            // it.
            Directory.CreateDirectory(Path.Combine(dir, "logs"));
        }

        private string Log
        {
            get
            {
                // FileShare.ReadWrite lets the log be read while the running program keeps it open
                // for writing.
                string file = Path.Combine(dir, "logs", "ReportManager.log");
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Запуск с параметрами; Mono берёт в кавычки только аргументы с пробелами, поэтому пути с пробелами и первым идёт путь журнала
        /// </summary>
        private void Start(string settings, string extra)
        {
            // The given settings XML is wrapped in a DispatcherSettings root element.
            File.WriteAllText(Path.Combine(dir, "settings.xml"), "<DispatcherSettings>" + settings + "</DispatcherSettings>");
            // Starts in the test output directory, where ReportManager.exe is given by a relative
            // name.
            var start = new ProcessStartInfo("mono", String.Format("ReportManager.exe \"/RM_LOG_PATH:{0}/logs\" /PORT:{1} \"/RM_CONFIG_PATH:{0}/settings.xml\" {2}", dir, port, extra))
                {
                    UseShellExecute = false,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
            // Temporary files and per-user data of the child go under dir; the pipe socket's
            // location in a later test depends on this.
            start.EnvironmentVariables["TMPDIR"] = dir;
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            process = Process.Start(start);
            // The file must exist before Log is read, because opening a missing file would throw.
            FormFixture.WaitFor(() => File.Exists(Path.Combine(dir, "logs", "ReportManager.log")) && Log.Contains("Менеджер Печати успешно запущен"), "не запущен");
            FormFixture.WaitFor(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port), "порт не слушается");
        }

        /// <summary>Параметры обновления в режиме Auto и "сервер" с более новой версией; журнал обновления</summary>
        private string UpdateLog()
        {
            // The per-user program folder is placed under dir, where the child looks for its data
            // given XDG_DATA_HOME=dir.
            string server = Path.Combine(dir, "server"), job = Path.Combine(dir, "Allabex", "ReportManager");
            Directory.CreateDirectory(server);
            Directory.CreateDirectory(job);
            // Version 99.0 on the server makes the installed version older, so an update check
            // finds a new version.
            File.WriteAllText(Path.Combine(server, "version.txt"), "99.0");
            File.WriteAllText(Path.Combine(job, "update.xml"), "<UpdateParams><Mode>Auto</Mode><Folder>" + server + "</Folder></UpdateParams>");
            return Path.Combine(job, "Update", "update.log");
        }

        private void AssertClosedBy(Action send)
        {
            send();
            // Waits up to 20 seconds; exit code 0 together with the log line marks an orderly
            // close.
            Assert.True(process.WaitForExit(20000), "не закрылся");
            Assert.Equal(0, process.ExitCode);
            Assert.Contains("Менеджер Печати успешно закрыт.", Log);
        }

        [Fact]
        public void StartsWithItsArgumentsListensAndClosesByCommand()
        {
            string template = Path.Combine(dir, "template.txt");
            File.WriteAllText(template, "Шаблон");
            string updateLog = UpdateLog();
            // With /NOUPDATE the update log must not report a new version, which is asserted at
            // the end.
            Start("<WorkDir>" + dir + "/out</WorkDir>", "/NOUPDATE");
            Assert.Equal("RM", FormFixture.Send(port, "@command:CloseApplication"));
            FormFixture.Send(port, String.Format("@task:NameReport=Процесс\nTemplateName={0}\nReportData=<D><T><a>Строка</a></T></D>", template));
            // Output goes to the WorkDir given in the settings.
            FormFixture.WaitFor(() => Directory.Exists(Path.Combine(dir, "out")) && Directory.GetFiles(Path.Combine(dir, "out")).Any(), "нет отчёта в WorkDir");
            AssertClosedBy(() => FormFixture.Send(port, "@task:DoEvent=Close"));
            Assert.False(File.Exists(updateLog) && File.ReadAllText(updateLog).Contains("Доступна новая версия"));
        }

        [Fact]
        public void StartCleansTheCacheChecksForUpdateAndClosesByLegacyCommand()
        {
            string cache = Path.Combine(dir, "cache"), updateLog = UpdateLog();
            Directory.CreateDirectory(cache);
            for (int i = 0; i < 3; i++)
            {
                // Three files of 1000 bytes each, last written 3, 2 and 1 days ago, so 0.bin is
                // the oldest. With a 2000-byte limit the 3000 bytes are over, and removing 0.bin
                // leaves 2000.
                File.WriteAllText(Path.Combine(cache, i + ".bin"), new string('x', 1000));
                File.SetLastWriteTimeUtc(Path.Combine(cache, i + ".bin"), DateTime.UtcNow.AddDays(i - 3));
            }
            Start("<CacheEnabled>true</CacheEnabled><CacheLocalApplicationUsing>false</CacheLocalApplicationUsing><CacheBaseDir>" + cache +
                  "</CacheBaseDir><CacheSizeLimit>2000</CacheSizeLimit>", "");
            FormFixture.WaitFor(() => Directory.GetFiles(cache).Length == 2 && !File.Exists(Path.Combine(cache, "0.bin")), "кэш не очищен");
            // Started without /NOUPDATE, so the check runs against the server folder and logs
            // version 99.0.
            Assert.Contains("Доступна новая версия 99.0", File.ReadAllText(updateLog));
            // A legacy command: "•"-separated fields whose last field asks the program to close.
            AssertClosedBy(() => FormFixture.Send(port, "g•t•m•n•#p•excel•gen•CloseReportManager"));
        }

        [Fact]
        public void ClosesByCommandThroughThePipe()
        {
            Start("<WorkDir>" + dir + "/out</WorkDir>", "/NOUPDATE");
            // Under Mono the pipe is a socket file named with the CoreFxPipe_ prefix in the
            // temporary folder, which TMPDIR makes dir.
            AssertClosedBy(() => FormFixture.SendPipe("@task:DoEvent=Close", Path.Combine(dir, "CoreFxPipe_REPORT_MANAGER_PIPE")));
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited) process.Kill();
            tray.Kill();
        }
    }
}
