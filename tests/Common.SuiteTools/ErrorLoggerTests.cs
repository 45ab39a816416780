/*
 * Checks where ErrorLogger writes its files under the error log path of the configuration set in
 * SuiteProps, and what an exception log holds. Each test instance gets its own temporary folder
 * with a Logs subfolder. Dispose clears the shared configuration and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Common.SuiteTools;
using Xunit;

namespace Tests.CommonSuiteTools
{
    [Collection(SuiteToolsCollection.Name)]
    public class ErrorLoggerTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives every test its own folder; the "N" format leaves
        /// out the hyphens.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SuiteToolsLog_" + Guid.NewGuid().ToString("N"));
        private string Logs => Path.Combine(m_dir, "Logs");

        public ErrorLoggerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "Logs"));
        }

        public void Dispose()
        {
            // The configuration is cleared before the delete, so a delete that throws still leaves
            // none behind for the next test in the collection.
            SuiteProps.Configuration = null;
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void LogIsWrittenUnderTheConfiguredErrorLogPath()
        {
            SuiteProps.Configuration = new FakeConfiguration(m_dir);

            // A bare name gets the .log extension, as the Job.log check shows, and both messages
            // go to that one file.
            ErrorLogger.Log("Job", "first message", "second message");
            // A folder in the name is dropped and its own extension kept.
            ErrorLogger.Log(Path.Combine(m_dir, "Elsewhere", "Other.txt"), "third message");

            Assert.Contains("second message", File.ReadAllText(Path.Combine(Logs, "Job.log")));
            Assert.Contains("third message", File.ReadAllText(Path.Combine(Logs, "Other.txt")));
            // The folder named in the path is never created, so the file lands in Logs and nowhere
            // else.
            Assert.False(Directory.Exists(Path.Combine(m_dir, "Elsewhere")));
        }

        [Fact]
        public void ExceptionLogHoldsTheMessagesBeforeTheExceptionAndItsInnerOne()
        {
            SuiteProps.Configuration = new FakeConfiguration(m_dir);
            var e = new InvalidOperationException("outer failure", new IOException("inner failure"));

            // The file name gets a suffix after an underscore, so the test finds it by pattern and
            // requires exactly one match.
            ErrorLogger.LogWithTime("Crash", e, "while saving");

            var text = File.ReadAllText(Directory.GetFiles(Logs, "Crash_*.log").Single());
            Assert.Contains("Error[0]: while saving", text);
            Assert.True(text.IndexOf("while saving", StringComparison.Ordinal) < text.IndexOf("outer failure", StringComparison.Ordinal));
            Assert.Contains("InnerException:", text);
            // Only the text after the InnerException marker is searched, which shows the inner
            // message is written below the marker.
            Assert.Contains("inner failure", text.Substring(text.IndexOf("InnerException:", StringComparison.Ordinal)));
        }
    }
}
