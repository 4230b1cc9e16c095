/*
 * Exercises the HIO file helpers inside a fresh temporary folder for each test. The helpers
 * covered are recursive file search with and without an attribute filter, CSV writing read back as
 * lines, and event log writes. xUnit builds a new instance per test, so the constructor creates
 * the sub/deeper tree and Dispose deletes it; tests only add files beneath it.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class HIOTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps parallel tests and leftovers from earlier runs apart.
        /// </summary>
        readonly string sDir = Path.Combine(Path.GetTempPath(), "hio-" + Guid.NewGuid().ToString("N"));

        public HIOTests()
        {
            Directory.CreateDirectory(Path.Combine(sDir, "sub", "deeper"));
        }

        public void Dispose()
        {
            // Attributes are reset first because a read-only file, which one test creates, can
            // block the recursive delete.
            foreach (string s in Directory.GetFiles(sDir, "*", SearchOption.AllDirectories))
                File.SetAttributes(s, FileAttributes.Normal);
            Directory.Delete(sDir, true);
        }

        [Fact]
        public void GetFilesWalksSubdirectoriesAfterTheFolderItself()
        {
            File.WriteAllText(Path.Combine(sDir, "sub", "deeper", "c.txt"), "c");
            File.WriteAllText(Path.Combine(sDir, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(sDir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(sDir, "skip.csv"), "x");

            // The expected order lists the folder's own files, then sub, then sub/deeper. The .csv
            // file fails the pattern, and a missing folder throws rather than giving an empty
            // list.
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, HIO.GetFiles(sDir, "*.txt").Select(f => f.Name).ToArray());
            Assert.Throws<DirectoryNotFoundException>(() => HIO.GetFiles(Path.Combine(sDir, "none"), "*"));
        }

        [Fact]
        public void GetFilesByAttributesNeedsAnExactMatchAtTheTop()
        {
            File.WriteAllText(Path.Combine(sDir, "plain.txt"), "a");
            File.WriteAllText(Path.Combine(sDir, "locked.txt"), "a");
            File.SetAttributes(Path.Combine(sDir, "locked.txt"), FileAttributes.ReadOnly);
            File.WriteAllText(Path.Combine(sDir, "sub", "inner.txt"), "b");

            FileAttributes faPlain = new FileInfo(Path.Combine(sDir, "plain.txt")).Attributes;
            // The matching is exact: locked.txt has ReadOnly added, so it fails the plain value.
            // plain.txt and inner.txt lack ReadOnly, so they fail the second call.
            Assert.Equal(new[] { "plain.txt", "inner.txt" }, HIO.GetFiles(sDir, "*.txt", faPlain).Select(f => f.Name).ToArray());
            Assert.Equal(new[] { "locked.txt" }, HIO.GetFiles(sDir, "*.txt", FileAttributes.ReadOnly).Select(f => f.Name).ToArray());
        }

        [Fact]
        public void CsvWrittenIsReadBackLineByLine()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Ticker");
            dt.Columns.Add("Price", typeof(double));
            dt.Rows.Add("ABC", 1.5);
            // DBNull becomes an empty field, and the comma inside X,Y is written unescaped.
            dt.Rows.Add("X,Y", DBNull.Value);
            string sFile = Path.Combine(sDir, "out.csv");

            Assert.True(HIO.WriteCSVFile(dt, sFile));
            // ReadTextFile gives one ArrayList entry per line, with the header line first.
            ArrayList al = HIO.ReadTextFile(sFile);
            // Nothing is quoted, so a comma in a value splits it.
            Assert.Equal(new object[] { "Ticker,Price", "ABC," + 1.5.ToString(), "X,Y," }, al.ToArray());
            Assert.Throws<FileNotFoundException>(() => HIO.ReadTextFile(Path.Combine(sDir, "none.txt")));
        }

        [Fact]
        public void EventLogEntryIsWrittenUnderItsSource()
        {
            TestServers.UseLocalEventLog();
            // A new source name per run keeps older entries out of the filter below. The first
            // write is expected to register the source.
            string sSource = "HIOTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            HIO.WriteEvengLog(sSource, "first message", EventLogEntryType.Warning);
            HIO.WriteEvengLog(sSource, "second message", EventLogEntryType.Error);
            Assert.True(EventLog.SourceExists(sSource));
            using (EventLog el = new EventLog("Application"))
            {
                EventLogEntry[] aEntries = el.Entries.Cast<EventLogEntry>().Where(e => e.Source == sSource).ToArray();
                Assert.Equal(new[] { "first message", "second message" }, aEntries.Select(e => e.Message).ToArray());
                // Entries come back in write order, and each keeps its own entry type.
                Assert.Equal(EventLogEntryType.Error, aEntries[1].EntryType);
            }
        }
    }
}
