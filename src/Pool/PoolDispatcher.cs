/*
 * Runs print tasks one at a time, in the order they were queued. Add creates a task in the shared
 * tasks list or refreshes one already there. Execute marks the task Executable and adds it to a
 * blocking queue, and one background thread started by the constructor takes tasks from that queue
 * and calls Run. Run loads data over ODBC when needed, calls the report generator, and moves the
 * task through DataExecute and Execute to Success, ExecutionCancel or Error. Status changes,
 * progress steps and, after StartCheckTask, pings every 500 ms for running tasks are raised as
 * events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Core.Repmaker;
using Allabex.ReportManager.ReportCommon;
using Generator = Allabex.Core.ReportGenerator.ReportGenerator;

namespace Allabex.ReportManager
{
    /// <summary>
    /// Пул задач печати: очередь, расчёт задач по порядку поступления генератором отчётов
    /// </summary>
    public class PoolDispatcher
    {
        /// <summary>
        /// Creating this instance starts the worker thread, so there is a single consumer of the
        /// queue.
        /// </summary>
        public static readonly PoolDispatcher Instance = new PoolDispatcher();

        // форматы, назначаемые принудительно из трея (DispatcherSettings.TaskFormat 1..5)
        private static readonly string[] forcedFormats = {null, "excel", "openoffice", "html", "rdl", "excel2007"};

        /// <summary>
        /// Add, Remove, CheckTask and ReportTask.ChangeStatus all lock on this list, so a status
        /// change and a ping never run at the same time.
        /// </summary>
        public readonly List<ITask> tasks = new List<ITask>();

        /// <summary>
        /// By default a BlockingCollection is backed by a ConcurrentQueue, so Work takes tasks in
        /// the order Execute added them.
        /// </summary>
        private readonly BlockingCollection<ReportTask> queue = new BlockingCollection<ReportTask>();
        private Timer checkTimer;

        public event EventHandler<TaskEvent> ReportStatusChanged;
        public event EventHandler<TaskEvent> ReportProgressChanged;
        public event EventHandler<TaskEvent> ReportPingChanged;

        private PoolDispatcher()
        {
            // CompleteAdding is never called on the private queue, so Work keeps waiting for the
            // life of the process; IsBackground lets the process exit anyway.
            new Thread(Work) {IsBackground = true, Name = "PoolDispatcher"}.Start();
        }

        public ITask Add(TaskTemplate template)
        {
            return Add(template, false);
        }

        /// <summary>
        /// Новая задача или, для UpdateTask = 2, обновление задачи с тем же TaskID
        /// </summary>
        public ITask Add(TaskTemplate template, bool modeForced)
        {
            TaskParams p = template.TaskParams;
            // A template whose guid string did not parse arrives with Guid.Empty and gets a fresh
            // id here.
            if (p.TaskID == Guid.Empty)
                p.TaskID = Guid.NewGuid();
            ReportTask task;
            lock (tasks)
            {
                // Only UpdateTask 2 looks for an existing task; if no task has that id, a new task
                // is created and added as usual.
                task = p.UpdateTask == 2 ? (ReportTask) tasks.FirstOrDefault(t => t.ID == p.TaskID) : null;
                if (task != null)
                    task.Update(template);
                else
                {
                    task = new ReportTask(this, template);
                    tasks.Add(task);
                }
            }
            int format = DispatcherSettings.Current.TaskFormat;
            // The tray setting overrides the template's format unless the caller forced the mode;
            // for example TaskFormat 3 sets "html", while 0 or a value of 6 or more leaves
            // ReportMode as it is.
            if (!modeForced && format > 0 && format < forcedFormats.Length)
                task.ReportMode = forcedFormats[format];
            // A new task is already Executable from its constructor without any event; only
            // UpdateTask 1 raises a status change here.
            if (p.UpdateTask == 1)
                task.ChangeStatus(ReportStatus.ExecutabeSave);
            return task;
        }

        /// <summary>
        /// Ставит задачу в очередь на расчёт
        /// </summary>
        public void Execute(ITask task)
        {
            // The status is set before the task is queued, so the worker thread finds it
            // Executable; an ITask that is not a ReportTask makes the cast throw.
            task.ChangeStatus(ReportStatus.Executable);
            queue.Add((ReportTask) task);
        }

        /// <summary>
        /// Отмена ожидающей или выполняемой задачи
        /// </summary>
        public void Stop(ITask task)
        {
            task.Stop();
            // A task still waiting in the queue will never reach Run, because Work skips cancelled
            // tasks, so it is marked cancelled here. A running task gets ExecutionCancel from
            // Run's catch when the cancellation surfaces, and the token reaches only Generate, not
            // the ODBC stage.
            if (task.Status == ReportStatus.Executable)
            {
                task.ProtocolAppend("Расчёт отчёта отменён.", "");
                task.ChangeStatus(ReportStatus.ExecutionCancel);
            }
        }

        public void Remove(ITask task)
        {
            // Cancelling first makes Work skip the task if it is still queued after it leaves the
            // list.
            task.Stop();
            lock (tasks)
                tasks.Remove(task);
        }

        /// <summary>
        /// Запускает таймер пинга выполняемых задач
        /// </summary>
        public void StartCheckTask()
        {
            // Only the first call creates the timer, which first fires after 500 ms and then every
            // 500 ms.
            if (checkTimer == null)
                checkTimer = new Timer(CheckTask, null, 500, 500);
        }

        private void CheckTask(object state)
        {
            // Runs on a timer thread, and ReportPingChanged handlers are called while the tasks
            // lock is held.
            lock (tasks)
                foreach (ITask task in tasks.Where(t => t.Status == ReportStatus.Execute || t.Status == ReportStatus.DataExecute))
                    Raise(ReportPingChanged, task);
        }

        internal void OnReportStatusChanged(ITask task)
        {
            Raise(ReportStatusChanged, task);
        }

        private void Raise(EventHandler<TaskEvent> handler, ITask task)
        {
            // The handler arrives as an argument, so an unsubscribe after this check cannot turn
            // it into null.
            if (handler != null)
                handler(this, new TaskEvent(task));
        }

        private void Work()
        {
            foreach (ReportTask task in queue.GetConsumingEnumerable())
            {
                // Skips tasks that were stopped, removed or re-queued; for example, a task that
                // was executed twice is already Success when its second queue entry is taken, so
                // it does not run again.
                if (task.Status == ReportStatus.Executable && !task.Cancel.IsCancellationRequested)
                    Run(task);
            }
        }

        /// <summary>
        /// Расчёт задачи: данные по запросам ODBC, если их нет, затем генерация отчёта
        /// </summary>
        private void Run(ReportTask task)
        {
            TaskParams p = task.TaskParams;
            try
            {
                // When data was supplied with the template, no query runs, including the settings
                // and template queries.
                if (p.ReportData == null && !String.IsNullOrEmpty(task.ReportDataQuery))
                {
                    task.ChangeStatus(ReportStatus.DataExecute);
                    using (var connection = new OdbcConnection(task.ConnectionString))
                    {
                        connection.Open();
                        p.ReportData = Fill(connection, task.ReportDataQuery);
                        if (!String.IsNullOrEmpty(task.UserSettingsQuery))
                            p.ReportNastr = Fill(connection, task.UserSettingsQuery);
                        if (!String.IsNullOrEmpty(task.ReportTemplateQuery))
                            p.ReportTemplate = Fill(connection, task.ReportTemplateQuery);
                    }
                }
                task.ChangeStatus(ReportStatus.Execute);
                // A new generator is created for each run, so a change to UseOldRepmaker takes
                // effect from the next task.
                var generator = new Generator {OldRepmaker = DispatcherSettings.Current.UseOldRepmaker};
                generator.ProgressChanged += delegate(string stage, double percent)
                    {
                        // The stage name must match a ReportTaskPingEnum member, or Enum.Parse
                        // throws ArgumentException.
                        task.PingTask = (ReportTaskPingEnum) Enum.Parse(typeof(ReportTaskPingEnum), stage);
                        task.Progress = percent;
                        Raise(ReportProgressChanged, task);
                    };
                // The same BatchReportDir check makes ReportTask.TaskType report Batch.
                string dir = String.IsNullOrEmpty(p.BatchReportDir) ? DispatcherSettings.Current.WorkDirPath : p.BatchReportDir;
                List<string> files = generator.Generate(task.NameReport, p.TemplateName, p.ReportTemplate, p.ReportNastr,
                                                        p.ReportData, task.ReportMode, dir, task.Cancel.Token);
                RepmakerEnum.ErrorCode code;
                // A first entry "#X" whose X names an ErrorCode member is an error marker: the
                // code is stored, and the message is looked up by the full string including '#'.
                // The task still ends as Success with the marker as its Path. An empty list throws
                // here, which ends in Error.
                if (files[0].StartsWith("#") && Enum.TryParse(files[0].Substring(1), out code))
                {
                    p.ErrorCode = code;
                    task.ProtocolAppend(RepmakerEnum.errMessage[files[0]], "");
                }
                task.Path = files;
                task.ChangeStatus(ReportStatus.Success);
            }
            catch (OperationCanceledException)
            {
                task.ProtocolAppend("Расчёт отчёта отменён.", "");
                task.ChangeStatus(ReportStatus.ExecutionCancel);
            }
            catch (Exception e)
            {
                // Only the exception message goes into the protocol.
                task.ProtocolAppend("Ошибка расчёта отчёта:", e.Message);
                task.ChangeStatus(ReportStatus.Error);
            }
        }

        private static DataSet Fill(OdbcConnection connection, string query)
        {
            var data = new DataSet();
            // The adapter runs on the connection that Run already opened and left open, so all
            // queries share one connection.
            using (var adapter = new OdbcDataAdapter(query, connection))
                adapter.Fill(data);
            return data;
        }
    }
}
