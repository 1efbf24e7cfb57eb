/*
 * Tests the session manager by writing small profiler result files into a fresh temporary folder
 * and loading them as sessions. The manager is one shared instance, so each test starts and ends
 * with it cleared, and session numbering and the session list do not carry over between tests. The
 * files cover counter results, trace results with their stack trace file, and occupancy data found
 * next to a counter file. Several tests rename a session and then read its file back to check what
 * was written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class SessionManagerTests : IDisposable
    {
        private readonly string folder;

        public SessionManagerTests()
        {
            // The trailing separator lets helpers build file paths by plain concatenation, as in
            // folder + name.
            folder = Path.Combine(Path.GetTempPath(), "clp-sm-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            // The name assertions expect numbering to start at Session1, which depends on the
            // shared manager being empty here.
            SessionManager.Instance.Clear();
        }

        public void Dispose()
        {
            SessionManager.Instance.Clear();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Lines starting with '#' are header properties and the application path gives the group
        /// name; the remaining three lines become the session's data.
        /// </summary>
        private string WriteCounterFile(string name)
        {
            string file = folder + name;
            File.WriteAllLines(file, new[]
            {
                "#ProfilerVersion=2.5",
                "#Application=/tmp/vectoradd.exe",
                "Method,ExecutionOrder,ThreadID,CallIndex,GlobalWorkSize,WorkGroupSize,Time,Wavefronts",
                "vadd__k1_Cypress1,1,1234,5,{1024 1 1},{64 1 1},0.12,16",
                "WriteBuffer,2,1234,6,,,0.05,",
            });
            return file;
        }

        [Fact]
        public void ImportedCounterFileLoadsAsSessionWithItsRows()
        {
            string file = WriteCounterFile("a.csv");

            // Expected: the group "vectoradd" is the application file name without its extension,
            // and the data is the column line plus two rows, 3 lines, with both '#' lines left
            // out.
            Session session = SessionManager.Instance.AddSession(string.Empty, folder, file, ProfileType.ptPerformance);

            Assert.True(session.IsLoaded);
            Assert.Equal("Imported Session1", session.Name);
            Assert.Equal("vectoradd", session.GroupName);
            Assert.Equal(3, session.DataArray.Length);
            Assert.StartsWith("Method,", session.DataArray[0]);
        }

        [Fact]
        public void SessionNumberingFollowsTheHighestNameAndDropsBackOnRemove()
        {
            Session first = SessionManager.Instance.AddSession(string.Empty, folder, WriteCounterFile("a.csv"), ProfileType.ptPerformance);
            Session second = SessionManager.Instance.AddSession(string.Empty, folder, WriteCounterFile("b.csv"), ProfileType.ptPerformance);
            Assert.Equal("Imported Session2", second.Name);

            string error;
            // Passing false here leaves the output file on disk, as the last assertion checks.
            Assert.True(SessionManager.Instance.RemoveSession(second, false, out error));
            // With Session2 gone the highest remaining name is Session1, so the next session is
            // numbered 2 again rather than 3.
            Session third = SessionManager.Instance.AddSession(string.Empty, folder, WriteCounterFile("c.csv"), ProfileType.ptPerformance);

            Assert.Equal("Imported Session2", third.Name);
            Assert.True(File.Exists(second.OutputFileName));
        }

        [Fact]
        public void EmptyLineInCounterHeaderIsAHeaderLine()
        {
            string file = folder + "a.csv";
            // The blank line sits between the two '#' lines and must not end the header; otherwise
            // the application line would be read as data and no group name would be found.
            File.WriteAllLines(file, new[] { "#ProfilerVersion=2.5", "", "#Application=/tmp/vectoradd.exe", "Method,ExecutionOrder", "vadd,1" });

            Session session = SessionManager.Instance.AddSession(string.Empty, folder, file, ProfileType.ptPerformance);

            Assert.Equal("vectoradd", session.GroupName);
            Assert.Equal(new[] { "Method,ExecutionOrder", "vadd,1" }, session.DataArray);
        }

        [Fact]
        public void TraceHeaderWithEmptyLinesLoadsAndKeepsItsLinesOnRename()
        {
            string atp = folder + "cltrace.atp";
            File.WriteAllLines(atp, new[] { "TraceFileVersion=2.5", "", "", "Application=/tmp/vadd.exe", "=====API Trace Output=====", "1234" });
            Session session = SessionManager.Instance.AddSession(string.Empty, folder, atp, ProfileType.ptAPITrace);
            Assert.Equal("vadd", session.GroupName);
            Assert.Equal(new[] { "=====API Trace Output=====", "1234" }, session.DataArray);

            string error = null;
            session.DisplayName = "Run 1";
            Assert.True(session.UpdatePropertiesSection(ref error));

            // Expected file: the display name is added as a new line right before the section
            // marker, and the two blank lines come back as one.
            Assert.Equal(new[] { "TraceFileVersion=2.5", "", "Application=/tmp/vadd.exe", "DisplayName=Run 1", "=====API Trace Output=====", "1234" }, File.ReadAllLines(atp));
        }

        [Fact]
        public void OccupancyWithEmptyHeaderLineIsReadTheSameInAnyCulture()
        {
            // The occupancy file shares the counter file's base name "a", which is how loading
            // a.csv finds it; its last column is the occupancy value.
            File.WriteAllLines(folder + "a.occupancy", new[] { "#ProfilerVersion=2.5", "", "ThreadID,...,Occupancy", "1234,vadd,Cypress,20,24,8,256,0,32768,10,0,0,64,64,1,256,4,1024,16777216,24,0,0,24,62.5" });
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as decimal separator, so a culture-dependent parse of
            // "62.5" would not give 62.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Session session = SessionManager.Instance.AddSession(string.Empty, folder, WriteCounterFile("a.csv"), ProfileType.ptPerformance);
                // The table is keyed by the thread id in the first column.
                Assert.Equal(62.5, session.OccupancyTable[1234][0].Occupancy);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CallWithoutLineNumberKeepsTheRestOfTheSymbolTable()
        {
            string atp = TraceFiles.Write(folder);
            // Replaces the stack trace file that TraceFiles.Write created; the first entry has "?"
            // where a line number belongs.
            File.WriteAllLines(folder + "cltrace.st", new[] { "=====AMD APP Profiler Stack trace Output=====", "StackTraceFileVersion=2.5", "1234", "2", "clCreateBuffer main ? vadd.cpp", "clEnqueueWriteBuffer main 14 vadd.cpp" });

            TraceSession session = (TraceSession)SessionManager.Instance.AddSession(string.Empty, folder, atp, ProfileType.ptAPITrace);

            // The unreadable line number becomes 0, and the following entry is still read.
            Assert.Equal(0, session.GetSymbolEntry(1234, 0).Line);
            Assert.Equal(14, session.GetSymbolEntry(1234, 1).Line);
        }

        [Fact]
        public void RenamedSessionKeepsANameWithAnEqualsSign()
        {
            Session session = SessionManager.Instance.AddSession(string.Empty, folder, WriteCounterFile("a.csv"), ProfileType.ptPerformance);
            string error = null;
            session.DisplayName = "n=1";
            Assert.True(session.UpdatePropertiesSection(ref error));

            // A new session object reads the saved properties back from the output file; the value
            // survives only if it is read as everything after the key's equals sign.
            Assert.Equal("n=1", new PerformanceCounterSession("Session1", folder, folder, session.OutputFileName, "demo").DisplayName);
        }
    }
}
