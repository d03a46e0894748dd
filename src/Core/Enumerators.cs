namespace Allabex.Core.ReportManager.Enumerators
{
    /// <summary>
    /// Статус задачи печати
    /// </summary>
    public enum ReportStatus
    {
        Success,
        Error,
        ExecutionCancel,
        File,
        DataExecute,
        Execute,
        ReportDeleted,
        Executable,
        ExecutabeSave,
        ExecutableServiseBusi
    }

    /// <summary>
    /// Этап расчёта, о котором сообщает пинг задачи
    /// </summary>
    public enum ReportTaskPingEnum
    {
        Progress,
        PrepareTemplate,
        CalcReport,
        SaveReport
    }

    /// <summary>
    /// Тип задачи: отчёт в рабочую папку или пакетная выгрузка в папку клиента
    /// </summary>
    public enum TaskTypeEnum
    {
        Report,
        Batch
    }
}
