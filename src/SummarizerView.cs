/*
 * Displays the HTML summary pages that CLSummarizer builds for a session, in a WebBrowser under a
 * toolbar with Previous, Next and a page list. Init creates the summarizer and lists the page
 * names from SummaryPagesMap, which maps page name to URL. It then opens the warning/error page,
 * or else the context summary. Picking a page in the list navigates to it. Previous and Next
 * instead clear enableNav, so the title change that follows lets UpdateNavBar select the matching
 * entry through SummaryPagesMapReverse without a second navigation. Every navigation is also
 * scanned for tid and seqid query fields, which raise the timeline or API trace event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// This delegate is used for timeline view invoking
    /// </summary>
    public delegate void OnShowTimelineViewHyperlinkClicked(uint threadId, uint seqId);

    /// <summary>
    /// This delegate is used for api-trace view invoking
    /// </summary>
    public delegate void OnShowAPITraceViewHyperlinkClicked(uint threadId, uint seqId);

    /// <summary>
    /// This class encapsulate the functionality of the control
    /// that displayes the summary as html pages
    /// </summary>
    public class SummaryView : Panel
    {
        #region Event Handling

        /// <summary>
        /// Subscribe and unsubscribe timeline view invoking command
        /// </summary>
        public event OnShowTimelineViewHyperlinkClicked ShowTimelineViewHyperlinkClickedEvent;

        /// <summary>
        /// Subscribe and unsubscribe api-trace view invoking command
        /// </summary>
        public event OnShowAPITraceViewHyperlinkClicked ShowAPITraceViewHyperlinkClickedEvent;

        #endregion Event Handling

        #region Data Members

        /// <summary>
        /// ToolStrip to allow page navigation
        /// </summary>
        private ToolStrip toolStrip;

        /// <summary>
        /// Button to navigate to the next page
        /// </summary>
        private ToolStripButton toolStripButtonNext;

        /// <summary>
        /// Button to navigate to the previous page
        /// </summary>
        private ToolStripButton toolStripButtonPrev;

        /// <summary>
        /// Combo box to display the list of summary pages
        /// </summary>
        private ToolStripComboBox toolStripComboBox;

        /// <summary>
        /// Browser control to render a web addressable object
        /// </summary>
        private WebBrowser webBrowser;

        /// <summary>
        /// Summarizer object to hold the summary output
        /// </summary>
        private CLSummarizer summarizer;

        /// <summary>
        /// Flag to indicate whether a combo box selection change navigates to the selected page
        /// </summary>
        private bool enableNav;

        #endregion Data Members

        #region Constructor and Destructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SummaryView()
        {
            // All controls are built here in code. enableNav starts true, so a list selection made
            // by the user navigates.
            this.SuspendLayout();
            this.enableNav = true;
            this.toolStrip = new ToolStrip();
            this.toolStripButtonNext = new ToolStripButton();
            this.toolStripButtonPrev = new ToolStripButton();
            this.toolStripComboBox = new ToolStripComboBox();
            this.webBrowser = new WebBrowser();

            this.ShowTimelineViewHyperlinkClickedEvent = null;
            this.ShowAPITraceViewHyperlinkClickedEvent = null;

            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Top;

            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.ScriptErrorsSuppressed = false;
            // Both history events share one handler that re-reads both flags, so the buttons
            // follow the browser history. They start disabled because a new browser has no
            // history.
            this.webBrowser.CanGoBackChanged += new EventHandler(this.WebBrowser_UpdateNavButtons);
            this.webBrowser.CanGoForwardChanged += new EventHandler(this.WebBrowser_UpdateNavButtons);
            // Title changes drive the list sync after back or forward. Navigated handles links
            // that carry thread and sequence ids.
            this.webBrowser.DocumentTitleChanged += new EventHandler(this.WebBrowser_DocumentTitleChanged);
            this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.WebBrowser_Navigated);

            // The arrow images come from embedded resources, so these names must match the
            // manifest resource names exactly.
            this.toolStripButtonPrev.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.ArrowLeft.ico"));
            this.toolStripButtonPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrev.Name = "toolStripButton2";
            this.toolStripButtonPrev.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonPrev.Text = "Previous";
            this.toolStripButtonPrev.Enabled = false;
            this.toolStripButtonPrev.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStripButtonPrev.Click += new System.EventHandler(this.ToolStripButtonPrev_Click);

            this.toolStripButtonNext.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.ArrowRight.ico"));
            this.toolStripButtonNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNext.Name = "toolStripButton1";
            this.toolStripButtonNext.Size = new System.Drawing.Size(51, 22);
            this.toolStripButtonNext.Text = "Next";
            this.toolStripButtonNext.Enabled = false;
            this.toolStripButtonNext.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStripButtonNext.Click += new System.EventHandler(this.ToolStripButtonNext_Click);

            // DropDownList stops typing, so a selected item is one of the added page names and the
            // lookup in SummaryPagesMap finds its key.
            this.toolStripComboBox.ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox.Size = new System.Drawing.Size(300, 22);

            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.toolStripButtonPrev, 
                                                                                    this.toolStripButtonNext, 
                                                                                    this.toolStripComboBox});

            this.toolStrip.Location = new System.Drawing.Point(3, 3);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(509, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";

            // The order matters. Docking is laid out from the last control in the collection
            // backwards, so the Top-docked toolbar takes its strip first and the Fill-docked
            // browser fills what remains. Reversing the order would let the browser cover the
            // whole panel, with the toolbar drawn over its top.
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.toolStrip);

            this.ResumeLayout();
        }

        #endregion Constructor and Destructor

        #region Public Properties

        /// <summary>
        /// This property returns a value indicating whether the summary output
        /// contains warning/error page.
        /// </summary>
        public bool HasErrorWarningPage
        {
            get
            {
                // summarizer is assigned only in Init, so reading this before Init throws
                // NullReferenceException.
                return this.summarizer.HasErrorWarningPage;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Clear displayed summary output
        /// </summary>
        public void Reset()
        {
            // Only the page list, the browser and the buttons are reset. summarizer, enableNav and
            // the list handler attached in Init keep their state.
            this.toolStripComboBox.Items.Clear();
            this.SuspendLayout();
            this.Controls.Clear();

            // Replacing the browser, rather than navigating the old one, discards its back and
            // forward history. The new instance has no handlers, so the four the constructor
            // attaches are attached again here, and any handler added in the constructor must be
            // added here as well.
            this.webBrowser.Dispose();
            this.webBrowser = new WebBrowser();

            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.ScriptErrorsSuppressed = false;
            this.webBrowser.CanGoBackChanged += new EventHandler(this.WebBrowser_UpdateNavButtons);
            this.webBrowser.CanGoForwardChanged += new EventHandler(this.WebBrowser_UpdateNavButtons);
            this.webBrowser.DocumentTitleChanged += new EventHandler(this.WebBrowser_DocumentTitleChanged);
            this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.WebBrowser_Navigated);

            // Disabled directly because the new browser has no history to move through.
            this.toolStripButtonPrev.Enabled = false;
            this.toolStripButtonNext.Enabled = false;

            // Same order as the constructor, so the toolbar keeps the top and the browser fills
            // below it.
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.toolStrip);

            this.ResumeLayout();
        }

        /// <summary>
        /// This method encapsulate the functionality of initializing the
        /// summary control. It basically populates the combobox with the
        /// desired summary output available in the trace file and selects
        /// the default option to view.
        /// </summary>
        /// <param name="session">Current profile session object</param>
        /// <returns>A boolean value indicating success or failure</returns>
        public bool Init(Session session)
        {
            // CreateSummaryPages fills SummaryPagesMap. With no pages, Init returns false early,
            // leaving the list empty, nothing loaded and the selection handler not attached.
            this.summarizer = new CLSummarizer(session);
            this.summarizer.CreateSummaryPages();

            if (this.summarizer.SummaryPagesMap.Count == 0)
            {
                return false;
            }

            // The loop lists every page and picks a start page. If the summary has a warning/error
            // page, it takes the last name containing "Warning(s)/Error(s)"; otherwise it takes
            // the last name containing "Context Summary". For example, keys A, "Context Summary",
            // B with no warning page give index 1. index counts in the same order the names are
            // added to the list, so it is the list position. If nothing matches, targetedSummary
            // stays empty and indexSummaryPage stays 0.
            int indexSummaryPage = 0;
            int index = 0;
            string targetedSummary = String.Empty;

            foreach (string pageName in this.summarizer.SummaryPagesMap.Keys)
            {
                this.toolStripComboBox.Items.Add(pageName);

                if (this.HasErrorWarningPage)
                {
                    if (pageName.IndexOf("Warning(s)/Error(s)") >= 0)
                    {
                        indexSummaryPage = index;
                        targetedSummary = pageName;
                    }
                }
                else
                {
                    if (pageName.IndexOf("Context Summary") >= 0)
                    {
                        indexSummaryPage = index;
                        targetedSummary = pageName;
                    }
                }

                index++;
            }

            // Load summary page
            if (!String.IsNullOrEmpty(targetedSummary))
            {
                this.webBrowser.Navigate(this.summarizer.SummaryPagesMap[targetedSummary]);
            }

            // The handler is detached first, as a view that was reset still has it from the last
            // Init, and the selection is set before it is attached again, so this assignment starts
            // no second navigation to the page just opened. When no page matched, the first entry
            // shows as selected but nothing loads until the user picks a page.
            this.toolStripComboBox.SelectedIndexChanged -= new EventHandler(this.ToolStripComboBox_SelectedIndexChanged);
            this.toolStripComboBox.SelectedIndex = indexSummaryPage;
            this.toolStripComboBox.SelectedIndexChanged += new EventHandler(this.ToolStripComboBox_SelectedIndexChanged);

            return true;
        }
        #endregion Public Methods

        #region Event and Message Processing
        /// <summary>
        /// Callback function of selected index event of tools trip combobox
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Data associated with the event</param>
        private void ToolStripComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // enableNav is false only after Previous or Next, when this change comes from
            // UpdateNavBar selecting the page already shown. The browser is then left alone so no
            // new history entry is made, and the flag goes back to true so the next user pick
            // navigates.
            if (this.enableNav == true)
            {
                string pageTitle = (string)this.toolStripComboBox.SelectedItem;
                string pageUrl = this.summarizer.SummaryPagesMap[pageTitle];
                this.webBrowser.Navigate(pageUrl);
            }
            else
            {
                this.enableNav = true;
            }
        }

        /// <summary>
        /// This is the callback function for click event of the next button
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Data associated with the event</param>
        private void ToolStripButtonNext_Click(object sender, EventArgs e)
        {
            // Clearing enableNav first marks the coming page change as history navigation, so
            // UpdateNavBar syncs the list without navigating again.
            if (this.webBrowser.CanGoForward == true)
            {
                this.enableNav = false;
                this.webBrowser.GoForward();
            }
        }

        /// <summary>
        /// This method selects the combo box entry matching the page
        /// reached through back or forward navigation
        /// </summary>
        /// <param name="strUrl">Url of the displayed page</param>
        private void UpdateNavBar(string strUrl)
        {
            // Acts only during back or forward navigation. The text after the last '/' is taken as
            // the file name and mapped to its page name through SummaryPagesMapReverse; a URL with
            // no '/' uses the whole string. For example, ".../out/page2.html" gives "page2.html".
            // A file name not in the map leaves the list unchanged. enableNav is set back to true
            // here too, as no selection change follows when the list is left as it is.
            if (this.enableNav == false)
            {
                int indexPageTitle = strUrl.LastIndexOf('/');
                string pageTitle = strUrl.Substring(indexPageTitle + 1);
                if (this.summarizer.SummaryPagesMapReverse.ContainsKey(pageTitle))
                {
                    pageTitle = this.summarizer.SummaryPagesMapReverse[pageTitle];
                }
                else
                {
                    this.enableNav = true;
                    return;
                }

                // Linear search for the page name in the list. Setting SelectedIndex to a new
                // position raises SelectedIndexChanged, where the still-false enableNav blocks
                // navigation and is then reset.
                int index = -1;
                int count = 0;
                foreach (object item in this.toolStripComboBox.Items)
                {
                    if (pageTitle == (string)item)
                    {
                        index = count;
                        break;
                    }

                    count++;
                }

                if (index != -1)
                {
                    this.toolStripComboBox.SelectedIndex = index;
                }

                this.enableNav = true;
            }
        }

        /// <summary>
        /// Update navigation buttons
        /// </summary>
        /// <param name="sender">A generic Object</param>
        /// <param name="e">Event arguments</param>
        private void WebBrowser_UpdateNavButtons(object sender, EventArgs e)
        {
            this.toolStripButtonNext.Enabled = this.webBrowser.CanGoForward;
            this.toolStripButtonPrev.Enabled = this.webBrowser.CanGoBack;
        }

        /// <summary>
        /// This is the callback function for click event of the prev button
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Data associated with the event</param>
        private void ToolStripButtonPrev_Click(object sender, EventArgs e)
        {
            if (this.webBrowser.CanGoBack == true)
            {
                this.enableNav = false;
                this.webBrowser.GoBack();
            }
        }

        /// <summary>
        /// Update combo box selection
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Data associated with the event</param>
        private void WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            // Url is null until a document is loaded. AbsoluteUri is in escaped form, so in the
            // file name passed on a space appears as %20.
            if (this.webBrowser.Url != null)
            {
                this.UpdateNavBar(this.webBrowser.Url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Navigated Event handler to decode tid and seqid from Url.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Data associated with the event</param>
        private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Reads the text after '?' in the local path followed by the query (a file: address
            // keeps the query apart from its path), splits it on '&' and splits each field
            // on '='. Fields without exactly one '=' and unknown names are ignored, and a repeated
            // name keeps its last value. For example, "page.html?tid=3&seqid=17&view=trace" gives
            // tid 3 and seqid 17, and since view is not "timeline" it raises the API trace event.
            // With no view field, the timeline event is used. UInt32.MaxValue marks a field not
            // seen, so an event needs both tid and seqid.
            if (!String.IsNullOrEmpty(e.Url.LocalPath))
            {
                string pathAndQuery = e.Url.LocalPath + e.Url.Query;
                int index = pathAndQuery.IndexOf('?');
                if (index >= 0)
                {
                    string[] queryFields = pathAndQuery.Substring(index + 1).Split('&');

                    uint tid = UInt32.MaxValue;
                    uint seqid = UInt32.MaxValue;
                    bool isTimelineView = true;

                    foreach (string queryField in queryFields)
                    {
                        string[] field = queryField.Split('=');
                        if (field.Length == 2)
                        {
                            switch (field[0])
                            {
                                case "tid":
                                    UInt32.TryParse(field[1], out tid);
                                    break;

                                case "seqid":
                                    UInt32.TryParse(field[1], out seqid);
                                    break;

                                case "view":
                                    isTimelineView = field[1] == "timeline";
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    if (tid != UInt32.MaxValue && seqid != UInt32.MaxValue)
                    {
                        if (isTimelineView)
                        {
                            // With no subscriber nothing happens; the constructor starts both
                            // events with none.
                            if (this.ShowTimelineViewHyperlinkClickedEvent != null)
                            {
                                this.ShowTimelineViewHyperlinkClickedEvent(tid, seqid);
                            }
                        }
                        else
                        {
                            if (this.ShowAPITraceViewHyperlinkClickedEvent != null)
                            {
                                this.ShowAPITraceViewHyperlinkClickedEvent(tid, seqid);
                            }
                        }
                    }
                }
            }
        }

        #endregion Event and Message Processing
    }
}
