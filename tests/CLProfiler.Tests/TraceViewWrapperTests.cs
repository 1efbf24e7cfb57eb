/*
 * Loads the shared trace fixture into the trace view wrapper and checks the timeline branches, the
 * per-thread API grids and the links between them. The constructor builds a loaded session and a
 * timeline for each test and records every entry the wrapper reports as having an invalid
 * timestamp. Grid clicks and browser navigation are raised by invoking the controls' protected
 * handlers through reflection. The results are read back as timeline zoom positions and grid
 * selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AMD.GDTControls.Timeline;
using AMD.GDTControls.TraceView;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class TraceViewWrapperTests : IDisposable
    {
        private readonly string folder;
        private readonly TraceViewWrapper wrapper = new TraceViewWrapper();
        private readonly List<string> invalidEntries = new List<string>();
        private readonly TraceView traceView;

        public TraceViewWrapperTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "clp-tv-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            string atp = TraceFiles.Write(folder);
            // The best practices page gives the trace view a summary page, whose links the last
            // test follows.
            File.WriteAllText(folder + "cltrace.BestPractices.html", "<html></html>");
            TraceSession session = new TraceSession("Session1", folder, folder, atp, "demo");
            string error;
            Assert.True(session.Load(out error));
            // Subscribed before LoadTimeline, because the invalid line is reported while loading.
            wrapper.InvalidTimestampEvent += invalidEntries.Add;
            // A real size gives the timeline a row width to zoom against.
            wrapper.Size = new System.Drawing.Size(800, 600);
            Assert.True(wrapper.LoadTimeline(session));
            // The wrapper's first child is expected to be the trace view itself.
            traceView = (TraceView)wrapper.Controls[0];
        }

        public void Dispose()
        {
            wrapper.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each match before its own descendants.
        /// </summary>
        internal static IEnumerable<T> All<T>(Control control) where T : Control
        {
            foreach (Control child in control.Controls)
            {
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (T found in All<T>(child))
                {
                    yield return found;
                }
            }
        }

        [Fact]
        public void LoadTimelineBuildsBranchTreeAndOneRowPerCall()
        {
            TimelineControl timeline = traceView.Timeline;
            Assert.NotNull(timeline.GetBranchByName("Host", false));
            // Thread 1234 has four calls but only three timeline items, because the call with the
            // invalid timestamp is left out of the timeline.
            Assert.Equal(3, timeline.GetBranchByName("Host Thread 1234", false).TimelineItems.Count);
            Assert.Single(timeline.GetBranchByName("Host Thread 5678", false).TimelineItems);
            TimelineBranch queue = timeline.GetBranchByName("Queue 1 - Tahiti (q1)", false);
            // The queue branch sits under its context, which in turn sits under the OpenCL branch.
            Assert.Equal("Context 1 (ctx1)", queue.Parent.Text);
            Assert.Equal("OpenCL", queue.Parent.Parent.Text);
            Assert.Equal("vadd", timeline.GetBranchByName("Kernel Execution", false).TimelineItems[0].Text);
            Assert.Single(timeline.GetBranchByName("Data Transfer", false).TimelineItems);
            Assert.Equal("Setup", timeline.GetBranchByName("Phases", false).TimelineItems[0].Text);

            Dictionary<string, int> rows = All<TabPage>(traceView).Where(p => p.Text.StartsWith("Host Thread"))
                .ToDictionary(p => p.Text, p => All<DataGridView>(p).Single().RowCount);
            // The grid still lists all four calls, including the one with the invalid timestamp.
            Assert.Equal(4, rows["Host Thread 1234"]);
            Assert.Equal(1, rows["Host Thread 5678"]);
        }

        [Fact]
        public void InvalidTimestampLineIsReported()
        {
            Assert.Equal(new[] { TraceFiles.InvalidLine }, invalidEntries);
        }

        [Fact]
        public void CurveWithOneSampleDrawsWithoutFailing()
        {
            TimelineItemCurve curve = new TimelineItemCurve(traceView.Timeline.GetBranchByName("Host", false));
            // A single sample gives no pair of points to join, which is the case the drawing must
            // get through.
            curve.AddTimestampValuePair(1800, 1);
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, 100))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                curve.Draw(g);
            }
        }

        [Fact]
        public void DeviceBlockLinkZoomsTimelineToTheGpuItem()
        {
            TabPage page = All<TabPage>(traceView).First(p => p.Text == "Host Thread 1234");
            DataGridView grid = All<DataGridView>(page).Single();
            MethodInfo click = typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Column 4 of row 2, the kernel enqueue and third call of thread 1234, holds the
            // device block link; calling the protected handler raises the event without a mouse.
            click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(4, 2) });

            TimelineControl timeline = traceView.Timeline;
            int start = timeline.ToGUIPositionX(1800);
            int end = timeline.ToGUIPositionX(2000);
            // The kernel's device block from 1800 to 2000 must now fill more than half the row,
            // showing that the timeline zoomed to it.
            Assert.True(end - start > timeline.RowWidth / 2, string.Format("kernel block spans {0}..{1} of {2}", start, end, timeline.RowWidth));
        }

        [Fact]
        public void SummaryLinksFocusTheKernelAndSelectTheFailedCall()
        {
            SummaryView summary = All<SummaryView>(traceView).Single();
            WebBrowser browser = All<WebBrowser>(summary).Single();
            MethodInfo navigated = typeof(WebBrowser).GetMethod("OnNavigated", BindingFlags.NonPublic | BindingFlags.Instance);
            string page = new Uri(folder + "cltrace.BestPractices.html").AbsoluteUri;

            // The query names the thread and a zero-based call index; seqid 2 is the kernel, and
            // view=timeline zooms to it.
            navigated.Invoke(browser, new object[] { new WebBrowserNavigatedEventArgs(new Uri(page + "?tid=1234&seqid=2&view=timeline")) });
            TimelineControl timeline = traceView.Timeline;
            Assert.True(timeline.ToGUIPositionX(2000) - timeline.ToGUIPositionX(1800) > timeline.RowWidth / 2);

            // seqid 3 is the failed clFinish call, and view=trace selects its tab and grid row 3.
            navigated.Invoke(browser, new object[] { new WebBrowserNavigatedEventArgs(new Uri(page + "?tid=1234&seqid=3&view=trace")) });
            TabPage thread = All<TabPage>(traceView).First(p => p.Text == "Host Thread 1234");
            Assert.Same(thread, ((TabControl)thread.Parent).SelectedTab);
            Assert.Equal(3, All<DataGridView>(thread).Single().SelectedRows.Cast<DataGridViewRow>().Single().Index);
        }
    }
}
