/*
 * Finds the calculation cache folder and trims it to a size limit. CacheDirectory uses a per-user
 * local application data subfolder when FileCacheBaseDirectory is empty. ServiceFileCacheClean
 * deletes files from all subfolders, oldest write time first.
 */
using System;
using System.IO;
using System.Linq;

namespace Allabex.Core.Repmaker.Cache
{
    /// <summary>
    /// Файловый кэш расчётов
    /// </summary>
    public static class CalcCache
    {
        /// <summary>Папка кэша; "" - папка локальных данных приложений</summary>
        public static string FileCacheBaseDirectory = "";

        public static string CacheDirectory
        {
            get
            {
                return String.IsNullOrEmpty(FileCacheBaseDirectory)
                           ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Allabex", "CalcCache")
                           : FileCacheBaseDirectory;
            }
        }

        /// <summary>
        /// Удаляет самые старые файлы кэша, пока папка не уложится в limit байт
        /// </summary>
        public static void ServiceFileCacheClean(long limit)
        {
            if (!Directory.Exists(CacheDirectory)) return;
            var files = new DirectoryInfo(CacheDirectory).GetFiles("*", SearchOption.AllDirectories)
                                                         .OrderBy(f => f.LastWriteTimeUtc).ToList();
            // Example: files of 30, 50 and 40 bytes, oldest first, with a limit of 60: the total
            // is 120, deleting 30 leaves 90, deleting 50 leaves 40, then the loop stops.
            long size = files.Sum(f => f.Length);
            foreach (FileInfo file in files)
            {
                // The check runs before each deletion, so a folder exactly at the limit keeps
                // every file, while a negative limit deletes all of them.
                if (size <= limit) break;
                size -= file.Length;
                file.Delete();
            }
        }
    }
}
