// Стаб (stand-in): заменяет движок генератора отчётов Allabex.Core.ReportGenerator.dll, которого здесь нет.
// Выводит то, что ему передано (текст шаблона, настройки, строки данных), в один файл на каждую таблицу данных
// с расширением формата, сообщает о ходе расчёта, прерывается по отмене и отвечает метками
// #TEMPLATE_NOT_FOUND, #TEMPLATE_DAMAGED и #DATA_EMPTY.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Allabex.Core.ReportGenerator
{
    public class ReportGenerator
    {
        private static readonly Dictionary<string, string> extensions = new Dictionary<string, string>
            {{"excel", ".xls"}, {"excel2007", ".xlsx"}, {"openoffice", ".ods"}, {"html", ".htm"}, {"rtf", ".rtf"}};

        /// <summary>Старый генератор (generator=old в файле управления)</summary>
        public bool OldRepmaker;

        /// <summary>Этап (PrepareTemplate, CalcReport, SaveReport) и процент расчёта</summary>
        public event Action<string, double> ProgressChanged;

        /// <summary>
        /// Пути сгенерированных файлов или одна метка '#'
        /// </summary>
        public List<string> Generate(string name, string templateName, DataSet template, DataSet settings, DataSet data,
                                     string format, string outDir, CancellationToken cancel)
        {
            Report("PrepareTemplate", 0);
            string text;
            if (template != null && template.Tables.Count > 0 && template.Tables[0].Rows.Count > 0)
                text = Convert.ToString(template.Tables[0].Rows[0][0]);
            else if (File.Exists(templateName))
                text = File.ReadAllText(templateName);
            else
                return new List<string> {"#TEMPLATE_NOT_FOUND"};
            if (text.Trim() == "")
                return new List<string> {"#TEMPLATE_DAMAGED"};
            if (data == null || data.Tables.Cast<DataTable>().All(t => t.Rows.Count == 0))
                return new List<string> {"#DATA_EMPTY"};

            var head = new StringBuilder();
            head.AppendFormat("<html><head><meta charset=\"utf-8\"><meta name=\"generator\" content=\"{0}\"><title>{1}</title></head><body>\n",
                              OldRepmaker ? "old" : "new", Encode(name));
            head.AppendFormat("<pre>{0}</pre>\n", Encode(text));
            if (settings != null && settings.Tables.Count > 0)
                head.Append(Table(settings.Tables[0]));

            Directory.CreateDirectory(outDir);
            string ext;
            if (!extensions.TryGetValue(format.ToLower(), out ext)) ext = "." + format.ToLower();
            string baseName = String.Join("_", (String.IsNullOrEmpty(name) ? "report" : name).Split(Path.GetInvalidFileNameChars()));
            int total = data.Tables.Cast<DataTable>().Sum(t => t.Rows.Count), done = 0;
            var files = new List<string>();
            for (int i = 0; i < data.Tables.Count; i++)
            {
                var body = new StringBuilder(head.ToString());
                body.Append(Table(data.Tables[i]));
                foreach (DataRow row in data.Tables[i].Rows)
                {
                    cancel.ThrowIfCancellationRequested();
                    Report("CalcReport", 100.0 * ++done / total);
                }
                Report("SaveReport", 100);
                string file = Path.Combine(outDir, String.Format("{0}_{1:yyyyMMddHHmmssfff}{2}{3}", baseName, DateTime.Now,
                                                                 data.Tables.Count > 1 ? "_" + (i + 1) : "", ext));
                File.WriteAllText(file, body + "</body></html>\n", Encoding.UTF8);
                files.Add(file);
            }
            return files;
        }

        private static string Table(DataTable table)
        {
            var html = new StringBuilder("<table border=\"1\">\n<tr>");
            foreach (DataColumn column in table.Columns)
                html.AppendFormat("<th>{0}</th>", Encode(column.ColumnName));
            html.Append("</tr>\n");
            foreach (DataRow row in table.Rows)
                html.AppendFormat("<tr>{0}</tr>\n", String.Concat(row.ItemArray.Select(v => "<td>" + Encode(Convert.ToString(v)) + "</td>")));
            return html + "</table>\n";
        }

        private static string Encode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private void Report(string stage, double percent)
        {
            if (ProgressChanged != null)
                ProgressChanged(stage, percent);
        }
    }
}
