/*
 * Stand-in for the profiler server the package runs (sprofile.exe; the real one drives a GPU, a
 * device these machines lack). It takes the command lines SessionManager builds: a counter run
 * (--perfcounter) or a trace run (--apitrace) of the target program, the trace summary pages
 * (--tracesummary --atpfile) and the occupancy page (--occupancydisplay --outputfile). Without a
 * GPU, the stand-in device reports a counter run as one dispatch of the whole program, with every
 * hardware counter 0, and a trace run as the program's thread making no API calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Sprofile
{
    /// <summary>
    /// The options of one command line; null or false when not given.
    /// </summary>
    internal class Options
    {
        public string OutputFile;       // -o, or --outputfile for the occupancy page
        public bool PerfCounter;        // --perfcounter
        public bool ApiTrace;           // --apitrace
        public bool TraceSummary;       // --tracesummary
        public string CounterFile;      // -c: one counter name a line
        public string WorkingDir;       // -w
        public bool NoMergeEnv;         // -f: the -E variables replace the environment
        public string EnvFile;          // -E: NAME=value lines
        public string AtpFile;          // --atpfile
        public string OccupancyInput;   // --occupancydisplay: Key=Value lines
        public string Exe;              // the first argument that is not an option
        public string ExeArgs = string.Empty;   // everything after it, as the target's command line
    }

    internal static class Program
    {
        /// <summary>
        /// Written as ProfilerVersion and TraceFileVersion; TraceViewWrapper.LoadAPIInfo refuses a
        /// trace file newer than the package's product version (2.5.0).
        /// </summary>
        public const string Version = "2.5";

        /// <summary>
        /// The line TraceViewWrapper.LoadAPIInfo compares with: it ends the API section of a trace
        /// file and starts the timestamp section.
        /// </summary>
        public const string TimestampMarker = "=====AMD APP Profiler Timestamp Output=====";

        /// <summary>
        /// Ends the header of a trace file: Session reads properties up to a line starting '='.
        /// </summary>
        public const string TraceHeaderEnd = "=====API Trace Output=====";

        public static int Main(string[] args)
        {
            try
            {
                Options options = Parse(args);
                if (options.OccupancyInput != null)
                {
                    if (options.OutputFile == null)
                    {
                        throw new ArgumentException("--occupancydisplay needs --outputfile");
                    }
                    OccupancyPage.Write(LocalPath(options.OccupancyInput), LocalPath(options.OutputFile));
                    return 0;
                }
                if (options.PerfCounter || options.ApiTrace)
                {
                    return Profile(options);
                }
                if (options.TraceSummary && options.AtpFile != null)
                {
                    SummaryPages.Write(LocalPath(options.AtpFile));
                    return 0;
                }
                throw new ArgumentException("nothing to do");
            }
            catch (ArgumentException exc)
            {
                Console.Error.WriteLine("sprofile: " + exc.Message);
                Console.Error.WriteLine("usage: sprofile -o OUT (--perfcounter [-c COUNTERS] | --apitrace [--tracesummary]) -w DIR [-f] [-E ENVFILE] EXE [ARGS]");
                Console.Error.WriteLine("       sprofile --tracesummary --atpfile ATP");
                Console.Error.WriteLine("       sprofile --occupancydisplay IN --outputfile OUT");
                return 2;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("sprofile: " + exc.Message);
                return 1;
            }
        }

        private static Options Parse(string[] args)
        {
            Options options = new Options();
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("-"); i++)
            {
                switch (args[i])
                {
                    case "-o":
                    case "--outputfile":
                        options.OutputFile = Value(args, ref i);
                        break;
                    case "--perfcounter":
                        options.PerfCounter = true;
                        break;
                    case "--apitrace":
                        options.ApiTrace = true;
                        break;
                    case "--tracesummary":
                        options.TraceSummary = true;
                        break;
                    case "-c":
                        options.CounterFile = Value(args, ref i);
                        break;
                    case "-w":
                        options.WorkingDir = Value(args, ref i);
                        break;
                    case "-f":
                        options.NoMergeEnv = true;
                        break;
                    case "-E":
                        options.EnvFile = Value(args, ref i);
                        break;
                    case "--atpfile":
                        options.AtpFile = Value(args, ref i);
                        break;
                    case "--occupancydisplay":
                        options.OccupancyInput = Value(args, ref i);
                        break;
                    case "-k":
                    case "--interval":
                    case "--maxapicalls":
                    case "--apirulesfile":
                    case "--apifilterfile":
                        // What to keep of kernels, the trace limits, rules and filter: nothing
                        // here is traced, so the value is read and ignored.
                        Value(args, ref i);
                        break;
                    case "--timeout":
                    case "--ret":
                    case "--sym":
                    case "--nocollapse":
                    case "--occupancy":
                        break;
                    default:
                        throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (i < args.Length)
            {
                options.Exe = args[i];
                // The package passes the target's arguments as one quoted string (Util.
                // ProcessCmdLineArgsStr), so the rest of the line is the target's command line.
                options.ExeArgs = string.Join(" ", args, i + 1, args.Length - i - 1);
            }
            return options;
        }

        private static string Value(string[] args, ref int i)
        {
            if (i + 1 >= args.Length)
            {
                throw new ArgumentException(args[i] + " needs a value");
            }
            return args[++i];
        }

        /// <summary>
        /// The package writes Windows paths; where '/' is the separator, backslashes become '/'.
        /// </summary>
        public static string LocalPath(string path)
        {
            if (Path.DirectorySeparatorChar == '/')
            {
                return path.Replace('\\', '/');
            }
            return path;
        }

        /// <summary>
        /// Runs the target in the -w folder with the -E environment, waits for it, then writes the
        /// counter (.csv) or trace (.atp) result to the -o file. A target that cannot be started
        /// gives exit code 1, a message on stderr and no result file.
        /// </summary>
        private static int Profile(Options options)
        {
            if (options.OutputFile == null || options.Exe == null)
            {
                throw new ArgumentException("-o and the program to run are needed");
            }
            string exe = Path.GetFullPath(LocalPath(options.Exe));
            ProcessStartInfo startInfo = new ProcessStartInfo(exe, options.ExeArgs);
            startInfo.UseShellExecute = false;
            if (!string.IsNullOrEmpty(options.WorkingDir))
            {
                startInfo.WorkingDirectory = LocalPath(options.WorkingDir);
            }
            if (options.NoMergeEnv)
            {
                startInfo.EnvironmentVariables.Clear();
            }
            if (options.EnvFile != null)
            {
                foreach (string line in File.ReadAllLines(LocalPath(options.EnvFile)))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        startInfo.EnvironmentVariables[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                    }
                }
            }

            Stopwatch watch = Stopwatch.StartNew();
            Process process;
            try
            {
                // Mono starts a program even in a missing folder; Windows refuses, and so does this.
                if (startInfo.WorkingDirectory.Length > 0 && !Directory.Exists(startInfo.WorkingDirectory))
                {
                    throw new DirectoryNotFoundException("no folder " + startInfo.WorkingDirectory);
                }
                process = Process.Start(startInfo);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("sprofile: cannot start {0}: {1}", exe, exc.Message);
                return 1;
            }
            int processId = process.Id;
            process.WaitForExit();
            watch.Stop();

            string outputFile = Path.GetFullPath(LocalPath(options.OutputFile));
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            if (options.PerfCounter)
            {
                WriteCounterFile(options, outputFile, exe, processId, watch.Elapsed.TotalMilliseconds);
            }
            else
            {
                WriteTraceFile(outputFile, exe, processId);
                if (options.TraceSummary)
                {
                    SummaryPages.Write(outputFile);
                }
            }
            return 0;
        }

        /// <summary>
        /// '#Key=Value' lines, the column header, then one row for the whole run, separated by the
        /// culture's list separator as SessionControl splits them.
        /// </summary>
        private static void WriteCounterFile(Options options, string outputFile, string exe, int processId, double milliseconds)
        {
            List<string> columns = new List<string> { "Method", "ExecutionOrder", "ThreadID", "CallIndex", "GlobalWorkSize", "WorkGroupSize", "Time" };
            List<string> values = new List<string> { Path.GetFileNameWithoutExtension(exe), "1", processId.ToString(), "0", "{1 1 1}", "{1 1 1}",
                milliseconds.ToString("F5", CultureInfo.CurrentCulture) };
            if (options.CounterFile != null)
            {
                foreach (string line in File.ReadAllLines(LocalPath(options.CounterFile)))
                {
                    string counter = line.Trim();
                    if (counter.Length > 0 && !columns.Contains(counter))
                    {
                        columns.Add(counter);
                        values.Add("0");
                    }
                }
            }

            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator.Substring(0, 1);
            File.WriteAllLines(outputFile, new string[]
            {
                "#ProfilerVersion=" + Version,
                "#Application=" + exe,
                string.Join(separator, columns),
                string.Join(separator, values)
            });
        }

        /// <summary>
        /// Header, then per thread its id and its API calls (none), the timestamp marker, then per
        /// thread its id and its timestamp lines (none).
        /// </summary>
        private static void WriteTraceFile(string outputFile, string exe, int processId)
        {
            File.WriteAllLines(outputFile, new string[]
            {
                "TraceFileVersion=" + Version,
                "Application=" + exe,
                TraceHeaderEnd,
                processId.ToString(),
                "0",
                TimestampMarker,
                processId.ToString(),
                "0"
            });
        }
    }
}
