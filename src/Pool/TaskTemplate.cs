/*
 * Wraps a TaskCommands object that PoolDispatcher.Add turns into a ReportTask. The commands are
 * either passed in ready-made, or the string constructors build them from an empty argument and
 * fill in the task id, template file, report name, output format and an optional settings table.
 * The Mode, Generator, PathDB and Special strings are stored alongside and listed by
 * DescriptionTaskTemplate.
 */
using System;
using System.Data;
using System.IO;
using Allabex.Core.Repmaker;

namespace Allabex.ReportManager
{
    /// <summary>
    /// Шаблон задачи печати: команда клиента, из которой пул создаёт задачу
    /// </summary>
    public class TaskTemplate
    {
        public readonly TaskCommands Commands;

        // параметры старой строки запуска: режим, генератор, путь к настройкам, специальная команда
        public readonly string Mode = "";
        /// <summary>
        /// Stays "" unless the eight-argument constructor is used.
        /// </summary>
        public readonly string Generator = "";
        public readonly string PathDB = "";
        public readonly string Special = "";

        public TaskTemplate(TaskCommands commands)
        {
            Commands = commands;
        }

        public TaskTemplate(string guid, string template, string mode, DataTable settings, string repMode)
            : this(guid, template, mode, "", settings, repMode)
        {
        }

        public TaskTemplate(string guid, string template, string mode, string nameSetting, DataTable settings, string repMode)
        {
            Commands = new TaskCommands("");
            Guid id;
            // The parse result is ignored: a missing or malformed guid leaves Guid.Empty, and Add
            // then assigns a new id.
            Guid.TryParse(guid, out id);
            // TaskParams reads Commands.TaskParams, so Commands has to be assigned before these
            // lines.
            TaskParams.TaskID = id;
            TaskParams.TemplateName = template;
            // Without a name setting, the template file name is used; for example "rep\sales.xlt"
            // gives "sales".
            Commands.NameReport = String.IsNullOrEmpty(nameSetting) ? Path.GetFileNameWithoutExtension(template) : nameSetting;
            Commands.ReportMode = repMode;
            Mode = mode;
            if (settings != null)
            {
                TaskParams.ReportNastr = new DataSet();
                // DataTableCollection.Add throws ArgumentException if the table already belongs to
                // another DataSet.
                TaskParams.ReportNastr.Tables.Add(settings);
            }
        }

        /// <summary>
        /// Passes null settings, so this form never fills ReportNastr.
        /// </summary>
        public TaskTemplate(string guid, string template, string mode, string generator, string nameSetting, string pathDB,
                            string repMode, string special)
            : this(guid, template, mode, nameSetting, null, repMode)
        {
            Generator = generator;
            PathDB = pathDB;
            Special = special;
        }

        public TaskParams TaskParams
        {
            get { return Commands.TaskParams; }
        }

        /// <summary>
        /// Описание шаблона задачи для журнала
        /// </summary>
        public static string DescriptionTaskTemplate(TaskTemplate t)
        {
            // The command description comes first, then one line for each launch-string field.
            return String.Format("{0}\nMode = {1}\nGenerator = {2}\nPathDB = {3}\nSpecial = {4}",
                                 TaskCommands.DescriptionTaskCommands(t.Commands), t.Mode, t.Generator, t.PathDB, t.Special);
        }
    }
}
