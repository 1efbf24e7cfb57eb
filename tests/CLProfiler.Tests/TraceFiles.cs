/*
 * Builds the shared trace fixture used by the session manager and trace view tests. It writes
 * fixed file contents into a folder the caller gives and returns the trace file path. All files
 * share the base name "cltrace", so a session opened from the trace file can find the perf marker
 * and stack trace files next to it.
 */
using System.IO;
using System.Linq;

namespace LorbeVan.CLProfiler.Tests
{
    /// <summary>
    /// Writes a small API trace result with its perf marker and symbol files: two host threads, a
    /// buffer write and a kernel with valid device times, one call with an invalid host time.
    /// </summary>
    public static class TraceFiles
    {
        /// <summary>
        /// Public so tests can compare the entries reported as invalid with this exact line.
        /// </summary>
        public const string InvalidLine = "51 clFinish 0 2100";

        public static string Write(string folder)
        {
            string atp = Path.Combine(folder, "cltrace.atp");
            // Each thread block is the thread id, its call count and then that many lines, first
            // in the API section and again in the timestamp section, so thread 1234 has 4 calls
            // and thread 5678 has 1.
            File.WriteAllLines(atp, new[]
            {
                "TraceFileVersion=2.5",
                "Application=/tmp/vadd.exe",
                "=====API Trace Output=====",
                "1234",
                "4",
                "0x1 = clCreateBuffer(0x10;CL_MEM_READ_ONLY;4096;NULL;CL_SUCCESS)",
                "CL_SUCCESS = clEnqueueWriteBuffer(0x20;0x1;CL_TRUE;0;4096;0x30;0;NULL;NULL)",
                "CL_SUCCESS = clEnqueueNDRangeKernel(0x20;0x40;1;NULL;{1024};{64};0;NULL;NULL)",
                "CL_INVALID_COMMAND_QUEUE = clFinish(0x20)",
                "5678",
                "1",
                "CL_SUCCESS = clGetPlatformIDs(1;0x50;NULL)",
                "=====AMD APP Profiler Timestamp Output=====",
                "1234",
                "4",
                "13 clCreateBuffer 1000 1100",
                "54 clEnqueueWriteBuffer 1200 1300 4596 CL_COMMAND_WRITE_BUFFER 1250 1260 1400 1500 1 q1 1 ctx1 Tahiti 4096",
                "66 clEnqueueNDRangeKernel 1600 1700 4592 CL_COMMAND_NDRANGE_KERNEL 1650 1660 1800 2000 1 q1 1 ctx1 Tahiti 0 vadd {1024} {64}",
                InvalidLine,
                "5678",
                "1",
                "0 clGetPlatformIDs 900 950",
                "",
            });
            // The begin line names the marker "Setup" and its group "Phases", which the trace view
            // test expects as a timeline branch and its item.
            File.WriteAllLines(Path.Combine(folder, "cltrace.clperfmarker"), new[]
            {
                "=====AMD APP Profiler clPerfMarker Output=====",
                "CLPerfMarkerFileVersion=2.5",
                "1234",
                "2",
                "clBeginPerfMarker Setup 1000 Phases",
                "clEndPerfMarker 1550",
            });
            File.WriteAllLines(Path.Combine(folder, "cltrace.st"), new[]
            {
                "=====AMD APP Profiler Stack trace Output=====",
                "StackTraceFileVersion=2.5",
                "1234",
                "2",
                "clCreateBuffer main 12 " + Path.Combine(folder, "vadd.cpp"),
                "clEnqueueWriteBuffer main 14 " + Path.Combine(folder, "vadd.cpp"),
            });
            // The source file gets exactly 14 lines, so both referenced lines exist.
            File.WriteAllLines(Path.Combine(folder, "vadd.cpp"), Enumerable.Range(1, 14).Select(n => "// line " + n));
            return atp;
        }
    }
}
