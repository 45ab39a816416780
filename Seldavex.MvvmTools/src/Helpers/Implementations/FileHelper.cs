using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class FileHelper
    {
        /// <summary>
        /// Strips characters that are not valid in file names, then trims; a name made only of such
        /// characters comes back empty, and null comes back as null.
        /// </summary>
        public static string GetSafeFileName(this string fileName, bool replaceSpaces = false)
        {
            if (fileName == null)
                return null;
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Example: "a:b?.txt" becomes "ab.txt".
            var result = invalidFileNameChars.Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
            if (replaceSpaces)
                result = result.Replace(' ', '_');
            return result.Trim();
        }

        /// <summary>
        ///     Возвращает размер файла
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        public static long? GetFileSize(string path)
        {
            // Any error, such as a missing or locked file, gives null instead of an exception.
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    return stream?.Length;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Перемещается по заданной директории, выполняя действие action для всех директорий
        /// </summary>
        /// <param name="path">Путь к директории</param>
        /// <param name="action">Действие, выполняемое для директории</param>
        /// <param name="depth">Глубина обхода</param>
        public static void WalkDirectory(string path, Action<string> action, int depth = int.MaxValue)
        {
            // Example: depth 1 visits only the direct subfolders; depth 0 or less visits none.
            if (depth <= 0) return;
            if (!Directory.Exists(path)) return;
            foreach (string dir in Directory.EnumerateDirectories(path))
            {
                // The action runs on a folder before its subfolders are walked.
                action.Invoke(dir);
                WalkDirectory(dir, action, depth - 1);
            }
        }

        /// <summary>
        ///     Создает экземпляр обертки (StreamWriter) для необходимого файла.
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="encoding">Кодировка текста, записываемого в файл</param>
        /// <param name="fileOptions">Опции доступа к файлу</param>
        public static StreamWriter AppendFile(string path, Encoding encoding = null, FileOptions fileOptions = FileOptions.None)
        {
            // FileShare.Read lets other processes read the file while it is being appended to.
            return new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read, 4096, fileOptions), encoding ?? Encoding.UTF8);
        }

        public static StreamWriter CreateFile(string path, Encoding encoding = null, FileOptions fileOptions = FileOptions.None)
        {
            return new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, fileOptions), encoding ?? Encoding.UTF8);
        }

        /// <summary>
        ///     Открывает файл с заранее определенными параметрами
        /// </summary>
        /// <param name="filename">Путь к файлу</param>
        public static StreamReader OpenText(string filename)
        {
            // The file stream is handed over to the reader, which owns it from here on.
            return StreamHelper.CreateStreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), false, 1024);
        }

        /// <summary>
        ///     Создает директорию в случае ее отсутствия по переданному пути
        /// </summary>
        /// <param name="path">Путь к директории</param>
        /// <param name="allowEveryone"></param>
        public static void CreateDirectory(string path, bool allowEveryone = false)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                // Access rights are set only on folders this call creates; a folder that already
                // exists keeps its rights.
                AllowDirectoryAccess(path, allowEveryone);
            }
        }

        /// <summary>
        ///     Разрешает полный доступ к документу для указанной учетной записи
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="everyone"></param>
        public static void AllowFileAccess(string path, bool everyone = false)
        {
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(path);
                // Everyone maps to the world SID; otherwise the rule is for authenticated users.
                var account = new SecurityIdentifier(everyone ? WellKnownSidType.WorldSid : WellKnownSidType.AuthenticatedUserSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
                    AccessControlType.Allow));
                // Failure to change rights, such as lacking permission, is ignored and the call
                // returns as normal.
                File.SetAccessControl(path, fileSecurity);
            }
            catch (Exception)
            {
                // Nothing
            }
        }

        /// <summary>
        ///     Разрешает полный доступ к директории для указанной учетной записи
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="everyone"></param>
        public static void AllowDirectoryAccess(string path, bool everyone = false)
        {
            try
            {
                DirectorySecurity directorySecurity = Directory.GetAccessControl(path);
                var account = new SecurityIdentifier(everyone ? WellKnownSidType.WorldSid : WellKnownSidType.AuthenticatedUserSid, null);
                // Inheritance flags pass the rule on to files and subfolders created under this
                // folder later.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                    AccessControlType.Allow));
                Directory.SetAccessControl(path, directorySecurity);
            }
            catch (Exception)
            {
                // Nothing
            }
        }

        /// <summary>
        ///     Копирует файлы и папки из источника в папку назначения
        /// </summary>
        /// <param name="sourceDirPath">Путь к исходной директории</param>
        /// <param name="destDirPath">Путь к директории назначения</param>
        /// <param name="copySubDirs"></param>
        /// <param name="overwrite"></param>
        /// <param name="canCopy"></param>
        public static bool CopyDirectory(string sourceDirPath, string destDirPath, bool copySubDirs = true,
            bool overwrite = false, Func<string, bool> canCopy = null)
        {
            if (!Directory.Exists(sourceDirPath))
                return false;

            var dir = new DirectoryInfo(sourceDirPath);

            if (!dir.Exists)
                return false;

            var fileCopied = false;
            // The destination folder is made with the default access, not with allowEveryone.
            CreateDirectory(destDirPath);
            IEnumerable<DirectoryInfo> dirs = dir.EnumerateDirectories();
            IEnumerable<FileInfo> files = dir.EnumerateFiles();
            foreach (FileInfo file in files)
            {
                var destFilePath = Path.Combine(destDirPath, file.Name);
                // Without overwrite, existing destination files are skipped, and canCopy is asked
                // only for files that would actually be written.
                if (overwrite || !File.Exists(destFilePath))
                {
                    // canCopy gets the destination path; a null callback allows every copy.
                    if (!(canCopy?.Invoke(destFilePath) ?? true))
                        continue;
                    try
                    {
                        file.CopyTo(destFilePath, overwrite);
                        fileCopied = true;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            if (!copySubDirs)
                return fileCopied;
            foreach (DirectoryInfo subDir in dirs)
            {
                var destSubDirPath = Path.Combine(destDirPath, subDir.Name);
                // The recursive call passes canCopy on, so the filter applies to files at every
                // level.
                if (CopyDirectory(subDir.FullName, destSubDirPath, copySubDirs, overwrite, canCopy))
                    fileCopied = true;
            }

            // Returns true if at least one file was copied anywhere in the tree; copy errors on
            // single files are skipped.
            return fileCopied;
        }

        /// <summary>
        ///     Перемещает файл. (File.Move перезаписывает только при dotnet core)
        /// </summary>
        /// <param name="srcPath">Путь к файлу источнику</param>
        /// <param name="dstPath">Путь к файлу назначения</param>
        /// <param name="overwrite">Перезаписать существующий файл</param>
        public static bool MoveFile(string srcPath, string dstPath, bool overwrite)
        {
            if (!File.Exists(srcPath))
                return false;
            if (File.Exists(dstPath))
            {
                if (overwrite)
                {
                    // The delete is checked again in case it did not go through, so Move does not
                    // fail with a less clear error.
                    File.Delete(dstPath);
                    if (File.Exists(dstPath))
                        throw new IOException(("Cannot overwrite file " + dstPath));
                }
                else
                    throw new IOException(("File " + dstPath + " already exists"));
            }

            // The target is deleted before the move, so if the move fails the old target is
            // already gone.
            File.Move(srcPath, dstPath);
            return true;
        }

        /// <summary>
        ///     Удаляет лишние файлы в указанной директории, если их количество превысит указанный порог
        /// </summary>
        /// <param name="dirPath">Путь к директории</param>
        /// <param name="fileMask">Маска для файлов для удаления</param>
        /// <param name="maxFiles">Максимально допустимое значение файлов</param>
        public static void Cleanup(string dirPath, string fileMask, int maxFiles)
        {
            try
            {
                if (string.IsNullOrEmpty(dirPath))
                    return;

                // Newest first by last write time, so the first maxFiles are kept; maxFiles of
                // zero or less deletes every match.
                IOrderedEnumerable<string> files = Directory.EnumerateFiles(dirPath, fileMask).OrderByDescending(fn => new FileInfo(fn).LastWriteTime);
                var counter = 0;
                foreach (string path in files)
                {
                    counter++;
                    // Example: with maxFiles 5 and 8 matching files, the 3 oldest are deleted.
                    if (counter > maxFiles)
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///     Удаляет файлы в указанной директории, созданные до указанного времени
        /// </summary>
        /// <param name="dirPath">Путь к директории</param>
        /// <param name="fileMask">Маска для файлов для удаления</param>
        /// <param name="olderThanTime">Удаляет все файлы, созданные до переданного времени</param>
        public static void Cleanup(string dirPath, string fileMask, DateTime olderThanTime)
        {
            try
            {
                if (string.IsNullOrEmpty(dirPath))
                    return;
                IEnumerable<string> files = Directory.EnumerateFiles(dirPath, fileMask);
                foreach (string path in files)
                {
                    // Each file is tried on its own, so one locked file does not stop the rest
                    // from being removed.
                    try
                    {
                        var fileInfo = new FileInfo(path);
                        // Age here is judged by creation time, while the other overload uses last
                        // write time.
                        if (fileInfo.CreationTime < olderThanTime)
                        {
                            fileInfo.Delete();
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///     Получает относительный путь к файлу
        /// </summary>
        /// <param name="relativeTo">Путь к исходному файлу</param>
        /// <param name="path">Путь к файлу, к которому нужно построить относительный путь</param>
        /// <returns>Относительный путь</returns>
        public static string GetRelativePath(string relativeTo, string path)
        {
            // The trailing backslash makes Uri treat relativeTo as a folder; without it the last
            // segment would be dropped as a file name.
            if (!relativeTo.EndsWith("\\"))
            {
                relativeTo = relativeTo + "\\";
            }

            var uri = new Uri(relativeTo);
            var uri2 = new Uri(path);
            var uri3 = uri.MakeRelativeUri(uri2);
            // Uri escapes characters, so the result is unescaped to give back spaces and other
            // characters as they are.
            return Uri.UnescapeDataString(uri3.ToString()).Replace("/", "\\");
        }
    }
}
