using System.Collections.Generic;

namespace Allabex.Core.Repmaker
{
    public static class RepmakerEnum
    {
        /// <summary>
        /// Код ошибки задачи; имена кодов совпадают с метками '#' в пути отчёта
        /// </summary>
        public enum ErrorCode
        {
            NoError,
            ErrorCancelTask,
            DATA_EMPTY,
            TEMPLATE_NOT_FOUND,
            TEMPLATE_DAMAGED
        }

        /// <summary>
        /// События, передаваемые клиентом в DoEvent
        /// </summary>
        public enum DoEventEnum
        {
            Close,
            Copy,
            DeSerializable,
            CloseApplication
        }

        /// <summary>
        /// Сообщения по "#" + код ошибки или метке пути отчёта
        /// </summary>
        public static readonly Dictionary<string, string> errMessage = new Dictionary<string, string>
            {
                {"#ErrorCancelTask", "Расчёт отчёта отменён."},
                {"#DATA_EMPTY", "Нет данных для печати."},
                {"#TEMPLATE_NOT_FOUND", "Шаблон отчёта не найден."},
                {"#TEMPLATE_DAMAGED", "Шаблон отчёта повреждён."},
                {"#ExecutableServiseBusi", "Сервис печати недоступен."}
            };
    }
}
