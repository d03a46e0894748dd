/*
 * Assorted helpers that read facts about the running assembly, cut strings, look up attributes,
 * and ask yes/no questions through the program's own enums in place of the Windows Forms ones.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Allabex.Core.Utils
{
    public static class StringHelper
    {
        /// <summary>
        /// Подстрока; отрицательная длина отсчитывается от конца строки
        /// </summary>
        public static string SubString(string s, int start, int length)
        {
            // For example, "report.xlsx" with start 0 and length -5 gives a length of 11 - 0 - 5 =
            // 6, which is "report".
            if (length < 0) length = s.Length - start + length;
            return s.Substring(start, length);
        }
    }

    public static class PathHelper
    {
        /// <summary>Версия файла программы</summary>
        public static string Version
        {
            // Read from the file on disk next to the loaded assembly, not from the assembly's own
            // version attribute.
            get { return FileVersionInfo.GetVersionInfo(typeof(PathHelper).Assembly.Location).FileVersion; }
        }

        /// <summary>Основная (старшая) часть версии</summary>
        public static string BaseVersion
        {
            get { return Version.Split('.')[0]; }
        }

        /// <summary>Папка программы</summary>
        public static string ApplicationPath
        {
            get { return Path.GetDirectoryName(typeof(PathHelper).Assembly.Location); }
        }
    }

    public static class TypeDescriptionHelper
    {
        public static T GetAttribute<T>(Assembly assembly) where T : Attribute
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), false);
            // Returns the first match only, or null when the assembly has none.
            return attributes.Length > 0 ? (T) attributes[0] : null;
        }
    }

    public enum ChooseBoxButtons
    {
        YesNo
    }

    public enum ChooseIcons
    {
        Question
    }

    public enum ChooseBoxDialogResult
    {
        Yes,
        No
    }

    public static class ChooseBox
    {
        public static ChooseBoxDialogResult Show(string text, string caption, ChooseBoxButtons buttons, ChooseIcons icon)
        {
            // The buttons and icon arguments are ignored: the box is always Yes/No with a question
            // icon, and any result other than Yes maps to No.
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
                       ? ChooseBoxDialogResult.Yes
                       : ChooseBoxDialogResult.No;
        }
    }
}
