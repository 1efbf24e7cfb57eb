/*
 * Part of the stand-in for the profiler server (sprofile.exe): the trace summary pages of
 * --tracesummary, computed from an .atp file and written beside it as <atp name>.<Page>.html, the
 * page names TraceSession.IsAdditionalFile looks for. Links back into the trace take the form
 * SummaryView handles: <page>?tid=<thread>&seqid=<index>&view=timeline (the device block in the
 * timeline) or view=trace (the row in the thread's API trace list).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Sprofile
{
    internal static class SummaryPages
    {
        public static void Write(string atpPath)
        {
            AtpFile atp = AtpFile.Read(atpPath);
            string prefix = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(atpPath)), Path.GetFileNameWithoutExtension(atpPath) + ".");
            List<TimedCall> kernels = atp.Times.Where(c => c.IsKernel).ToList();
            List<TimedCall> transfers = atp.Times.Where(c => c.IsDataTransfer).ToList();

            // Per API: calls counted in the API section, host time summed from the timestamps.
            List<string[]> rows = atp.Calls.GroupBy(c => c.Name)
                .Select(g => new { Name = g.Key, Count = g.Count(), Total = Ms(atp.Times.Where(t => t.Name == g.Key).Sum(t => (double)(t.CpuEnd - t.CpuStart))) })
                .OrderByDescending(a => a.Total)
                .Select(a => new string[] { Encode(a.Name), a.Count.ToString(), FormatMs(a.Total), FormatMs(a.Total / a.Count) }).ToList();
            WritePage(prefix + "APISummary.html",
                new Table("API Summary", new string[] { "API Name", "# Calls", "Total Time (ms)", "Avg Time (ms)" }, rows));

            // Contexts, then their queues, from the enqueued commands.
            string[] commandColumns = { "# Kernels", "Kernel Time (ms)", "# Data Transfers", "Bytes Transferred", "Transfer Time (ms)" };
            List<TimedCall> commands = atp.Times.Where(c => c.HasCommand).ToList();
            rows = commands.GroupBy(c => c.ContextId).Select(g => new string[]
            {
                Encode(g.Key), Encode(g.First().ContextName), g.Select(c => c.QueueId).Distinct().Count().ToString(),
                Encode(string.Join(", ", g.Select(c => c.Device).Distinct()))
            }.Concat(CommandCells(g)).ToArray()).ToList();
            List<string[]> queueRows = commands.GroupBy(c => c.QueueId).Select(g => new string[]
            {
                Encode(g.Key), Encode(g.First().QueueName), Encode(g.First().ContextId), Encode(g.First().Device)
            }.Concat(CommandCells(g)).ToArray()).ToList();
            WritePage(prefix + "ContextSummary.html",
                new Table("Context Summary", new string[] { "Context ID", "Context", "# Queues", "Devices" }.Concat(commandColumns).ToArray(), rows),
                new Table("Command Queues", new string[] { "Queue ID", "Queue", "Context ID", "Device" }.Concat(commandColumns).ToArray(), queueRows));

            // Kernels by name and device, longest total first.
            rows = kernels.GroupBy(c => c.Kernel + "\n" + c.Device).OrderByDescending(g => GpuMs(g)).Select(g => new string[]
            {
                Encode(g.First().Kernel), Encode(g.First().Device), g.Count().ToString(), FormatMs(GpuMs(g)), FormatMs(GpuMs(g) / g.Count()),
                FormatMs(g.Max(c => Ms(c.GpuTime))), FormatMs(g.Min(c => Ms(c.GpuTime)))
            }).ToList();
            WritePage(prefix + "KernelSummary.html",
                new Table("Kernel Summary", new string[] { "Kernel Name", "Device", "# Calls", "Total Time (ms)", "Avg Time (ms)", "Max Time (ms)", "Min Time (ms)" }, rows));

            // The ten longest kernels and data transfers, linked to their device blocks.
            string page = prefix + "Top10KernelSummary.html";
            rows = kernels.OrderByDescending(c => c.GpuTime).Take(10).Select(c => new string[]
            {
                Link(page, c.Tid, c.Seq, "timeline", c.Kernel), Encode(c.Device), c.Tid.ToString(), c.Seq.ToString(),
                Encode(c.GlobalSize), Encode(c.LocalSize), FormatMs(Ms(c.GpuTime))
            }).ToList();
            WritePage(page,
                new Table("Top 10 Kernel Summary", new string[] { "Kernel Name", "Device", "Thread ID", "Call Index", "Global Work Size", "Work Group Size", "Time (ms)" }, rows));

            page = prefix + "Top10DataTransferSummary.html";
            rows = transfers.OrderByDescending(c => c.GpuTime).Take(10).Select(c => new string[]
            {
                Link(page, c.Tid, c.Seq, "timeline", c.CommandName), Encode(c.Device), c.Tid.ToString(), c.Seq.ToString(),
                c.Bytes.ToString(), FormatMs(Ms(c.GpuTime))
            }).ToList();
            WritePage(page,
                new Table("Top 10 Data Transfer Summary", new string[] { "Command", "Device", "Thread ID", "Call Index", "Size (bytes)", "Time (ms)" }, rows));

            // Calls returning an error code, linked to their rows in the API trace; the page exists
            // only when there are some.
            page = prefix + "BestPractices.html";
            rows = atp.Calls.Where(c => IsError(c.Result)).Select(c => new string[]
            {
                c.Tid.ToString(), c.Index.ToString(), Link(page, c.Tid, c.Index, "trace", c.Name), Encode(c.Result), Encode(c.Parameters)
            }).ToList();
            if (rows.Count > 0)
            {
                WritePage(page,
                    new Table("Warning(s)/Error(s)", new string[] { "Thread ID", "Call Index", "API Name", "Result", "Parameters" }, rows));
            }
            else if (File.Exists(page))
            {
                File.Delete(page);
            }
        }

        /// <summary>
        /// Kernel count and time, data transfer count, bytes and time of some commands.
        /// </summary>
        private static string[] CommandCells(IEnumerable<TimedCall> commands)
        {
            List<TimedCall> kernels = commands.Where(c => c.IsKernel).ToList();
            List<TimedCall> transfers = commands.Where(c => c.IsDataTransfer).ToList();
            return new string[]
            {
                kernels.Count.ToString(), FormatMs(GpuMs(kernels)),
                transfers.Count.ToString(), transfers.Sum(c => (double)c.Bytes).ToString(CultureInfo.InvariantCulture), FormatMs(GpuMs(transfers))
            };
        }

        /// <summary>
        /// An OpenCL error code (a CL_ name other than CL_SUCCESS, or a negative number); handles
        /// and other values returned by the API are not errors.
        /// </summary>
        private static bool IsError(string result)
        {
            int code;
            return (result.StartsWith("CL_") && result != "CL_SUCCESS") || (int.TryParse(result, out code) && code < 0);
        }

        private static double Ms(double nanoseconds)
        {
            return nanoseconds / 1e6;
        }

        private static double GpuMs(IEnumerable<TimedCall> calls)
        {
            return Ms(calls.Sum(c => (double)c.GpuTime));
        }

        private static string FormatMs(double value)
        {
            return value.ToString("0.00000", CultureInfo.InvariantCulture);
        }

        internal static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// The start of a page with this title, up to its body.
        /// </summary>
        internal static StringBuilder Head(string title)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + Encode(title) + "</title>");
            html.AppendLine("<style>body{font-family:sans-serif;font-size:small}table{border-collapse:collapse}"
                + "th,td{border:1px solid #999;padding:2px 6px;text-align:left}th{background:#ddd}</style></head><body>");
            return html;
        }

        private static string Link(string page, uint tid, int seqid, string view, string text)
        {
            return string.Format("<a href=\"{0}?tid={1}&amp;seqid={2}&amp;view={3}\">{4}</a>",
                Encode(Path.GetFileName(page)), tid, seqid, view, Encode(text));
        }

        private class Table
        {
            public Table(string title, string[] columns, List<string[]> rows)
            {
                Title = title;
                Columns = columns;
                Rows = rows;
            }

            public string Title;
            public string[] Columns;
            public List<string[]> Rows;   // cells already HTML
        }

        /// <summary>
        /// A page of tables, titled by its first.
        /// </summary>
        private static void WritePage(string path, params Table[] tables)
        {
            StringBuilder html = Head(tables[0].Title);
            foreach (Table table in tables)
            {
                html.AppendLine("<h2>" + Encode(table.Title) + "</h2>");
                if (table.Rows.Count == 0)
                {
                    html.AppendLine("<p>None in this trace.</p>");
                    continue;
                }
                html.AppendLine("<table><tr><th>" + string.Join("</th><th>", table.Columns.Select(Encode)) + "</th></tr>");
                foreach (string[] row in table.Rows)
                {
                    html.AppendLine("<tr><td>" + string.Join("</td><td>", row) + "</td></tr>");
                }
                html.AppendLine("</table>");
            }
            html.AppendLine("</body></html>");
            File.WriteAllText(path, html.ToString());
        }
    }
}
