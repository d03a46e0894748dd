/*
 * Checks the rules behind tasks: command parsing and base64 deserialization, error markers for
 * missing or damaged templates and empty data, and client version comparison. It also covers the
 * exit question, the order of ping and status events, intake errors, and the Russian plural
 * wording of counts. Some tests go through the shared window over TCP, waiting on list rows or
 * collected messages. Others call private form methods by reflection, swapping lvTasks on the UI
 * thread and restoring it. The constructor sets message boxes to be answered OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Allabex.Core.Repmaker;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.ReportManager;
using Allabex.ReportManager.ReportCommon;
using Xunit;

namespace ReportManager.Tests
{
    /// <summary>
    /// Правила, ветви и ошибки, на которых стоят задачи
    /// </summary>
    [Collection("form")]
    public class RuleTests
    {
        private readonly FormFixture f;

        public RuleTests(FormFixture fixture)
        {
            f = fixture;
            f.OnDialog = null;
            f.Answer = DialogResult.OK;
        }

        [Fact]
        public void CommandTextAndDeserializableKeepEveryMemberAndDataSet()
        {
            // One table with a single value holding a backslash and a newline, written together
            // with its schema.
            var data = new DataSet();
            data.Tables.Add("Строки").Columns.Add("name");
            data.Tables[0].Rows.Add("a\\b\nc");
            var xml = new StringWriter();
            data.WriteXml(xml, XmlWriteMode.WriteSchema);
            Guid id = Guid.NewGuid();
            // Multi-line values are escaped onto one line. Backslashes are doubled first, CR is
            // dropped, and LF becomes "\n", so "a\b\nc" can round-trip. Doubling backslashes after
            // adding "\n" would corrupt the escapes.
            string inner = String.Format("TaskID={0}\nNameReport=Отчёт\nReportDataQuery=select 1\\nfrom t\nVbaModules=a.bas;b.bas\n" +
                                         "EditableReport=1\nUpdateTask=2\nModeForced=true\nErrorCode=DATA_EMPTY\nReportData={1}",
                                         id, xml.ToString().Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n"));
            // The inner command travels as base64 of its UTF-8 bytes in SerializableData,
            // alongside DoEvent=DeSerializable.
            var outer = new TaskCommands("DoEvent=DeSerializable\nSerializableData=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(inner)));
            TaskCommands comm = outer.Deserializable(outer.SerializableData);
            // The expected values show that "\n" in the query becomes a newline, VbaModules splits
            // on ";", EditableReport "1" and ModeForced "true" both give true, and ErrorCode is
            // parsed by its name.
            Assert.Equal(new object[] {id, "Отчёт", "select 1\nfrom t", "b.bas", true, 2, true, RepmakerEnum.ErrorCode.DATA_EMPTY, "a\\b\nc"},
                         new object[] {comm.TaskParams.TaskID, comm.NameReport, comm.ReportDataQuery, comm.VbaModules[1], comm.EditableReport,
                                       comm.TaskParams.UpdateTask, comm.TaskParams.ModeForced, comm.TaskParams.ErrorCode,
                                       comm.TaskParams.ReportData.Tables["Строки"].Rows[0]["name"]});
        }

        [Fact]
        public void SharpMarkersShowTheirMessages()
        {
            string empty = Path.Combine(f.Dir, "пустой.txt");
            // A file holding one space exists but is not a usable template, which gives "Шаблон
            // поврежден". Appending "1" to its path gives a missing file, which gives "Шаблон
            // отсутствует.".
            File.WriteAllText(empty, " ");
            Guid notFound = Guid.NewGuid(), damaged = Guid.NewGuid(), noData = Guid.NewGuid();
            f.Send(f.Task(notFound, "Нет шаблона", "TemplateName=" + empty + "1"));
            f.Send(f.Task(damaged, "Повреждён", "TemplateName=" + empty));
            // Empty rows still send an empty NewDataSet, which gives the no-data marker and the
            // DATA_EMPTY error code.
            f.Send(f.Task(noData, "Пусто", "", ""));
            Assert.Equal("Шаблон отсутствует.", f.WaitStatus(notFound, "Ошибка")[3]);
            Assert.Equal("Шаблон поврежден", f.WaitStatus(damaged, "Ошибка")[3]);
            Assert.Equal("• Нет данных для печати", f.WaitRow(noData, r => r[3].StartsWith("•"))[3]);
            Assert.Equal(RepmakerEnum.ErrorCode.DATA_EMPTY, PoolDispatcher.Instance.tasks.Single(t => t.ID == noData).TaskParams.ErrorCode);
        }

        [Fact]
        public void NewerClientVersionIsNotedInTheProtocol()
        {
            Guid older = Guid.NewGuid(), newer = Guid.NewGuid();
            f.Send(f.Task(older, "Старый клиент", "RMVersion=2.0.99"));
            // установлена 2.1.0.0: у новой версии частей больше, первые равны
            f.Send(f.Task(newer, "Новый клиент", "RMVersion=2.1.0.0.1"));
            f.WaitStatus(newer, "Завершен");
            // Sorting on the boolean puts the older client (false) first and the newer one second.
            var tasks = PoolDispatcher.Instance.tasks.Where(t => t.ID == older || t.ID == newer).OrderBy(t => t.ID == newer).ToList();
            Assert.Equal(new[] {false, true}, tasks.Select(t => t.Protocol.ToString().Contains("Версия установленного Менеджера Печати устарела")));
            Assert.True(tasks[1].NeedNewVersion);
        }

        [Fact]
        public void CancelAtTheExitQuestionKeepsTheProgramAndItsTasks()
        {
            Guid id = Guid.NewGuid();
            f.Send(f.Task(id, "До выхода"));
            f.WaitStatus(id, "Завершен");
            // The leftover file in the work folder leads to the question about deleting documents
            // on exit. Answering Cancel must leave isClosing false and the finished task's
            // ErrorCode unchanged.
            File.WriteAllText(Path.Combine(DispatcherSettings.Current.WorkDirPath, "прежний.htm"), "");
            f.Answer = DialogResult.Cancel;
            f.Click("tbtnExit");
            f.WaitMessage("Вы хотите их удалить прежде чем закрыть программу?");
            // Lets the queued answer and its effects run before the state is read.
            f.Settle();
            Assert.Equal(RepmakerEnum.ErrorCode.NoError, PoolDispatcher.Instance.tasks.Single(t => t.ID == id).TaskParams.ErrorCode);
            Assert.False((bool) typeof(frmClientPool).GetField("isClosing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Form));
        }

        [Fact]
        public void NoPingOfATaskAfterItsFinalStatus()
        {
            Guid id = Guid.NewGuid();
            var events = new List<ReportStatus?>();
            // Reads under the lock because the status handler writes from the dispatcher's thread.
            Func<bool> finished = () => { lock (events) return events.Contains(ReportStatus.Success); };
            EventHandler<TaskEvent> status = (s, e) =>
                {
                    if (e.Task.ID != id) return;
                    lock (events) events.Add(e.Task.Status);
                    // задача дольше такта таймера пинга в расчёте
                    if (e.Task.Status == ReportStatus.Execute) Thread.Sleep(700);
                };
            // пинг, пойманный до конечного статуса, доходит после него, если смена статуса его не ждёт;
            // ждёт только первый пинг, чтобы пинги не держали блокировку пула друг за другом
            int pinged = 0;
            EventHandler<TaskEvent> ping = (s, e) =>
                {
                    if (e.Task.ID != id) return;
                    // Interlocked.Exchange lets exactly one ping handler wait up to 1.5 s for
                    // Success; later pings record at once.
                    if (Interlocked.Exchange(ref pinged, 1) == 0) SpinWait.SpinUntil(finished, 1500);
                    lock (events) events.Add(null);
                };
            PoolDispatcher.Instance.ReportStatusChanged += status;
            PoolDispatcher.Instance.ReportPingChanged += ping;
            try
            {
                f.Send(f.Task(id, "Пинг"));
                FormFixture.WaitFor(finished, "не завершена");
                // Gives late pings 200 ms to arrive before the handlers are removed.
                Thread.Sleep(200);
            }
            finally
            {
                PoolDispatcher.Instance.ReportStatusChanged -= status;
                PoolDispatcher.Instance.ReportPingChanged -= ping;
            }
            // The last recorded event must be the Success status, not a null that marks a ping.
            lock (events) Assert.Equal(ReportStatus.Success, events.Last());
        }

        [Fact]
        public void IntakeErrorsAreToldToTheUser()
        {
            // Blank input, too few "•" fields, and seven fields naming a missing settings file;
            // each must produce its own message.
            f.Send("   ");
            f.Send("a•b");
            f.Send(String.Join("•", Guid.NewGuid().ToString(), "t", "m", "n", Path.Combine(f.Dir, "нет.dbf"), "excel", "g"));
            f.WaitMessage("Ошибка постановки отчета в очередь, не заданы параметры отчета.");
            f.WaitMessage("Не верное количество параметров для запуска задачи печати менеджеру отчётов.");
            f.WaitMessage("Не найден файл настроек отчета");
        }

        [Fact]
        public void DocumentCountWording()
        {
            // GetEndWords returns the noun alone for 1, and for other counts the number with its
            // plural form. 3 and 22 take "документа", while 5, 11 and 25 take "документов". 21
            // takes "документ", although 11 does not.
            MethodInfo words = typeof(frmClientPool).GetMethod("GetEndWords", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(new[] {"документ", "3 документа", "5 документов", "11 документов", "21 документ", "22 документа", "25 документов"},
                         new[] {1, 3, 5, 11, 21, 22, 25}.Select(n => (string) words.Invoke(f.Form, new object[] {n})));
        }

        [Fact]
        public void QueueCountWording()
        {
            // Each count gets a fresh ListView of n rows whose column 5 reads "Не закончен.".
            // Everything runs inside OnUi, and finally puts the real list back.
            MethodInfo count = typeof(frmClientPool).GetMethod("GetCountExecutableTasks", BindingFlags.NonPublic | BindingFlags.Instance);
            string[] texts = f.OnUi(() =>
                {
                    ListView list = f.Form.lvTasks;
                    try
                    {
                        return new[] {1, 3, 5, 11, 12, 21, 22}.Select(n =>
                            {
                                f.Form.lvTasks = new ListView();
                                for (int i = 0; i < n; i++)
                                    f.Form.lvTasks.Items.Add(new ListViewItem(new[] {"", "", "", "", "", "Не закончен."}));
                                return (string) count.Invoke(f.Form, null);
                            }).ToArray();
                    }
                    finally
                    {
                        f.Form.lvTasks = list;
                    }
                });
            // The count is shown in brackets. 12 takes "задач" like the other teens, and 22 takes
            // "задачи".
            Assert.Equal(new[] {"[1] задача", "[3] задачи", "[5] задач", "[11] задач", "[12] задач", "[21] задача", "[22] задачи"}, texts);
        }
    }
}
