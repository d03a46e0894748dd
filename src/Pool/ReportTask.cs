/*
 * Implements ITask on top of a TaskCommands object taken from a template. Most read-only
 * properties pass straight through to those commands or their TaskParams, while ReportMode and
 * ReportDataQuery are copied and can then be changed per task. Status changes go through
 * ChangeStatus, which takes the pool's tasks lock and notifies the pool. Stop cancels a token that
 * PoolDispatcher checks before running the task and also passes to the generator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Core.Repmaker;
using Allabex.ReportManager.ReportCommon;

namespace Allabex.ReportManager
{
    /// <summary>
    /// Задача печати, созданная пулом из шаблона задачи
    /// </summary>
    internal class ReportTask : ITask
    {
        private readonly PoolDispatcher pool;
        /// <summary>
        /// Replaced by Update, so ID, NameReport, TaskParams and the other pass-through properties
        /// always reflect the latest template.
        /// </summary>
        private TaskCommands commands;

        /// <summary>
        /// Never replaced, even by Update, so once a task is stopped, Work skips it on any later
        /// Execute.
        /// </summary>
        internal CancellationTokenSource Cancel = new CancellationTokenSource();

        public ReportTask(PoolDispatcher pool, TaskTemplate template)
        {
            this.pool = pool;
            Update(template);
            Protocol = new StringBuilder();
            StartTime = DateTime.Now;
            // Set directly rather than through ChangeStatus, so creating a task raises no status
            // event.
            Status = ReportStatus.Executable;
        }

        /// <summary>
        /// Задача получает параметры нового шаблона
        /// </summary>
        public void Update(TaskTemplate template)
        {
            // Overwrites ReportMode and ReportDataQuery with the template's values; Add then
            // applies the forced tray format again. Status, Protocol, StartTime, Path and Cancel
            // keep their values.
            commands = template.Commands;
            ReportMode = commands.ReportMode;
            ReportDataQuery = commands.ReportDataQuery;
        }

        public Guid ID
        {
            get { return TaskParams.TaskID; }
        }

        public string NameReport
        {
            get { return commands.NameReport; }
        }

        public ReportStatus Status { get; private set; }
        public string ReportMode { get; set; }
        public List<string> Path { get; set; }
        public StringBuilder Protocol { get; private set; }

        public void ProtocolAppend(string title, string text)
        {
            // The worker thread and callers of Stop can append at the same time; the lock keeps a
            // title and its text together.
            lock (Protocol)
            {
                // {0:G} gives the short date and long time in the current culture.
                Protocol.AppendLine(String.Format("{0:G} {1}", DateTime.Now, title));
                if (!String.IsNullOrEmpty(text))
                    Protocol.AppendLine(text);
            }
        }

        public void ChangeStatus(ReportStatus status)
        {
            // под замком пула, под которым таймер шлёт пинги: после конечного статуса пинга задачи не будет
            lock (pool.tasks)
            {
                // ReportStatusChanged handlers run on the thread that changes the status, while
                // the pool's lock is held.
                Status = status;
                pool.OnReportStatusChanged(this);
            }
        }

        public void Stop()
        {
            Cancel.Cancel();
        }

        public bool EditableReport
        {
            get { return commands.EditableReport; }
        }

        public string ConnectionString
        {
            get { return commands.ConnectionString; }
        }

        public List<string> VbaModules
        {
            get { return commands.VbaModules; }
        }

        public List<string> VbaFunctions
        {
            get { return commands.VbaFunctions; }
        }

        public DataTable UserSettingsTable
        {
            // Returns null when no settings DataSet exists or when it has no tables.
            get { return TaskParams.ReportNastr != null && TaskParams.ReportNastr.Tables.Count > 0 ? TaskParams.ReportNastr.Tables[0] : null; }
        }

        public string UserSettingsQuery
        {
            get { return commands.UserSettingsQuery; }
        }

        public string ReportTemplateQuery
        {
            get { return commands.ReportTemplateQuery; }
        }

        public string ReportDataQuery { get; set; }
        public DateTime StartTime { get; private set; }

        public TaskTypeEnum TaskType
        {
            // A task is a batch task exactly when it has its own output folder.
            get { return String.IsNullOrEmpty(TaskParams.BatchReportDir) ? TaskTypeEnum.Report : TaskTypeEnum.Batch; }
        }

        public ReportTaskPingEnum PingTask { get; set; }
        public double Progress { get; set; }
        public int PingValue { get; set; }

        public string RMVersion
        {
            get { return commands.RMVersion; }
        }

        public bool NeedNewVersion { get; set; }

        public TaskParams TaskParams
        {
            get { return commands.TaskParams; }
        }
    }
}
