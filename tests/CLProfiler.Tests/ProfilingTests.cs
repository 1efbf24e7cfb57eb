/*
 * Runs the profiler through SessionManager on a throwaway project whose debug command is a shell
 * script that records its arguments and one environment variable, checks that a project without
 * its output file is refused, and generates summary pages from a written trace. Each test builds
 * its own temp folder and project in the constructor and clears the SessionManager singleton both
 * before and after, so sessions left by one test are not seen by the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using EnvDTE80;
using VsHost;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor and Dispose wrap every test
    /// separately.
    /// </summary>
    public class ProfilingTests : IDisposable
    {
        private readonly string folder;
        private readonly string project;

        public ProfilingTests()
        {
            // The trailing separator lets every later path be built by plain concatenation, as in
            // folder + "Debug".
            folder = Path.Combine(Path.GetTempPath(), "clp-prof-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder + "Debug");
            // The file's contents are never used; only its existence matters, and
            // ProjectWithoutOutputFileIsNotProfiled deletes it.
            File.WriteAllText(folder + "Debug/demo.exe", string.Empty);
            // The script writes each argument, then the value of FOO, each followed by '|', into
            // args.txt in its working directory; with the arguments below, "a b" arrives as one
            // argument, giving "a b|-v|bar|".
            File.WriteAllText(folder + "target.sh", "#!/bin/sh\nprintf '%s|' \"$@\" \"$FOO\" > args.txt\n");
            // The wait makes sure the script is executable before any profile run tries to start
            // it; this needs a Unix chmod.
            Process.Start("chmod", "+x " + folder + "target.sh").WaitForExit();
            project = folder + "demo.vcxproj";
            File.WriteAllText(project,
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <ItemGroup><ProjectConfiguration Include=\"Debug|Win32\" /></ItemGroup>\n" +
                "  <PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Debug|Win32'\">\n" +
                "    <LocalDebuggerCommand>$(ProjectDir)target.sh</LocalDebuggerCommand>\n" +
                "    <LocalDebuggerCommandArguments>\"a b\" -v</LocalDebuggerCommandArguments>\n" +
                "    <LocalDebuggerEnvironment>FOO=bar</LocalDebuggerEnvironment>\n" +
                "  </PropertyGroup>\n" +
                "</Project>\n");
            // Clearing the singleton makes each test's first profile run become Session1.
            SessionManager.Instance.Clear();
        }

        public void Dispose()
        {
            SessionManager.Instance.Clear();
            Directory.Delete(folder, true);
        }

        private static Session Profile(Host host, ProfileType type)
        {
            DTE2 dte = host.Package.GetDTE();
            string exe = null, args = null, workingDir = null, environment = null, error = null;
            bool commandUsed = false, merge = false, go = false;
            // The values read from the project are passed back unchanged to
            // SetParametersForProfiling; error is used as the assertion message, so a refusal
            // shows its reason.
            Assert.True(SessionManager.Instance.GetParametersForProfiling(ref dte, ref exe, ref commandUsed, ref args,
                ref workingDir, ref merge, ref environment, ref error, ref go), error);
            SessionManager.Instance.SetParametersForProfiling(exe, commandUsed, args, workingDir, merge, environment);
            Session session;
            Assert.True(SessionManager.Instance.ProfileProject(ref dte, type, out error, out session), error);
            return session;
        }

        [Fact]
        public void CounterAndTraceRunsProfileTheProjectIntoNewSessions()
        {
            using (Host host = new Host(project))
            {
                Session counters = Profile(host, ProfileType.ptPerformance);
                Assert.Equal("Session1", counters.Name);
                Assert.Equal("demo", counters.GroupName);
                Assert.True(counters.IsLoaded);
                // The script is named target.sh, and the loaded data names it without its
                // extension.
                Assert.StartsWith("target,", counters.DataArray[1]);
                // This proves the quoted arguments and LocalDebuggerEnvironment from the project
                // reached the started process.
                Assert.Equal("a b|-v|bar|", File.ReadAllText(folder + "args.txt"));

                Session trace = Profile(host, ProfileType.ptAPITrace);
                // The counter session stays in the manager, so the trace run is numbered after it.
                Assert.Equal("Session2", trace.Name);
                Assert.EndsWith("cltrace.atp", trace.OutputFileName);
                Assert.True(trace.IsLoaded);
            }
        }

        [Fact]
        public void ProjectWithoutOutputFileIsNotProfiled()
        {
            File.Delete(folder + "Debug/demo.exe");
            using (Host host = new Host(project))
            {
                DTE2 dte = host.Package.GetDTE();
                string exe = null, args = null, workingDir = null, environment = null, error = null;
                bool commandUsed = false, merge = false, go = false;
                Assert.False(SessionManager.Instance.GetParametersForProfiling(ref dte, ref exe, ref commandUsed, ref args,
                    ref workingDir, ref merge, ref environment, ref error, ref go));
                // A missing output file is reported as build errors, and go stays false so no run
                // follows.
                Assert.Equal("Unable to profile the active project due to build errors.", error);
                Assert.False(go);
            }
        }

        [Fact]
        public void SummaryPagesOfATraceNameItsKernelsAndFailedCalls()
        {
            // The pages are named from the .atp file's name, so the asserts below expect
            // TraceFiles.Write to return a cltrace.atp inside folder.
            string atp = TraceFiles.Write(folder);
            using (Host host = new Host(project))
            {
                DTE2 dte = host.Package.GetDTE();
                string error;
                // The host is disposed before the pages are read; GenerateSummaryPages must
                // already have written them.
                Assert.True(SessionManager.Instance.GenerateSummaryPages(ref dte, atp, out error), error);
            }

            Assert.Contains("vadd", File.ReadAllText(folder + "cltrace.KernelSummary.html"));
            string bestPractices = File.ReadAllText(folder + "cltrace.BestPractices.html");
            Assert.Contains("clFinish", bestPractices);
            Assert.Contains("CL_INVALID_COMMAND_QUEUE", bestPractices);
        }
    }
}
