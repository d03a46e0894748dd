/*
 * Hosts the program's main window on a background STA thread inside the test process and gives
 * tests ways to drive it. Before the window is created, the static command-line settings point it
 * at a per-run temporary folder and a free loopback port. Tests send commands over TCP or the
 * pipe, read task rows by marshalling onto the UI thread, and poll for up to about 15 seconds. A
 * 100 ms WinForms timer sweeps the open forms: message boxes get Answer and their text goes to
 * Messages, while other dialogs go to OnDialog. One instance is shared by the "form" collection,
 * so each test class resets OnDialog and Answer in its constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Allabex.ReportManager;
using ReportManager;
using Xunit;

namespace ReportManager.Tests
{
    /// <summary>
    /// Главное окно, запущенное в процессе тестов так же, как его запускает программа; клиенты говорят с ним по TCP и каналу.
    /// Окна сообщений закрываются ответом Answer, их тексты собираются в Messages; прочие диалоги получает OnDialog.
    /// </summary>
    public class FormFixture : IDisposable
    {
        /// <summary>
        /// The folder name is unique per run, so repeated runs never share templates, logs or
        /// output.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "rm tests " + Guid.NewGuid().ToString("N"));
        public readonly string Template;
        /// <summary>
        /// Writable because a settings test moves the server to another port and stores it here, so
        /// that later Send calls and Dispose still reach the server.
        /// </summary>
        public int Port = FreePort();
        /// <summary>
        /// Filled by the timer on the UI thread and read by test threads; every access locks the
        /// list itself.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Read once for each message box when the sweep first finds it, so changing it later does
        /// not affect boxes already answered.
        /// </summary>
        public DialogResult Answer = DialogResult.Yes;
        /// <summary>
        /// Queued onto the UI thread once for each visible form, other than the main window, that
        /// has no msgbox_text field.
        /// </summary>
        public Action<Form> OnDialog;
        public frmClientPool Form;
        /// <summary>
        /// Forms already handled. HashSet.Add returns false for a dialog that stays open across
        /// several ticks, so it is not answered or reported twice.
        /// </summary>
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public FormFixture()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Template = Path.Combine(Dir, "template.txt"), "Шаблон отчёта");
            // These statics are set before the form is constructed on the UI thread, so the form
            // sees them at startup; NoUpdate keeps the update check from running.
            CommandLineArgs.IsArgs = true;
            CommandLineArgs.Port = Port;
            CommandLineArgs.NoUpdate = true;
            CommandLineArgs.LogPath = Path.Combine(Dir, "logs");
            CommandLineArgs.ConfigPath = Path.Combine(Dir, "settings.xml");
            DispatcherSettings.Current.WorkDir = Path.Combine(Dir, "out");
            // Set from Load, so the constructor returns only after Form is assigned and the window
            // has loaded.
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() =>
                {
                    Form = new frmClientPool();
                    Form.Load += (s, e) => ready.Set();
                    // A WinForms timer ticks on the UI thread through any message loop, including
                    // the one a modal box runs, so modal dialogs are still found and answered.
                    var timer = new System.Windows.Forms.Timer {Interval = 100};
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    Application.Run(Form);
                });
            // WinForms needs an STA thread; making it a background thread keeps it from holding
            // the test process open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Fails the fixture, and therefore every test in the collection, if the window has not
            // loaded within 30 seconds.
            Assert.True(ready.WaitOne(30000), "форма не загрузилась");
        }

        private void AnswerDialogs()
        {
            // ToList takes a snapshot, so forms that open or close while handlers run do not
            // disturb the enumeration.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (dialog == Form || !dialog.Visible || !seen.Add(dialog)) continue;
                // A form is treated as a message box only if its type has a private instance field
                // named msgbox_text; all other forms go to OnDialog.
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null)
                {
                    // BeginInvoke lets the tick return before the handler runs, so a handler that
                    // clicks buttons or opens nested dialogs does not stall the sweep.
                    if (OnDialog != null) Form.BeginInvoke(OnDialog, dialog);
                    continue;
                }
                lock (Messages) Messages.Add((string) text.GetValue(dialog));
                // The answer is copied now; setting DialogResult on a modal form closes it with
                // that result.
                DialogResult answer = Answer;
                dialog.BeginInvoke((Action) (() => dialog.DialogResult = answer));
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port, which is read and then
        /// released; the port is known to be free only at that moment.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Команда по TCP в Unicode, как её читает AcceptTaskListener; ответ сервера</summary>
        public static string Send(int port, string command)
        {
            // ReceiveTimeout of 20 seconds bounds the wait for the reply.
            using (var client = new TcpClient("127.0.0.1", port) {ReceiveTimeout = 20000})
            {
                NetworkStream stream = client.GetStream();
                // The command goes out as UTF-16 with no terminator; the reply is read as ASCII
                // until the server closes the connection, so the call returns only after that
                // close.
                byte[] bytes = Encoding.Unicode.GetBytes(command);
                stream.Write(bytes, 0, bytes.Length);
                return new StreamReader(stream, Encoding.ASCII).ReadToEnd();
            }
        }

        public string Send(string command)
        {
            return Send(Port, command);
        }

        /// <summary>Команда в канал; под Mono канал с полным путём - это сокет по этому пути</summary>
        public static void SendPipe(string command, string name = "REPORT_MANAGER_PIPE")
        {
            // The server is "." (this machine). Connect waits up to 5 seconds, and nothing is read
            // back after the write.
            using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut))
            {
                pipe.Connect(5000);
                byte[] bytes = Encoding.Unicode.GetBytes(command);
                pipe.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>Команда "@task:" с шаблоном и строками данных (XML DataSet)</summary>
        public string Task(Guid id, string name, string extra = "", string rows = "<T><name>Иванов</name><sum>10</sum></T>")
        {
            // Each key is on its own line after "@task:". A null rows value drops the ReportData
            // line entirely, so the task must get its data elsewhere or go without. An empty rows
            // value still sends an empty NewDataSet. The extra text is appended last, after
            // ReportData.
            return String.Format("@task:TaskID={0}\nNameReport={1}\nTemplateName={2}\n{3}{4}", id, name, Template,
                                 rows == null ? "" : "ReportData=<NewDataSet>" + rows + "</NewDataSet>\n", extra);
        }

        public T OnUi<T>(Func<T> func)
        {
            // Invoke blocks the test thread until func has run on the UI thread, then casts the
            // boxed result.
            return (T) Form.Invoke(func);
        }

        /// <summary>Колонки строки задачи в lvTasks или null</summary>
        public string[] Row(Guid id)
        {
            return OnUi(() =>
                {
                    // Rows are found by their Name, which holds the task id string; only the first
                    // match is used.
                    ListViewItem[] items = Form.lvTasks.Items.Find(id.ToString(), false);
                    return items.Length == 0 ? null : items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
                });
        }

        public string[] WaitRow(Guid id, Func<string[], bool> until)
        {
            string[] row = null;
            // Polls up to 150 times, 100 ms apart (about 15 s), and stops early once the row
            // exists and until holds.
            for (int i = 0; i < 150 && (row == null || !until(row)); i++)
            {
                Thread.Sleep(100);
                row = Row(id);
            }
            // The failure message lists the row's columns joined by " | ", or "нет" when the row
            // never appeared.
            Assert.True(row != null && until(row), "строка задачи: " + (row == null ? "нет" : String.Join(" | ", row)));
            return row;
        }

        public string[] WaitStatus(Guid id, string status)
        {
            // Column 1 of a row holds the status text.
            return WaitRow(id, r => r[1] == status);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Same 15-second budget as WaitRow; only the check after the loop decides pass or
            // fail.
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), what);
        }

        public void WaitMessage(string text)
        {
            // Takes the lock because the UI-thread timer adds to Messages.
            WaitFor(() => { lock (Messages) return Messages.Any(m => m.Contains(text)); }, "нет сообщения: " + text);
        }

        /// <summary>Выделяет (или отмечает) строку задачи и выполняет действие элемента меню или кнопки формы</summary>
        public void Click(Guid id, string control, bool check = false)
        {
            // On the UI thread, only the row named by id is selected, or checked when check is
            // true, and every other row is cleared; Guid.Empty matches no row and clears them all.
            Form.BeginInvoke((Action) (() =>
                {
                    foreach (ListViewItem item in Form.lvTasks.Items)
                    {
                        item.Selected = !check && item.Name == id.ToString();
                        item.Checked = check && item.Name == id.ToString();
                    }
                    Click(control);
                }));
        }

        public void Click(string control)
        {
            // The private field of frmClientPool is found by name and cast to ToolStripItem.
            // PerformClick is queued again, so when this is called from the other overload the
            // click runs after the selection change.
            var item = (ToolStripItem) typeof(frmClientPool).GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            Form.BeginInvoke((Action) item.PerformClick);
        }

        /// <summary>Дожидается обработки окном уже отправленных ему действий</summary>
        public void Settle()
        {
            // Each Invoke returns only after everything queued before it has run. The second
            // Invoke also covers work that the first batch queued, such as the PerformClick queued
            // by Click.
            OnUi(() => 0);
            OnUi(() => 0);
        }

        public void Dispose()
        {
            // Tells the server to close the window, which ends Application.Run on the UI thread.
            Send("@task:DoEvent=Close");
        }
    }

    /// <summary>
    /// Test classes marked [Collection("form")] share one FormFixture and are not run in parallel
    /// with one another.
    /// </summary>
    [CollectionDefinition("form")]
    public class FormCollection : ICollectionFixture<FormFixture>
    {
    }
}
