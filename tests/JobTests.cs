/*
 * Drives one task or one user action per test through the shared main window. Tasks are submitted
 * over TCP or the pipe with FormFixture.Task, then the list row is polled until its status column
 * shows the expected result, and other columns are checked as each test needs. Menu and toolbar
 * actions are performed by private field name, and the dialogs they open are answered through
 * Answer and OnDialog. Viewer and editor launches are confirmed by scanning the /proc command
 * lines, which needs a Linux-style /proc. Tests that change dispatcher settings or the registry
 * restore them in finally blocks.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Allabex.Core.Functions;
using Allabex.ReportManager;
using Allabex.ReportManager.ReportCommon;
using Microsoft.Win32;
using Xunit;

namespace ReportManager.Tests
{
    /// <summary>
    /// Одна задача пользователя или клиента на тест, через главное окно
    /// </summary>
    [Collection("form")]
    public class JobTests
    {
        private readonly FormFixture f;

        public JobTests(FormFixture fixture)
        {
            f = fixture;
            // Clears a handler a previous test may have left; Yes answers confirmation boxes such
            // as the delete question.
            f.OnDialog = null;
            f.Answer = DialogResult.Yes;
        }

        private string[] Finished(string name, string extra = "", string rows = "<T><name>Иванов</name><sum>10</sum></T>")
        {
            // Each call makes a new id, submits the task over TCP and waits for the finished
            // status "Завершен", returning that row.
            Guid id = Guid.NewGuid();
            f.Send(f.Task(id, name, extra, rows));
            return f.WaitStatus(id, "Завершен");
        }

        private static Guid Id(string[] row, FormFixture f)
        {
            // Maps a row back to its id: it takes the last item whose first column equals the
            // row's name and parses its Name, so the most recently added row wins when names
            // repeat.
            return f.OnUi(() => new Guid(f.Form.lvTasks.Items.Cast<ListViewItem>().Last(i => i.Text == row[0]).Name));
        }

        /// <summary>Процесс редактора отчётов (стаба), запущенный с этими аргументами; он закрывается</summary>
        private static void AssertEditorStarted(string exe, string args)
        {
            // Waits until some process command line contains both exe and args, then kills every
            // process whose line contains exe, so a later check starts with none running.
            FormFixture.WaitFor(() => Directory.GetDirectories("/proc").Any(d => CommandLine(d).Contains(exe) && CommandLine(d).Contains(args)),
                                "не запущен " + exe + " " + args);
            foreach (string dir in Directory.GetDirectories("/proc").Where(d => CommandLine(d).Contains(exe)))
                Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
        }

        private static string CommandLine(string procDir)
        {
            try
            {
                // cmdline separates arguments with NUL bytes; turning them into spaces lets a
                // match span several arguments, such as "file /edit /cs:DSN=test".
                return File.ReadAllText(Path.Combine(procDir, "cmdline")).Replace('\0', ' ');
            }
            catch (Exception)
            {
                // A process can exit between the directory listing and the read; an empty line
                // then simply matches nothing.
                return "";
            }
        }

        [Fact]
        public void TcpTaskWithDataIsFinishedWithItsFile()
        {
            // The second data row's values must reach the output, showing that every row is
            // rendered; the default format shows as "Excel 2003" with a .xls file.
            string[] row = Finished("Продажи", "", "<T><name>Иванов</name><sum>10</sum></T><T><name>Петров</name><sum>20</sum></T>");
            Assert.Equal("Excel 2003", row[2]);
            string text = File.ReadAllText(row[3]);
            Assert.True(row[3].EndsWith(".xls") && text.Contains("Шаблон отчёта") && text.Contains("Петров") && text.Contains("20"), text);
        }

        [Fact]
        public void PipeTaskIsFinished()
        {
            Guid id = Guid.NewGuid();
            FormFixture.SendPipe(f.Task(id, "Канал"));
            Assert.Contains("Иванов", File.ReadAllText(f.WaitStatus(id, "Завершен")[3]));
        }

        [Fact]
        public void CommandCloseApplicationIsAnsweredRM()
        {
            Assert.Equal("RM", f.Send("@command:CloseApplication"));
        }

        [Fact]
        public void LegacyCommandWithSharpSettingsMakesATask()
        {
            Guid id = Guid.NewGuid();
            // A legacy command: fields joined by "•" with the id first and the template second.
            // The fourth field becomes the row name and the sixth the format column. Without data,
            // column 3 shows the no-data marker.
            f.Send(String.Join("•", id.ToString(), f.Template, "print", "Старый", "#settings", "OpenOffice", "new"));
            string[] row = f.WaitRow(id, r => r[3] == "• Нет данных для печати");
            Assert.Equal("Старый", row[0]);
            Assert.Equal("OpenOffice", row[2]);
        }

        [Fact]
        public void OdbcQueryGivesTheRows()
        {
            // The table is created through ODBC, and the task sends no ReportData (rows null), so
            // its rows can only come from ReportDataQuery.
            string db = Path.Combine(f.Dir, "sales.db"), cs = "Driver=SQLite3;Database=" + db;
            using (var connection = new OdbcConnection(cs))
            {
                connection.Open();
                new OdbcCommand("create table sales(name text, sum int); insert into sales values('Сидоров', 30);", connection).ExecuteNonQuery();
            }
            Guid id = Guid.NewGuid();
            f.Send(f.Task(id, "ODBC", "ConnectionString=" + cs + "\nReportDataQuery=select name, sum from sales", null));
            Assert.Contains("Сидоров", File.ReadAllText(f.WaitStatus(id, "Завершен")[3]));
        }

        [Fact]
        public void ForcedFormatFromTrayYieldsToModeForced()
        {
            // The tray item toggles the forced format: the first click sets TaskFormat to 3, and
            // the click in finally returns it to 0, so later tests keep their own formats.
            f.Click("tsmFormat_HTML");
            FormFixture.WaitFor(() => DispatcherSettings.Current.TaskFormat == 3, "формат не назначен");
            try
            {
                string[] forced = Finished("Принудительно");
                // ModeForced=1 makes the task keep its own ReportMode, Excel 2007 here, over the
                // format forced from the tray.
                string[] own = Finished("Свой", "ReportMode=excel2007\nModeForced=1");
                Assert.Equal(new[] {"HTML", ".htm", "Excel 2007", ".xlsx"},
                             new[] {forced[2], Path.GetExtension(forced[3]), own[2], Path.GetExtension(own[3])});
            }
            finally
            {
                f.Click("tsmFormat_HTML");
                FormFixture.WaitFor(() => DispatcherSettings.Current.TaskFormat == 0, "формат не снят");
            }
        }

        [Fact]
        public void RegisteredTaskRunsOnItsUpdate()
        {
            Guid id = Guid.NewGuid();
            // UpdateTask=1 with no data registers the task, which then waits until the same id
            // arrives again with UpdateTask=2 and data.
            f.Send(f.Task(id, "Регистрация", "UpdateTask=1", null));
            f.WaitRow(id, r => r[3] == "Генерация отчета... Ожидание...");
            // After half a second the row must still show the waiting text, so registration alone
            // does not run the task.
            Thread.Sleep(500);
            Assert.Equal("Генерация отчета... Ожидание...", f.Row(id)[3]);
            f.Send(f.Task(id, "Регистрация", "UpdateTask=2"));
            f.WaitStatus(id, "Завершен");
            // The update reuses the registered task: the dispatcher list and the list view each
            // hold exactly one entry for the id.
            Assert.Single(PoolDispatcher.Instance.tasks, t => t.ID == id);
            Assert.Single(f.OnUi(() => f.Form.lvTasks.Items.Find(id.ToString(), false)));
        }

        [Fact]
        public void CancelStopsARunningTask()
        {
            Guid id = Guid.NewGuid();
            var entered = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            // The handler blocks the worker that reports progress, so the task is still running
            // when Cancel is clicked. The 10-second cap keeps a failed test from holding the
            // worker forever.
            EventHandler<TaskEvent> block = (s, e) =>
                {
                    if (e.Task.ID != id) return;
                    entered.Set();
                    release.WaitOne(10000);
                };
            PoolDispatcher.Instance.ReportProgressChanged += block;
            try
            {
                f.Send(f.Task(id, "Отмена"));
                Assert.True(entered.WaitOne(10000));
                f.Click(id, "mnuItemCancelReport");
                // Settle makes sure the queued cancel has run on the UI thread before finally
                // releases the blocked worker.
                f.Settle();
            }
            finally
            {
                release.Set();
                PoolDispatcher.Instance.ReportProgressChanged -= block;
            }
            Assert.Equal("см. протокол", f.WaitStatus(id, "Отменен")[3]);
        }

        [Fact]
        public void DeleteRemovesTheTaskAndItsFile()
        {
            string[] row = Finished("Удаление");
            Guid id = Id(row, f);
            // With check set to true the delete acts on the checked row; Answer Yes confirms the
            // question whose text is awaited next.
            f.Click(id, "tbtnDeleteTask", true);
            f.WaitMessage("Вы действительно хотите удалить документ");
            // Both the list row and the output file must be gone.
            FormFixture.WaitFor(() => f.Row(id) == null && !File.Exists(row[3]), "задача или файл не удалены");
            Assert.DoesNotContain(PoolDispatcher.Instance.tasks, t => t.ID == id);
        }

        [Fact]
        public void OpenLaunchesTheReportViewerOrEditor()
        {
            string[] row = Finished("Просмотр");
            f.Click(Id(row, f), "mnuItemOpenEditor");
            AssertEditorStarted("ReportView.exe", row[3]);
            // EditableReport=1 with a connection string opens the editor with "/edit /cs:" and
            // that string, not the viewer.
            row = Finished("Правка", "EditableReport=1\nConnectionString=DSN=test");
            f.Click(Id(row, f), "mnuItemOpenEditor");
            AssertEditorStarted("ReportEdit.exe", row[3] + " /edit /cs:DSN=test");
        }

        [Fact]
        public void BatchTaskWritesIntoItsFolderAndOpensIt()
        {
            string batch = Path.Combine(f.Dir, "пакет");
            string[] row = Finished("Пакет", "BatchReportDir=" + batch);
            // The output lands directly in BatchReportDir, and column 6 of the row reads "Batch".
            Assert.Equal(new[] {batch, "Batch"}, new[] {Path.GetDirectoryName(row[3]), row[6]});
            f.Click(Id(row, f), "mnuItemOpenReport");
            // Opening a batch report shows a message box ending with the folder path; the fixture
            // records and answers it.
            f.WaitMessage("Вы можете попытаться самостоятельно её открыть:\r\n" + batch);
        }

        [Fact]
        public void InvertAndUnselectMarkTheList()
        {
            Finished("Отметка");
            Func<int[]> marks = () => f.OnUi(() => new[] {f.Form.lvTasks.Items.Count, f.Form.lvTasks.CheckedItems.Count});
            // Guid.Empty leaves no row selected or checked before the button runs. "Select" must
            // check every row and "Unselect" must clear all checks.
            f.Click(Guid.Empty, "tbtnSelectTask");
            f.Settle();
            Assert.Equal(marks()[0], marks()[1]);
            f.Click(Guid.Empty, "tbtnUnselectTask");
            f.Settle();
            Assert.Equal(0, marks()[1]);
        }

        [Fact]
        public void ReportOfSeveralFilesOpensOneFromTheList()
        {
            // Two differently named tables, A and B, give two documents, and column 3 reports the
            // count.
            string[] row = Finished("Несколько", "", "<A><x>1</x></A><B><y>2</y></B>");
            Assert.Equal("Отчёт состоит из 2 документов.", row[3]);
            // Any message box in this flow gets No, and the file-list dialog has its Open button
            // pressed by OnDialog.
            f.Answer = DialogResult.No;
            f.OnDialog = d =>
                {
                    if (d is frmFileList) ((Button) d.Controls.Find("btnOpen", true)[0]).PerformClick();
                };
            f.Click(Id(row, f), "mnuItemOpenEditor");
            // The viewer must open one of the report's files, whose path contains the report name
            // followed by an underscore.
            AssertEditorStarted("ReportView.exe", "Несколько_");
            // The file list stays open after Open, so it is closed here on the UI thread to leave
            // no dialog for later tests.
            f.OnUi(() => { Application.OpenForms.OfType<frmFileList>().Single().Close(); return 0; });
        }

        [Fact]
        public void ProtocolOfAFailedTaskIsShown()
        {
            f.Click(Guid.Empty, "tbtnProtocol");
            f.WaitMessage("Для просмотра протокола выберите отчёт.");
            Guid id = Guid.NewGuid();
            // The extra TemplateName line points at a missing file, so the task ends with the
            // error status "Ошибка".
            f.Send(f.Task(id, "Без шаблона", "TemplateName=" + Path.Combine(f.Dir, "нет.txt")));
            Assert.Equal("Шаблон отсутствует.", f.WaitStatus(id, "Ошибка")[3]);
            string text = null;
            // Captures the protocol text when frmProtocolView opens; any other dialog leaves text
            // unchanged.
            f.OnDialog = d => text = d is frmProtocolView ? d.Controls.Find("txtProtocol", true)[0].Text : text;
            f.Click(id, "mnuItemOpenReport");
            FormFixture.WaitFor(() => text != null, "протокол не открыт");
            Assert.Contains("Шаблон отчёта не найден.", text);
        }

        [Fact]
        public void SettingsChangeThePortAndWorkDir()
        {
            // Folds a free port into 17000–17999, below the 18999 limit in the warning. For
            // example, 53412 gives 412 + 17000 = 17412. The result is not itself checked to be
            // free.
            int port = FormFixture.FreePort() % 1000 + 17000;
            string workDir = DispatcherSettings.Current.WorkDir;
            // The registry PORT value is remembered for restoring in finally; it is null when the
            // value is absent.
            string registryPort = Functions.ReadRegisrty("PORT"), afterWarning = null;
            f.OnDialog = d =>
                {
                    if (!(d is frmSettings)) return;
                    var ok = (Button) d.Controls.Find("btnOK", true)[0];
                    // порт, который сервер не слушает, не принимается
                    d.Controls.Find("txtPort", true)[0].Text = "19000";
                    // The first OK, with 19000, must be rejected: reading PORT right afterwards
                    // must still give the old value, which is checked through afterWarning.
                    ok.PerformClick();
                    afterWarning = Functions.ReadRegisrty("PORT");
                    d.Controls.Find("txtPort", true)[0].Text = port.ToString();
                    d.Controls.Find("txtWorkDir", true)[0].Text = workDir + "2";
                    ok.PerformClick();
                };
            try
            {
                f.Click("tbtnPreferences");
                // The server has moved once the new port answers CloseApplication with "RM"; a
                // SocketException while it is not yet listening counts as not ready.
                FormFixture.WaitFor(() => { try { return FormFixture.Send(port, "@command:CloseApplication") == "RM"; } catch (SocketException) { return false; } }, "новый порт не слушается");
                // Stores the new port in the shared fixture, so later tests and Dispose reach the
                // server there.
                f.Port = port;
            }
            finally
            {
                // порт в реестре пользователя - как был до теста
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Allabex\\ReportManager"))
                    if (registryPort == null) key.DeleteValue("PORT", false); else key.SetValue("PORT", registryPort);
                // Restores WorkDir only in memory; the saved config file keeps the new value,
                // which is asserted below.
                DispatcherSettings.Current.WorkDir = workDir;
            }
            f.WaitMessage("Порт должен быть числом от 1 до 18999.");
            Assert.Equal(registryPort, afterWarning);
            Assert.Contains("<WorkDir>" + workDir + "2</WorkDir>", File.ReadAllText(CommandLineArgs.ConfigPath));
        }

        [Fact]
        public void LetterGoesWithProtocolsAndLog()
        {
            string[] row = Finished("Letter");
            // A one-shot SMTP listener on a system-chosen loopback port, whose address is written
            // into the dispatcher settings.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            DispatcherSettings.Current.SmtpServer = "127.0.0.1";
            DispatcherSettings.Current.SmtpPort = ((IPEndPoint) smtp.LocalEndpoint).Port;
            string letter = null;
            // A background thread, so a session that never arrives cannot keep the test process
            // alive.
            new Thread(() => letter = Smtp(smtp)) {IsBackground = true}.Start();
            f.OnDialog = d =>
                {
                    if (!(d is FormSendMail)) return;
                    var send = (Button) d.Controls.Find("btnSend", true)[0];
                    // The first send has no recipient and must raise the warning; the second, with
                    // both addresses filled in, must go through.
                    d.Controls.Find("txtTo", true)[0].Text = "";
                    send.PerformClick();
                    d.Controls.Find("txtTo", true)[0].Text = "dev@localhost";
                    d.Controls.Find("txtFrom", true)[0].Text = "user@localhost";
                    send.PerformClick();
                };
            f.Click(Id(row, f), "tbtnMail");
            f.WaitMessage("Письмо отправлено.");
            f.WaitMessage("Укажите адрес получателя.");
            // The letter body must name the task's protocol file and the program log, which shows
            // both were attached.
            Assert.True(letter.Contains("Letter.txt") && letter.Contains("ReportManager.log"), letter);
        }

        /// <summary>Один сеанс SMTP; текст письма</summary>
        private static string Smtp(TcpListener listener)
        {
            // Accepts one connection and greets with 220. DATA gets 354 and its lines are
            // collected up to ".". QUIT gets 221 and ends the session, and every other line gets
            // 250.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) {AutoFlush = true, NewLine = "\r\n"};
                var data = new StringBuilder();
                writer.WriteLine("220 localhost");
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go");
                        while ((line = reader.ReadLine()) != ".") data.AppendLine(line);
                    }
                    // After a DATA block, line holds ".", so the 250 sent here acknowledges the
                    // message.
                    writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    if (line.StartsWith("QUIT")) break;
                }
                return data.ToString();
            }
        }

        [Fact]
        public void AboutAndDebugViewOpen()
        {
            string[] row = Finished("Отладка");
            var titles = new System.Collections.Generic.List<string>();
            f.OnDialog = d =>
                {
                    // Records each dialog's type name and closes it at once; the wait below needs
                    // both the About and debug-tasks forms.
                    titles.Add(d.GetType().Name);
                    d.Close();
                };
            f.Click("tbtnAbout");
            f.Click(Id(row, f), "tbtnViewer"); // выделение строки; кнопка просмотра ничего не делает
            // The key handler is called directly through reflection on the UI thread with
            // Ctrl+Shift+F12, which opens the debug task view.
            f.Form.BeginInvoke((Action) (() => typeof(frmClientPool).GetMethod("lvTasks_KeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                                                                     .Invoke(f.Form, new object[] {f.Form.lvTasks, new KeyEventArgs(Keys.F12 | Keys.Shift | Keys.Control)})));
            FormFixture.WaitFor(() => titles.Contains("AboutView") && titles.Contains("frmDebugTasks"), String.Join(",", titles));
        }
    }
}
