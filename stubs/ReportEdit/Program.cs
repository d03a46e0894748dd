// Заглушка: замена отдельной программы Редактор отчётов (Report Editor), которая здесь недоступна.
using System;
using System.IO;
using System.Windows.Forms;

namespace ReportEdit
{
    internal static class Program
    {
        /// <summary>
        /// Аргументы: "путь к отчёту" [/edit] ["/cs:строка подключения"].
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string file = null;
            bool edit = false;
            string connectionString = null;
            foreach (string arg in args)
            {
                if (String.Equals(arg, "/edit", StringComparison.OrdinalIgnoreCase))
                    edit = true;
                else if (arg.StartsWith("/cs:", StringComparison.OrdinalIgnoreCase))
                    connectionString = arg.Substring(4);
                else if (file == null)
                    file = arg;
            }
            bool view = String.Equals(Path.GetFileNameWithoutExtension(Application.ExecutablePath), "ReportView", StringComparison.OrdinalIgnoreCase);
            Application.EnableVisualStyles();
            Application.Run(new frmReportEdit(view ? "Просмотр отчётов" : "Редактор отчётов", file, edit, connectionString));
        }
    }
}
