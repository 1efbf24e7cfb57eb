/*
 * Finds the summary pages that the profiler server writes beside an API trace result
 * (<result name>.APISummary.html and so on) and names them for SummaryView: SummaryPagesMap maps
 * each page name to the URL of its file, SummaryPagesMapReverse maps the file name, as it ends the
 * browser's URL, back to the page name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorbeVan.CLProfiler
{
    public class CLSummarizer
    {
        /// <summary>
        /// File name endings of the summary pages and their page names, in list order.
        /// </summary>
        private static readonly string[,] summaryPages =
        {
            { "APISummary.html", "API Summary" },
            { "ContextSummary.html", "Context Summary" },
            { "KernelSummary.html", "Kernel Summary" },
            { "Top10KernelSummary.html", "Top10 Kernel Summary" },
            { "Top10DataTransferSummary.html", "Top10 Data Transfer Summary" },
            { "BestPractices.html", "Warning(s)/Error(s)" }
        };

        private Session session;

        public CLSummarizer(Session session)
        {
            this.session = session;
            SummaryPagesMap = new Dictionary<string, string>();
            SummaryPagesMapReverse = new Dictionary<string, string>();
        }

        /// <summary>
        /// Page name to the URL of its file.
        /// </summary>
        public Dictionary<string, string> SummaryPagesMap { get; private set; }

        /// <summary>
        /// Escaped file name to page name.
        /// </summary>
        public Dictionary<string, string> SummaryPagesMapReverse { get; private set; }

        /// <summary>
        /// True when the best practices page, which lists the warnings and errors, exists.
        /// </summary>
        public bool HasErrorWarningPage { get; private set; }

        /// <summary>
        /// Lists the summary pages present beside the session's result file.
        /// </summary>
        public void CreateSummaryPages()
        {
            SummaryPagesMap.Clear();
            SummaryPagesMapReverse.Clear();
            HasErrorWarningPage = false;

            string strPrefix = session.OutputDirectory + Path.GetFileNameWithoutExtension(session.OutputFileName) + ".";
            for (int i = 0; i < summaryPages.GetLength(0); i++)
            {
                string strFile = strPrefix + summaryPages[i, 0];
                if (!File.Exists(strFile))
                {
                    continue;
                }

                string strPageName = summaryPages[i, 1];
                SummaryPagesMap.Add(strPageName, Util.GetURLFromFileName(strFile));
                SummaryPagesMapReverse.Add(Uri.EscapeUriString(Path.GetFileName(strFile)), strPageName);
                if (summaryPages[i, 0] == "BestPractices.html")
                {
                    HasErrorWarningPage = true;
                }
            }
        }
    }
}
