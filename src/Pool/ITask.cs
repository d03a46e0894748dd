/*
 * Declares what a print task in the pool exposes: its identity, report and connection settings,
 * queries, status, protocol text, progress and ping values, and the ChangeStatus and Stop
 * operations. TaskEvent carries one task to event handlers, and UpdateList is a delegate type that
 * takes a task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Core.Repmaker;

namespace Allabex.ReportManager.ReportCommon
{
    /// <summary>
    /// Задача печати в пуле
    /// </summary>
    public interface ITask
    {
        Guid ID { get; }
        string NameReport { get; }
        ReportStatus Status { get; }
        string ReportMode { get; set; }
        List<string> Path { get; set; }
        StringBuilder Protocol { get; }
        /// <summary>
        /// In ReportTask this writes a timestamped title line, then the text on its own line only
        /// when the text is not empty.
        /// </summary>
        void ProtocolAppend(string title, string text);
        void ChangeStatus(ReportStatus status);
        /// <summary>
        /// In ReportTask this only requests cancellation and leaves Status unchanged.
        /// </summary>
        void Stop();
        bool EditableReport { get; }
        string ConnectionString { get; }
        List<string> VbaModules { get; }
        List<string> VbaFunctions { get; }
        DataTable UserSettingsTable { get; }
        string UserSettingsQuery { get; }
        string ReportTemplateQuery { get; }
        string ReportDataQuery { get; set; }
        DateTime StartTime { get; }
        TaskTypeEnum TaskType { get; }
        ReportTaskPingEnum PingTask { get; set; }
        double Progress { get; set; }
        int PingValue { get; set; }
        string RMVersion { get; }
        bool NeedNewVersion { get; set; }
        TaskParams TaskParams { get; }
    }

    public class TaskEvent : EventArgs
    {
        public TaskEvent(ITask task)
        {
            Task = task;
        }

        public ITask Task { get; private set; }
    }

    public delegate void UpdateList(ITask task);
}
