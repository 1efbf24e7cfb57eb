/*
 * Runs the updater against an update description file written into a temporary folder and read
 * through a file URI. Each check is asynchronous, and results arrive through update, error and
 * download events, which the helpers wait on with timeouts. The tests cover which versions count
 * as an update, where a download is written, and how the user's settings are saved to and read
 * from a profile file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The fixture versions are built from the updater assembly's own version, so they stay
        /// relative to it.
        /// </summary>
        private static readonly Version current = typeof(AMDUpdater).Assembly.GetName().Version;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Profile { get { return Path.Combine(dir, "config.xml"); } }

        /// <summary>
        /// Writes the same major version, the minor raised by minorAhead and the given build; the
        /// updater reads the returned file URI, so rewriting the file changes what the next check
        /// sees.
        /// </summary>
        private string WriteUpdateXml(int build, int minorAhead = 0, string programFile = "")
        {
            string file = Path.Combine(dir, "update.xml");
            File.WriteAllText(file, string.Format("<Program_Info><Program_Version_Major>{0}</Program_Version_Major>" +
                "<Program_Version_Minor>{1}</Program_Version_Minor><Program_Version_Build>{2}</Program_Version_Build>" +
                "<Program_Name>Test</Program_Name><Program_Location>http://127.0.0.1/</Program_Location>" +
                "<Program_File>{3}</Program_File></Program_Info>",
                current.Major, current.Minor + minorAhead, build, programFile));
            return new Uri(file).AbsoluteUri;
        }

        // Runs ForceCheckUpdate and returns whether it reported an update
        private static bool ForceCheck(AMDUpdater updater)
        {
            bool updateNeeded = false;
            string error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Each call adds fresh handlers; handlers from earlier calls still fire but only set
            // their own captured variables and events.
            updater.UpdateEvent += (needed, u) => { updateNeeded = needed; done.Set(); };
            updater.ErrorEvent += msg => { error = msg; done.Set(); };
            updater.ForceCheckUpdate();
            // Waits up to ten seconds for whichever event comes first, then fails if an error was
            // reported.
            Assert.True(done.WaitOne(10000));
            Assert.Null(error);
            return updateNeeded;
        }

        [Fact]
        public void ForceCheckUpdateReportsOnlyNewerNotSkippedBuild()
        {
            AMDUpdater updater = new AMDUpdater(Profile, WriteUpdateXml(current.Build), typeof(AMDUpdater).Assembly);
            // Neither setting stops a forced check, as the later true results show.
            updater.EnableCheck = false;
            updater.NextCheckScheduleInDay = 30;
            Assert.False(ForceCheck(updater));

            WriteUpdateXml(current.Build + 1);
            Assert.True(ForceCheck(updater));

            updater.SkipThisBuild = true;
            // Skipping applies to the build just found, so the same build is no longer reported.
            Assert.False(ForceCheck(updater));

            WriteUpdateXml(current.Build + 1, 1);
            // A higher minor version counts as newer even though it carries the skipped build
            // number.
            Assert.True(ForceCheck(updater));
        }

        [Fact]
        public void DownloadUpdateWritesIntoFolderAndReportsOnlyDoneDownload()
        {
            string folder = Path.Combine(dir, "down", "load");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(dir, "new.bin"), "update");
            // The file name carries a parent-directory step and a backslash; the assertions show
            // that only the final name "new.bin" is used inside the target folder.
            string file = new Uri(dir).AbsoluteUri + "/src/..\\new.bin";
            AMDUpdater updater = new AMDUpdater(Profile, WriteUpdateXml(current.Build + 1, 0, file), typeof(AMDUpdater).Assembly);
            Assert.True(ForceCheck(updater));
            AutoResetEvent error = new AutoResetEvent(false);
            AutoResetEvent complete = new AutoResetEvent(false);
            updater.ErrorEvent += msg => error.Set();
            updater.DownloadCompleteEvent += path => complete.Set();
            updater.DownloadUpdate(folder);
            Assert.True(complete.WaitOne(10000));
            Assert.True(File.Exists(Path.Combine(folder, "new.bin")));
            // Nothing may be written to the parent of the target folder.
            Assert.False(File.Exists(Path.Combine(dir, "down", "new.bin")));

            // A later update is still reported, and a failed download is not reported as done
            WriteUpdateXml(current.Build + 2, 0, file + ".missing");
            Assert.True(ForceCheck(updater));
            updater.DownloadUpdate(folder);
            Assert.True(error.WaitOne(10000));
            // After the error, no completion may follow.
            Assert.False(complete.WaitOne(1000));
        }

        [Fact]
        public void UserProfileRoundTrips()
        {
            string url = WriteUpdateXml(current.Build + 1);
            AMDUpdater updater = new AMDUpdater(Profile, url, typeof(AMDUpdater).Assembly);
            Assert.True(ForceCheck(updater));
            updater.SkipThisBuild = true;
            updater.EnableCheck = false;
            updater.NextCheckScheduleInDay = 7;
            updater.SaveUserProfile();

            AMDUpdater loaded = new AMDUpdater(Profile, url, typeof(AMDUpdater).Assembly);
            // The skipped build is the one found by the check before SkipThisBuild was set.
            Assert.Equal(current.Build + 1, loaded.SkippedBuild);
            Assert.False(loaded.EnableCheck);
            Assert.Equal(7, loaded.NextCheckScheduleInDay);
            // The saved check date is the day the check ran.
            Assert.Equal(DateTime.Today, loaded.LastCheckDate);
        }
    }
}
