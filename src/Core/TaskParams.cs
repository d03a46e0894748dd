using System;
using System.Data;
using System.Text;

namespace Allabex.Core.Repmaker
{
    /// <summary>
    /// Параметры задачи печати, переданные клиентом
    /// </summary>
    public class TaskParams
    {
        /// <summary>Идентификатор задачи (ITask.ID)</summary>
        public Guid TaskID;
        public DataSet ReportData;
        /// <summary>Настройки отчёта: таблица с колонками "nastr" и "value"</summary>
        public DataSet ReportNastr;
        public DataSet ReportTemplate;
        public string TemplateName = "";
        public RepmakerEnum.ErrorCode ErrorCode;
        public StringBuilder Protocol = new StringBuilder();
        /// <summary>Папка пакетной выгрузки</summary>
        public string BatchReportDir = "";
        /// <summary>0 - новая задача; 1 - только регистрация; 2 - обновление зарегистрированной</summary>
        public int UpdateTask;
        /// <summary>Формат клиента важнее принудительного формата из трея</summary>
        public bool ModeForced;
    }
}
