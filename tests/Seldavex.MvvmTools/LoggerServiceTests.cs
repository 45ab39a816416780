/*
 * Checks LoggerService file writing and old-log cleanup, and FileHelper.CopyDirectory with a
 * filter. Each test works in its own new folder under the temp path. The writing test runs three
 * loggers on one file in turn. The first two build up two lines without time stamps. The third
 * replaces the file with one time-stamped line.
 */
using System;
using System.IO;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Tests.SeldavexMvvmTools
{
    public class LoggerServiceTests
    {
        private static string NewFolder()
        {
            // Each call makes a new GUID-named folder, so tests never share files.
            var folder = Path.Combine(Path.GetTempPath(), "LoggerServiceTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void WritesEntriesAndAppendsOrStartsAnew()
        {
            // The sub folder does not exist yet; the first logger creates it when it writes.
            var path = Path.Combine(NewFolder(), "sub", "test.log");
            // Time stamps are off, so the first line is exactly the logged text.
            using (var logger = new LoggerService("Test", false, true, path) { AddTimeStamp = false })
                logger.Log("one");
            // This logger, built with true, appends to the existing file.
            using (var logger = new LoggerService("Test", true, path) { AddTimeStamp = false })
            {
                logger.Log(new InvalidOperationException("two"));
                logger.FLush();
            }
            var lines = File.ReadAllLines(path);
            Assert.Equal("one", lines[0]);
            // A logged exception starts with its type name and message.
            Assert.StartsWith("System.InvalidOperationException: two", lines[1]);

            // Built with false, this logger starts the file anew, so only its own line remains;
            // time stamps are on, so the line ends with a space and the text.
            using (var logger = new LoggerService("Test", false, path))
                logger.Log("three");
            lines = File.ReadAllLines(path);
            Assert.Single(lines);
            Assert.EndsWith(" three", lines[0]);
        }

        [Fact]
        public void CleanupDeletesOnlyOldMatchingFiles()
        {
            var folder = NewFolder();
            var oldLog = Path.Combine(folder, "old.log");
            var newLog = Path.Combine(folder, "new.log");
            var oldText = Path.Combine(folder, "old.txt");
            foreach (var file in new[] { oldLog, newLog, oldText })
                File.WriteAllText(file, "x");
            // Both old files are ten days old, past the seven-day limit, but only old.log matches
            // *.log; new.log is recent, so only old.log is deleted.
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(oldText, DateTime.Now.AddDays(-10));

            LoggerService.CleanupAsync(folder, 7, "*.log").Wait();
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
            Assert.True(File.Exists(oldText));
        }

        [Fact]
        public void CopyDirectoryFiltersFilesInSubfoldersToo()
        {
            // As the print templates are copied: ".ignore" files stay behind.
            var source = NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            foreach (var file in new[] { "a.ptpl", "a.ignore", Path.Combine("sub", "b.ptpl"), Path.Combine("sub", "b.ignore") })
                File.WriteAllText(Path.Combine(source, file), "x");
            var target = Path.Combine(NewFolder(), "copy");

            // The filter gets each file's path and drops .ignore files both at the top level and
            // in sub.
            Assert.True(FileHelper.CopyDirectory(source, target, true, false, path => Path.GetExtension(path).ToLower() != ".ignore"));
            Assert.True(File.Exists(Path.Combine(target, "sub", "b.ptpl")));
            Assert.False(File.Exists(Path.Combine(target, "sub", "b.ignore")));
            Assert.False(File.Exists(Path.Combine(target, "a.ignore")));
        }
    }
}
