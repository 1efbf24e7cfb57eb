/*
 * Checks that the summary view lists the summary pages found beside a trace file and picks which
 * one opens first. The constructor writes a minimal trace file and three empty HTML pages named
 * after it. The test then adds a best practices page and checks that the warning page takes over.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class SummaryViewTests : IDisposable
    {
        private readonly string folder;

        public SummaryViewTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "clp-sum-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            File.WriteAllLines(folder + "cltrace.atp", new[] { "TraceFileVersion=2.5", "Application=/tmp/a.exe", "=====" });
            foreach (string page in new[] { "APISummary", "ContextSummary", "KernelSummary" })
            {
                File.WriteAllText(folder + "cltrace." + page + ".html", "<html></html>");
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static ToolStripComboBox PageList(SummaryView view)
        {
            // Relies on the view's layout: its second child is the tool strip, and the strip's
            // third item is the page list.
            return (ToolStripComboBox)((ToolStrip)view.Controls[1]).Items[2];
        }

        [Fact]
        public void InitListsPagesAndOpensWarningPageOrElseContextPage()
        {
            TraceSession session = new TraceSession("Session1", folder, folder, folder + "cltrace.atp", "demo");
            SummaryView view = new SummaryView();
            Assert.True(view.Init(session));
            Assert.False(view.HasErrorWarningPage);
            Assert.Equal(3, PageList(view).Items.Count);
            // Without a warnings page, the context summary is the one opened.
            Assert.Equal("Context Summary", PageList(view).SelectedItem);

            // The warnings page follows the same "cltrace.<page>.html" naming; adding it makes
            // four pages, and it is opened first.
            File.WriteAllText(folder + "cltrace.BestPractices.html", "<html></html>");
            view = new SummaryView();
            Assert.True(view.Init(session));
            Assert.True(view.HasErrorWarningPage);
            Assert.Equal(4, PageList(view).Items.Count);
            Assert.Equal("Warning(s)/Error(s)", PageList(view).SelectedItem);
        }
    }
}
