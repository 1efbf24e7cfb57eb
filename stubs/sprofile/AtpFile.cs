/*
 * Part of the stand-in for the profiler server (sprofile.exe): reads an API trace file (.atp) for
 * the summary pages, in the layout Session and TraceViewWrapper read. After the header (ended by a
 * line starting '='): per thread its id, a count and that many lines
 * "<result> = <clApi>(<p1>;<p2>;...)"; the timestamp marker; then per thread its id, a count and
 * that many lines "<apiId> <apiName> <cpuStart> <cpuEnd> [<cmdType> <CL_COMMAND_x> <queued>
 * <submit> <gpuStart> <gpuEnd> <queueId> <queueName> <ctxId> <ctxName> <device> <bytes> <kernel>
 * <globalWS> <localWS>]". Empty lines are skipped, as Session does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sprofile
{
    /// <summary>
    /// One line of the API section.
    /// </summary>
    internal class ApiCall
    {
        public uint Tid;
        public int Index;           // row in the thread's API trace list, from 0
        public string Result;
        public string Name;
        public string Parameters;
    }

    /// <summary>
    /// One timestamp line with valid host times; the command fields are set only for an enqueue
    /// call with valid device times.
    /// </summary>
    internal class TimedCall
    {
        public uint Tid;
        public int Seq;             // item in the thread's timeline branch, from 0
        public string Name;
        public ulong CpuStart;
        public ulong CpuEnd;
        public bool HasCommand;
        public long CommandType;    // command type - CL_COMMAND_NDRANGE_KERNEL (4592)
        public string CommandName;
        public ulong GpuStart;
        public ulong GpuEnd;
        public string QueueId;
        public string QueueName;
        public string ContextId;
        public string ContextName;
        public string Device;
        public ulong Bytes;
        public string Kernel;
        public string GlobalSize;
        public string LocalSize;

        /// <summary>
        /// Device time in ns; map and unmap commands may end when they start.
        /// </summary>
        public ulong GpuTime
        {
            get
            {
                return GpuEnd > GpuStart ? GpuEnd - GpuStart : 0;
            }
        }

        public bool IsKernel
        {
            get
            {
                return HasCommand && CommandType <= 1;
            }
        }

        public bool IsDataTransfer
        {
            get
            {
                return HasCommand && ((CommandType >= 3 && CommandType <= 12) || (CommandType >= 17 && CommandType <= 19));
            }
        }
    }

    internal class AtpFile
    {
        public List<ApiCall> Calls = new List<ApiCall>();
        public List<TimedCall> Times = new List<TimedCall>();

        public static bool IsTimestampMarker(string line)
        {
            return line.StartsWith("=====") && line.EndsWith("Timestamp Output=====");
        }

        public static AtpFile Read(string path)
        {
            string[] all = File.ReadAllLines(path);
            int start = Array.FindIndex(all, l => l.StartsWith("="));
            if (start < 0)
            {
                throw new InvalidDataException(path + ": no end of the header (a line starting '=')");
            }
            string[] lines = all.Skip(start + 1).Where(l => l.Length > 0).ToArray();

            AtpFile atp = new AtpFile();
            int i = 0;
            try
            {
                while (i < lines.Length && !IsTimestampMarker(lines[i]))
                {
                    uint tid = uint.Parse(lines[i++]);
                    int count = int.Parse(lines[i++]);
                    for (int k = 0; k < count; k++)
                    {
                        atp.Calls.Add(ParseCall(tid, k, lines[i++]));
                    }
                }
                for (i++; i + 1 < lines.Length;)
                {
                    uint tid = uint.Parse(lines[i++]);
                    int count = int.Parse(lines[i++]);
                    int seq = 0;
                    for (int k = 0; k < count && i < lines.Length; k++)
                    {
                        TimedCall call = ParseTimes(tid, seq, lines[i++]);
                        if (call != null)
                        {
                            atp.Times.Add(call);
                            seq++;
                        }
                    }
                }
            }
            catch (Exception exc) when (exc is FormatException || exc is OverflowException || exc is IndexOutOfRangeException)
            {
                throw new InvalidDataException(string.Format("{0}: cannot read line {1} after the header", path, i));
            }
            return atp;
        }

        private static ApiCall ParseCall(uint tid, int index, string line)
        {
            int eq = line.IndexOf('=');
            int open = line.IndexOf('(');
            int close = line.LastIndexOf(')');
            if (eq < 0 || open < eq || close < open)
            {
                throw new FormatException();
            }
            ApiCall call = new ApiCall();
            call.Tid = tid;
            call.Index = index;
            call.Result = line.Substring(0, eq).Trim();
            call.Name = line.Substring(eq + 1, open - eq - 1).Trim();
            call.Parameters = line.Substring(open + 1, close - open - 1);
            return call;
        }

        /// <summary>
        /// Null for a line the timeline drops (too short, or host times invalid). Device times are
        /// checked as TraceViewWrapper.LoadTimeline checks them; a call failing that keeps its
        /// host times but no command.
        /// </summary>
        private static TimedCall ParseTimes(uint tid, int seq, string line)
        {
            string[] t = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length < 4)
            {
                return null;
            }
            TimedCall call = new TimedCall();
            call.Tid = tid;
            call.Seq = seq;
            call.Name = t[1];
            call.CpuStart = ulong.Parse(t[2]);
            call.CpuEnd = ulong.Parse(t[3]);
            if (call.CpuStart == 0 || call.CpuEnd < call.CpuStart)
            {
                return null;
            }

            int api = int.Parse(t[0]);
            if (((api >= 52 && api <= 72) || (api >= 101 && api <= 103)) && t.Length >= 16)
            {
                ulong queued = ulong.Parse(t[6]);
                ulong submit = ulong.Parse(t[7]);
                call.GpuStart = ulong.Parse(t[8]);
                call.GpuEnd = ulong.Parse(t[9]);
                bool noDuration = call.GpuEnd <= call.GpuStart && (api < 63 || api > 65);
                if (!noDuration && queued < submit && submit < call.GpuStart)
                {
                    call.HasCommand = true;
                    call.CommandType = long.Parse(t[4]) - 4592;
                    call.CommandName = t[5];
                    call.QueueId = t[10];
                    call.QueueName = t[11];
                    call.ContextId = t[12];
                    call.ContextName = t[13];
                    call.Device = t[14];
                    ulong.TryParse(t[15], out call.Bytes);
                    if (t.Length >= 19)
                    {
                        call.Kernel = t[16];
                        call.GlobalSize = t[17];
                        call.LocalSize = t[18];
                    }
                }
            }
            return call;
        }
    }
}
