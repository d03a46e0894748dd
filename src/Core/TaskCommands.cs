/*
 * Parses the client's line-based command text into public fields by reflection, and can describe
 * the result for the log. The constructor splits each line at its first "=", looks the name up
 * first on TaskCommands and then on its TaskParams, unescapes the value and converts it by the
 * field's type in Parse. Unknown names are ignored. Deserializable decodes a Base64 copy of a full
 * command and runs the same constructor, and DescriptionTaskCommands walks the same fields to
 * produce readable text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace Allabex.Core.Repmaker
{
    /// <summary>
    /// Команда клиента на печать. Текст команды - строки "Имя=Значение", по одной на член команды
    /// или её TaskParams; в значении "\n", "\r" и "\\" обозначают перевод строки, возврат каретки и "\".
    /// Списки (VbaModules, VbaFunctions) разделяются ";", наборы данных (ReportData, ReportNastr,
    /// ReportTemplate) записываются как XML DataSet (схема в нём необязательна).
    /// </summary>
    public class TaskCommands
    {
        public string NameReport = "";
        public string ReportMode = "excel";
        public string ConnectionString = "";
        public string UserSettingsQuery = "";
        public string ReportTemplateQuery = "";
        public string ReportDataQuery = "";
        public List<string> VbaModules = new List<string>();
        public List<string> VbaFunctions = new List<string>();
        public bool EditableReport;
        public string RMVersion = "";
        /// <summary>События через "|": Close, Copy, DeSerializable</summary>
        public string DoEvent = "";
        /// <summary>Вся команда с наборами данных: текст команды в Base64 (UTF-8)</summary>
        public string SerializableData = "";
        public TaskParams TaskParams = new TaskParams();

        public TaskCommands(string command)
        {
            foreach (string line in command.Split('\n'))
            {
                int index = line.IndexOf('=');
                // An index of -1 means there is no "=", and 0 means an empty name; both lines are
                // skipped, so blank lines are harmless.
                if (index <= 0) continue;
                string name = line.Substring(0, index).Trim();
                object target = this;
                // GetField finds only public fields with an exact, case-sensitive name; a name
                // present on both classes always sets the TaskCommands field.
                FieldInfo field = GetType().GetField(name);
                if (field == null)
                {
                    target = TaskParams;
                    field = typeof(TaskParams).GetField(name);
                }
                if (field != null)
                    field.SetValue(target, Parse(Unescape(line.Substring(index + 1).TrimEnd('\r')), field.FieldType));
            }
        }

        private static string Unescape(string value)
        {
            var result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // A backslash followed by any other character yields that character: "a\\;b" gives
                // "a\;b" and "\t" gives "t". A lone trailing backslash is kept as is.
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char c = value[++i];
                    result.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                    result.Append(value[i]);
            }
            return result.ToString();
        }

        private static object Parse(string value, Type type)
        {
            if (type == typeof(string)) return value;
            // Booleans accept only "1" or "true" in any case; anything else, including "yes",
            // becomes false.
            if (type == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            // int.Parse and the Guid constructor throw on malformed text, and the exception leaves
            // the constructor; PipeServer.Get reports it.
            if (type == typeof(int)) return int.Parse(value);
            if (type == typeof(Guid)) return new Guid(value);
            if (type == typeof(StringBuilder)) return new StringBuilder(value);
            // Enum names are matched ignoring case, and Enum.Parse also accepts numeric text.
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(List<string>))
                return new List<string>(value.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries));
            // Every remaining field type is read as a DataSet in XML; XmlReadMode.Auto uses an
            // embedded schema when present and infers one otherwise.
            var data = new DataSet();
            data.ReadXml(new StringReader(value), XmlReadMode.Auto);
            return data;
        }

        /// <summary>
        /// Команда со всеми наборами данных из SerializableData
        /// </summary>
        public TaskCommands Deserializable(string data)
        {
            // The decoded text must itself be command text in the line format; invalid Base64
            // throws FormatException.
            return new TaskCommands(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
        }

        /// <summary>
        /// Описание команды для журнала
        /// </summary>
        public static string DescriptionTaskCommands(TaskCommands comm)
        {
            if (comm == null) return "";
            var desc = new StringBuilder();
            foreach (FieldInfo field in typeof(TaskCommands).GetFields())
                if (field.FieldType != typeof(TaskParams) && field.Name != "SerializableData")
                    desc.AppendFormat("{0} = {1}\n", field.Name, Describe(field.GetValue(comm)));
            foreach (FieldInfo field in typeof(TaskParams).GetFields())
                desc.AppendFormat("{0} = {1}\n", field.Name, Describe(field.GetValue(comm.TaskParams)));
            desc.AppendFormat("SerializableData = [{0}]", comm.SerializableData.Length);
            return desc.ToString();
        }

        private static string Describe(object value)
        {
            var data = value as DataSet;
            // Data sets are shown as a table count, and lists are joined by ";", so two modules
            // give "Mod1;Mod2". Null values become empty text through Convert.ToString.
            if (data != null) return String.Format("[{0} tables]", data.Tables.Count);
            var list = value as List<string>;
            return list != null ? String.Join(";", list) : Convert.ToString(value);
        }
    }
}
