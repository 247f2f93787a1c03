/*
 * Checks that Log writes entries to the Application event log. It points the event log at a new
 * temporary folder through an environment variable, so the test sees only its own entries and can
 * delete them afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Saver;
using Xunit;

namespace Saver.Tests
{
    public class LogTests
    {
        [Fact]
        public void WritesEntriesToTheApplicationLog()
        {
            // Mono keeps the event log in files under this folder.
            var folder = Path.Combine(Path.GetTempPath(), "SaverTests.EventLog." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                Log.WriteError(new Exception("bad {json}"));
                Log.WriteError("error {0}", 1);
                Log.Write(EventLogEntryType.Information, "info {0}", "two");
                // Only three entries are expected below, and none of them is this warning.
                Log.Write(EventLogEntryType.Warning, "broken {format}");

                using (var log = new EventLog("Application"))
                {
                    var entries = log.Entries.Cast<EventLogEntry>().ToList();
                    Assert.Equal(3, entries.Count);
                    // Each entry's source is expected to start with Log.SOURCE_APP followed by a
                    // dot.
                    Assert.All(entries, e => Assert.StartsWith(Log.SOURCE_APP + ".", e.Source));
                    Assert.Equal(EventLogEntryType.Error, entries[0].EntryType);
                    Assert.StartsWith("System.Exception: bad {json}", entries[0].Message);
                    Assert.Equal("error 1", entries[1].Message);
                    Assert.Equal(EventLogEntryType.Information, entries[2].EntryType);
                    Assert.Equal("info two", entries[2].Message);
                }
            }
            finally
            {
                // Clearing the variable returns later code in the process to the default event log
                // before the folder is removed.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(folder)) { Directory.Delete(folder, true); }
            }
        }
    }
}
