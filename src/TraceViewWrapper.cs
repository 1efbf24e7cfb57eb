/*
 * Shows a profiler trace session in an embedded trace view: one table tab per host thread listing
 * its API calls, a Summary tab, and a timeline of host threads plus OpenCL contexts and queues.
 * The public LoadTimeline clears earlier state. LoadAPIInfo then reads the API-call section of the
 * session's line array and returns the timestamp header's index, and the private LoadTimeline
 * builds the timeline from there. Table rows and timeline items are matched by position within a
 * thread, so the cell and link callbacks look up items by row index. Queue and context branches
 * are cached so enqueues on one queue share branches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using AMD.GDTControls.TraceView;
using AMD.GDTControls.Timeline;
using System.Diagnostics;

namespace LorbeVan.CLProfiler
{
    public class TraceViewWrapper : UserControl
    {
        /// <summary>
        /// Format for the per-thread table tab names and the thread branch names; the summary-view
        /// handlers rebuild names with it to find tabs and branches, so every use must produce
        /// identical text.
        /// </summary>
        private const string HostThreadLabel = "Host Thread {0}";

        /// <summary>
        /// Groups the three branches created for one command queue: the queue branch itself and its
        /// Data Transfer and Kernel Execution sub-branches; stored in queueMap keyed by queue id.
        /// </summary>
        public struct EnqueueBranch
        {
            public TimelineBranch MemoryOPBranch
            {
                get;
                set;
            }

            public TimelineBranch KernelBranch
            {
                get;
                set;
            }

            public TimelineBranch QueueBranch
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Cached color decision for one API name; when UseDefaultColor is set, Color is ignored
        /// and GetAPIColor returns whatever default the caller passes at that time.
        /// </summary>
        public struct APIColorInfo
        {
            public Color Color
            {
                get;
                set;
            }

            public bool UseDefaultColor
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One row of a host thread's API table; the TraceViewColumn attributes set relative column
        /// widths, and the two link columns get their displayed text from TraceView_GetCellValue
        /// because CallbackForValue is set.
        /// </summary>
        public class APIInfo
        {
            /// <summary>
            /// index is the row's timeline number (-1 when the call has none) and arrayIndex its
            /// position in the thread's call list.
            /// </summary>
            public APIInfo(int index, int arrayIndex)
            {
                Index = new APIIndex(index, arrayIndex);
            }

            [TraceViewColumn(ColumnFillWeight = 5)]
            public APIIndex Index
            {
                get;
                set;
            }

            [TraceViewColumn(ColumnFillWeight = 15)]
            public string Interface
            {
                get;
                set;
            }

            [TraceViewColumn(ColumnFillWeight = 60)]
            public string Parameters
            {
                get;
                set;
            }

            [TraceViewColumn(ColumnFillWeight = 10)]
            public string Result
            {
                get;
                set;
            }

            [TraceViewColumn(ColumnFillWeight = 10, IsLinkColumn = true, ColumnName = "Device Block", CallbackForValue = true)]
            public string LinkColumn
            {
                get;
                set;
            }

            [TraceViewColumn(ColumnFillWeight = 10, IsLinkColumn = true, ColumnName = "Kernel Occupancy", CallbackForValue = true)]
            public string KernelOccupancy
            {
                get;
                set;
            }

            /// <summary>
            /// Pairs the displayed call number with the call's position in the thread list; IsValid
            /// is false only for index -1, which LoadAPIInfo assigns to clGetEventInfo calls.
            /// </summary>
            public class APIIndex
            {
                public APIIndex(int index, int arrayIndex)
                {
                    Index = index;
                    ArrayIndex = arrayIndex;
                    IsValid = (index != -1);
                }

                public int Index
                {
                    get;
                    private set;
                }

                public int ArrayIndex
                {
                    get;
                    private set;
                }

                public bool IsValid
                {
                    get;
                    private set;
                }

                /// <summary>
                /// Shows the call number, or "N/A" for rows without one, such as a clGetEventInfo
                /// row.
                /// </summary>
                public override string ToString()
                {
                    if (this.IsValid)
                    {
                        return Index.ToString();
                    }

                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Cache of computed colors per API name; Clear does not empty it, and each entry depends
        /// only on the name.
        /// </summary>
        Dictionary<string, APIColorInfo> apiColorMap;
        /// <summary>
        /// Context id to its timeline branch, so every queue of a context hangs under one branch;
        /// emptied by Clear.
        /// </summary>
        Dictionary<int, TimelineBranch> contextMap;
        /// <summary>
        /// Queue id to its branches, so later enqueues on the same queue reuse them instead of
        /// creating duplicates; emptied by Clear.
        /// </summary>
        Dictionary<int, EnqueueBranch> queueMap;
        /// <summary>
        /// Summary page built from the session in LoadAPIInfo and added as a tab; its hyperlink
        /// events navigate back to this control's table and timeline.
        /// </summary>
        SummaryView sumView;
        /// <summary>
        /// Created anew by each successful LoadTimeline; null until then.
        /// </summary>
        MenuItem menuItemGoToSrc;
        /// <summary>
        /// Symbol info fetched when the context menu pops up and consumed by the Go to source
        /// click.
        /// </summary>
        SymbolInfo selectedAPISymInfo;

        public TraceViewWrapper()
        {
            // Must run first because it creates traceView, which the following lines configure.
            InitializeComponent();

            traceView.Timeline.VisualEffects = GlobalSettings.Instance.TraceOptions.UseVisualEffects;
            traceView.Timeline.PivotMouseTracking = GlobalSettings.Instance.TraceOptions.PivotMouseTracking;
            // Keeps the timeline in step with later changes to the global display options; Dispose
            // removes this handler.
            GlobalSettings.Instance.TraceOptions.DisplayOptionsChanged += new EventHandler(TraceOptions_DisplayOptionsChanged);

            apiColorMap = new Dictionary<string, APIColorInfo>();
            queueMap = new Dictionary<int, EnqueueBranch>();
            contextMap = new Dictionary<int, TimelineBranch>();
            sumView = new SummaryView();
            // Summary hyperlinks carry a thread id and a call sequence id, which the handlers turn
            // into a tab or branch lookup.
            sumView.ShowTimelineViewHyperlinkClickedEvent += new OnShowTimelineViewHyperlinkClicked(SumView_ShowTimelineViewHyperlinkClickedEvent);
            sumView.ShowAPITraceViewHyperlinkClickedEvent += new OnShowAPITraceViewHyperlinkClicked(SumView_ShowAPITraceViewHyperlinkClickedEvent);
            sumView.Dock = DockStyle.Fill;

            ErrorString = string.Empty;
            invalidTimestampItemFoundCallback = null;
            CurrentSession = null;
            menuItemGoToSrc = null;
            selectedAPISymInfo = null;
        }

        /// <summary>
        /// Raised with the raw line text for each timestamp line the timeline loader rejects; the
        /// line then gets no block or only a CPU block.
        /// </summary>
        public event OnInvalidTimestampEventHandler InvalidTimestampEvent
        {
            add { invalidTimestampItemFoundCallback += value; }
            remove { invalidTimestampItemFoundCallback -= value; }
        }

        /// <summary>
        /// Raised with the symbol info gathered at popup time when Go to source code is clicked.
        /// </summary>
        public event OnSourceNavigationRequestEventHandler SourceNavigationRequestEvent
        {
            add { sourceNavigationRequestCallback += value; }
            remove { sourceNavigationRequestCallback -= value; }
        }

        /// <summary>
        /// Asked at context-menu popup for the symbol of the selected call, given the thread id and
        /// the call's position in the thread list; the handler returns the result through an out
        /// parameter.
        /// </summary>
        public event OnSymbolInfoRequestEventHandler SymbolInfoRequestEvent
        {
            add { symbolInfoRequestCallback += value; }
            remove { symbolInfoRequestCallback -= value; }
        }

        /// <summary>
        /// Raised with a kernel's occupancy data and the clicked row index when the Kernel
        /// Occupancy link is clicked.
        /// </summary>
        public event OnShowOccupancy ShowOccupancyEvent
        {
            add { showOccupancyCallback += value; }
            remove { showOccupancyCallback -= value; }
        }

        OnInvalidTimestampEventHandler invalidTimestampItemFoundCallback;
        OnSourceNavigationRequestEventHandler sourceNavigationRequestCallback;
        OnSymbolInfoRequestEventHandler symbolInfoRequestCallback;
        OnShowOccupancy showOccupancyCallback;

        /// <summary>
        /// Message describing the last load failure; set by version checks, a bad item count and
        /// caught exceptions, and not reset by Clear.
        /// </summary>
        public string ErrorString
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by the owner; only the context menu reads it, to tell whether a symbol file is
        /// configured.
        /// </summary>
        public Session CurrentSession
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false when the API section cannot be read or the timestamp section has a bad
        /// item count; a session that is not a TraceSession gets only the tables and summary and
        /// still returns true.
        /// </summary>
        public bool LoadTimeline(Session session)
        {
            // Earlier tables, branches and cached queue and context branches are dropped so a
            // reload does not merge with the previous session.
            Clear();

            // Returns the index of the timestamp header line, or -1 on failure; the timeline
            // parser starts right after that header.
            int startIndex = LoadAPIInfo(session);
            if (startIndex > -1)
            {
                //
                // Load timline information for CL Trace.
                if (!LoadTimeline(session, startIndex))
                {
                    // The tables and summary already added stay in the view, ErrorString names the
                    // bad line, and no context menu is attached.
                    return false;
                }

                //
                // Event handlers
                traceView.ApiTraceItemContextMenu = new ContextMenu();
                // Each successful load attaches a fresh context menu with one Go to source code
                // item, whose text and enabled state are set on popup.
                traceView.ApiTraceItemContextMenu.Popup += new EventHandler(ApiTraceItemContextMenu_Popup);
                menuItemGoToSrc = new MenuItem("Go to &source code");
                menuItemGoToSrc.Click += new EventHandler(MIGoToSrc_Click);
                traceView.ApiTraceItemContextMenu.MenuItems.Add(menuItemGoToSrc);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the view between loads; apiColorMap and the event subscriptions are kept.
        /// </summary>
        public void Clear()
        {
            this.traceView.Clear();
            this.queueMap.Clear();
            this.contextMap.Clear();
            this.sumView.Reset();
        }

        /// <summary>
        /// Parses the API-call section of session.DataArray into one table tab per host thread.
        /// Layout from index 1: a thread id line, a call count line, then that many call lines,
        /// repeated until a timestamp header line or the second-to-last line is reached. Returns
        /// the header's index, or -1 on a newer file version, a missing version property or any
        /// exception.
        /// </summary>
        private int LoadAPIInfo(Session session)
        {
            string line;
            int eqPos;
            string result;
            string parameters;
            string api;
            int apiStartIndex = 1;

            try
            {
                Assembly assem;
                FileVersionInfo fileVerInfo;

                // A session without a TraceFileVersion property is rejected with -1 and no
                // message.
                if (session.Properties.Contains("TraceFileVersion"))
                {
                    assem = Assembly.GetExecutingAssembly();
                    fileVerInfo = FileVersionInfo.GetVersionInfo(assem.Location);

                    // Compares the file's major.minor with this assembly's product version; e.g. a
                    // 3.2 file against a 3.1 build fails at the minor check, while a 2.9 file
                    // against 3.1 passes at the major check without looking at minors.
                    if (session.VersionMajor > fileVerInfo.ProductMajorPart)
                    {
                        ErrorString = string.Format("atp file is generated by a newer version({0}.{1}) of APP Profiler. Please update your profiler to view this atp file.", session.VersionMajor, session.VersionMinor);
                        return -1;
                    }
                    else if (session.VersionMajor == fileVerInfo.ProductMajorPart)
                    {
                        if (session.VersionMinor > fileVerInfo.ProductMinorPart)
                        {
                            ErrorString = string.Format("atp file is generated by a newer version({0}.{1}) of APP Profiler. Please update your profiler to view this atp file.", session.VersionMajor, session.VersionMinor);
                            return -1;
                        }
                    }
                }
                else
                {
                    return -1;
                }

                // Either header text ends the API section; the Length - 1 bound stops the scan
                // before the last line.
                while (apiStartIndex < session.DataArray.Length - 1 &&
                        (session.DataArray[apiStartIndex] != "=====AMD APP Profiler Timestamp Output=====" &&
                         session.DataArray[apiStartIndex] != "=====ATI Stream Profiler Timestamp Output====="))
                {   
                    // Convert.ToInt32 throws on a non-numeric line, which the catch below turns
                    // into ErrorString and -1.
                    int tid = Convert.ToInt32(session.DataArray[apiStartIndex++]);
                    int count = Convert.ToInt32(session.DataArray[apiStartIndex++]);

                    int apiCounter = 0;
                    // itemCount counts calls that get a timeline number; apiCounter counts every
                    // call in the thread.
                    int itemCount = 0;       // #item referenced by timeline
                    
                    // For each thread
                    List<object> APIList = new List<object>();
                    for (int i = apiStartIndex; i < apiStartIndex + count; i++)
                    {
                        // Each call line has the form result = name(params); e.g. "0 =
                        // clFinish(q;x)" yields result "0", api "clFinish" and parameters "q; x".
                        // A line without '=' or '(' throws and aborts the whole load through the
                        // catch.
                        line = session.DataArray[i];
                        eqPos = line.IndexOf('=');
                        result = line.Substring(0, eqPos).Trim();
                        line = line.Substring(eqPos + 1).Trim();

                        int openParenthesesIndex = line.IndexOf('(');
                        int closeParenthesesIndex = line.LastIndexOf(')');
                        parameters = line.Substring(openParenthesesIndex + 1, closeParenthesesIndex - openParenthesesIndex - 1);
                        parameters = parameters.Replace(";", "; ");

                        api = line.Substring(0, openParenthesesIndex).Trim();
                        // clGetEventInfo calls get index -1 and do not advance the numbering,
                        // matching the private LoadTimeline; e.g. calls A, clGetEventInfo, B are
                        // numbered 0, N/A, 1.
                        int itemIndex = itemCount;
                        if (api == "clGetEventInfo")
                        {
                            itemIndex = -1;
                        }
                        else
                        {
                            itemCount++;
                        }

                        APIInfo info = new APIInfo(itemIndex, apiCounter);
                        info.Interface = api;
                        info.Parameters = parameters;
                        info.Result = result;
                        APIList.Add(info);

                        ++apiCounter;
                    }

                    // The tab name comes from HostThreadLabel, so the summary handler and the
                    // context menu can later recover the thread id from it.
                    this.traceView.AddAPITraceView(string.Format(HostThreadLabel, tid), APIList);
                    // Skips past this thread's call lines to the next thread id line or the
                    // header.
                    apiStartIndex += count;
                }

                // A failed summary init only omits the Summary tab; the API tables stay loaded and
                // the header index is still returned.
                bool loadSuccess = sumView.Init(session);
                if (loadSuccess)
                {
                    this.traceView.AddTabPage("Summary", sumView);
                    // Brings the Summary tab forward when it has errors or warnings to show.
                    if (sumView.HasErrorWarningPage)
                    {
                        this.traceView.SelectTabPage("Summary");
                    }
                }

                return apiStartIndex;
            }
            catch (System.Exception e)
            {
                // Any parse or version-lookup exception becomes the error message; tabs already
                // added for earlier threads stay in the view.
                ErrorString = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// Builds the timeline from the timestamp section after the header at startIndex. Per host
        /// thread: a thread id line, an item count line, then space-separated item lines holding at
        /// least api id, name, CPU start and CPU end; enqueue calls carry device fields from token
        /// 4 on. Each item becomes a CPU block on the thread branch and, for enqueues, a linked
        /// device block on its queue's kernel or data-transfer branch. Returns false only when an
        /// item count is not a number.
        /// </summary>
        private bool LoadTimeline(Session session, int startIndex)
        {
            // Non-trace sessions have no timestamp section to read; returning true lets the caller
            // finish setting up the tables.
            if (session == null || session is TraceSession == false)
            {
                return true;
            }

            TimelineBranch openCLTypeBranch = null;
            TimelineBranch openCLContextBranch = null;
            // Skips the header line itself.
            int index = startIndex + 1;
            // All host-thread branches hang under this single top-level Host branch.
            TimelineBranch AppHostBranch = new TimelineBranch(traceView.Timeline);
            traceView.Timeline.AddBranch(AppHostBranch);
            AppHostBranch.Text = "Host";

            // Collects newly created context branches keyed by id so they can be attached to the
            // OpenCL branch in ascending id order at the end.
            SortedList<int, TimelineBranch> contextBranches = new SortedList<int, TimelineBranch>();
            
            while (index < session.DataArray.Length - 1)
            {
                //
                // Parse through the timestamp for each thread
                //
                TimelineBranch threadBranch = new TimelineBranch(AppHostBranch);                    
                // The thread id is kept as text for the branch label and parsed separately below
                // for the occupancy lookup.
                string tidStr = session.DataArray[index];
                index += 1;
                threadBranch.Text = string.Format(HostThreadLabel, tidStr);

                int timelineItemCount = 0;
                // A non-numeric count is the only failure that aborts the timeline load; the error
                // names the offending line.
                if (!int.TryParse(session.DataArray[index], out timelineItemCount))
                {
                    ErrorString = string.Format("atp file has an invalid timestamp section: \"{0}\" is not an item count.", session.DataArray[index]);
                    return false;
                }

                index += 1;

                // Occupancy records for this thread, consumed in order by kernel launches;
                // occupancyListIndex points at the next unused one.
                List<OccupancyInfo> kernelOccupancyList = null;
                int occupancyListIndex = 0;

                uint tid;
                // A thread id that does not parse as unsigned, or has no entry in OccupancyTable,
                // leaves the list null and its kernels without occupancy.
                if (uint.TryParse(tidStr, out tid) && session.OccupancyTable.ContainsKey(tid))
                {
                    kernelOccupancyList = session.OccupancyTable[tid];
                }

                // count numbers CPU items to match APIInfo.Index in the table; it starts at -1 so
                // the first item gets 0, and it advances even for lines that are later skipped.
                int count = -1;
                for (int i = 0; i < timelineItemCount; ++i)
                {
                    count++;

                    // A count larger than the remaining lines stops this thread early instead of
                    // reading past the array.
                    if (index >= session.DataArray.Length)
                    {
                        break;
                    }

                    string lineStr = session.DataArray[index];
                    index += 1;
                    char[] delimiters = { ' ' };

                    APITimelineItem apiTimelineItem = null;

                    try
                    {
                        // Repeated spaces are collapsed so token positions stay fixed.
                        string[] tokens = lineStr.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                        // A short line ends this thread's items; the finally block sees a null
                        // item and adds nothing, and the outer loop then reads the following line
                        // as a thread id.
                        if (tokens.Length < 4)
                        {
                            break;
                        }

                        string strHIStart = tokens[2];
                        string strHIEnd = tokens[3];
                        ulong hiStart = ulong.Parse(strHIStart);
                        ulong hiEnd = ulong.Parse(strHIEnd);
                        
                        // A CPU interval that ends before it starts, or starts at zero, is
                        // reported and skipped; no block is added because apiTimelineItem is still
                        // null when finally runs.
                        if (hiEnd < hiStart || hiStart == 0)
                        {
                            if (this.invalidTimestampItemFoundCallback != null)
                            {
                                this.invalidTimestampItemFoundCallback.Invoke(lineStr);
                            }

                            continue;
                        }

                        // clGetEventInfo takes the same number as the preceding call by undoing
                        // the increment above, as LoadAPIInfo gives it no number of its own.
                        if (tokens[1] == "clGetEventInfo")
                        {
                            --count;
                            apiTimelineItem = new CLGetEventInfoAPITimelineItem(threadBranch, count, hiStart, hiEnd);
                        }
                        else
                        {
                            apiTimelineItem = new APITimelineItem(threadBranch, count, hiStart, hiEnd);
                        }

                        int api = int.Parse(tokens[0]);
                        apiTimelineItem.Text = tokens[1];
                        // CPU blocks for APIs without a fixed color are dark gray.
                        apiTimelineItem.BlockColor = GetAPIColor(apiTimelineItem.Text, Color.FromArgb(90, 90, 90)); 
                        apiTimelineItem.FontColor = Color.White;

                        // Only these API id ranges are parsed for device timing; any other id
                        // stays a plain CPU block.
                        if ((api >= 52 && api <= 72) || (api >= 101 && api <= 103))
                        {
                            // An enqueue line with only four tokens also stays a plain CPU block.
                            if (tokens.Length > 4)
                            {
                                // cmdType is the command type relative to that constant: values up
                                // to 1 go to the kernel branch, 2 to a marker block, and larger
                                // values to the data-transfer branch.
                                long cmdType = long.Parse(tokens[4]) - 4592; // 4592 = CL_COMMAND_NDRANGE_KERNEL
                                string strGPUStart = tokens[8];
                                string strGPUEnd = tokens[9];
                                string strQueueTime = tokens[6];
                                string strSubmitTime = tokens[7];
                                ulong gpuStart = ulong.Parse(strGPUStart);
                                ulong gpuEnd = ulong.Parse(strGPUEnd);
                                ulong queueTime = ulong.Parse(strQueueTime);
                                ulong submitTime = ulong.Parse(strSubmitTime);

                                // Device timing must satisfy queue < submit < device start, and
                                // device end must exceed device start except for API ids 63 to 65.
                                // E.g. queue 100, submit 200, start 150 fails because start is not
                                // after submit. The line is reported, and its CPU block, already
                                // built, is still added by the finally block, but no device block
                                // is made.
                                if ((gpuEnd <= gpuStart && (api < 63 || api > 65)) || (gpuStart <= submitTime || submitTime <= queueTime))
                                {
                                    if (this.invalidTimestampItemFoundCallback != null)
                                    {
                                        this.invalidTimestampItemFoundCallback.Invoke(lineStr);
                                    }

                                    continue;
                                }

                                int enqueueId = int.Parse(tokens[10]);
                                string queueName = tokens[11];
                                int contextId = int.Parse(tokens[12]);
                                string contextName = tokens[13];
                                
                                //
                                // Setup command queue branch
                                TimelineBranch cmdQueueBranch = null;
                                TimelineBranch kernelBranch = null;
                                TimelineBranch memBranch = null;
                                
                                // A known queue reuses its branches; cmdQueueBranch stays null on
                                // this path since only the kernel and transfer branches are
                                // needed.
                                if (this.queueMap.ContainsKey(enqueueId))
                                {
                                    EnqueueBranch eb = this.queueMap[enqueueId];
                                    kernelBranch = eb.KernelBranch;
                                    memBranch = eb.MemoryOPBranch;
                                }
                                else
                                {
                                    // A new queue needs its context branch, created once per
                                    // context id and also recorded in contextBranches for final
                                    // attachment.
                                    if (this.contextMap.ContainsKey(contextId))
                                    {
                                        openCLContextBranch = this.contextMap[contextId];
                                    }
                                    else
                                    {
                                        openCLContextBranch = new TimelineBranch(this.traceView.Timeline);
                                        openCLContextBranch.Text = string.Format("Context {0} ({1})", contextId, contextName);
                                        // The OpenCL top-level branch is created lazily, so a
                                        // trace without device items gets none.
                                        if (openCLTypeBranch == null)
                                        {
                                            openCLTypeBranch = new TimelineBranch(this.traceView.Timeline);
                                            openCLTypeBranch.Text = "OpenCL";
                                        }
                                        
                                        contextBranches.Add(contextId, openCLContextBranch);
                                        this.contextMap.Add(contextId, openCLContextBranch);
                                    }
                                    
                                    cmdQueueBranch = new TimelineBranch(this.traceView.Timeline);
                                    // The label puts the device type token between id and queue
                                    // name, e.g. queue id 3 with name Q and device token D gives
                                    // "Queue 3 - D (Q)".
                                    cmdQueueBranch.Text = string.Format("Queue {0} - {2} ({1})", enqueueId, queueName, tokens[14]);
                                    kernelBranch = new TimelineBranch(this.traceView.Timeline);                                            
                                    kernelBranch.Text = "Kernel Execution";
                                    memBranch = new TimelineBranch(this.traceView.Timeline);
                                    memBranch.Text = "Data Transfer";
                                    // Data Transfer is added before Kernel Execution, which fixes
                                    // their order under the queue.
                                    cmdQueueBranch.AddSubBranch(memBranch);
                                    cmdQueueBranch.AddSubBranch(kernelBranch);

                                    //
                                    // Add to queue map
                                    EnqueueBranch enqueueBranch = new EnqueueBranch();
                                    enqueueBranch.QueueBranch = cmdQueueBranch;
                                    enqueueBranch.KernelBranch = kernelBranch;
                                    enqueueBranch.MemoryOPBranch = memBranch;
                                    openCLContextBranch.AddSubBranch(cmdQueueBranch);
                                    this.queueMap.Add(enqueueId, enqueueBranch);
                                }

                                // Kernel launch: the device block goes on the queue's Kernel
                                // Execution branch and is linked both ways with the CPU block,
                                // which is replaced by a CLEnqueueAPITimelineItem wrapper holding
                                // both.
                                if (cmdType <= 1)
                                {
                                    CLKernelTimelineItem kernelBlock = new CLKernelTimelineItem(kernelBranch, count, gpuStart, gpuEnd);
                                    apiTimelineItem = new CLEnqueueAPITimelineItem(apiTimelineItem, kernelBlock);
                                    // Tokens 16 to 18 hold the kernel name and the global and
                                    // local work sizes.
                                    kernelBlock.Text = tokens[16];
                                    kernelBlock.GlobalWorkSize = tokens[17];
                                    kernelBlock.LocalWorkSize = tokens[18];
                                    // Device block color follows the API name, falling back to the
                                    // CPU block's color.
                                    kernelBlock.BlockColor = GetAPIColor(apiTimelineItem.Text, apiTimelineItem.BlockColor);             
                                    kernelBlock.FontColor = Color.White;
                                    kernelBlock.QueuedTime = queueTime;
                                    kernelBlock.SubmitTime = submitTime;
                                    kernelBlock.DeviceType = tokens[14];
                                    kernelBlock.CommandType = tokens[5];
                                    kernelBlock.CPUItem = apiTimelineItem;

                                    //
                                    // Set kernel occupancy
                                    if (kernelOccupancyList != null && occupancyListIndex < kernelOccupancyList.Count)
                                    {
                                        if (kernelOccupancyList[occupancyListIndex].DeviceName == kernelBlock.DeviceType)
                                        {
                                            kernelBlock.KernelOccupancy = kernelOccupancyList[occupancyListIndex];                                                    
                                            ++occupancyListIndex;
                                        }
                                    }

                                    kernelBranch.AddTimelineItem(kernelBlock);
                                }
                                else if (cmdType == 2)
                                {
                                    // Marker commands go on the kernel branch; the text is the
                                    // command type name without its first 11 characters, followed
                                    // by token 15 in parentheses.
                                    CLTimelineItem markBlock = new CLTimelineItem(kernelBranch, count, gpuStart, gpuEnd);
                                    apiTimelineItem = new CLEnqueueAPITimelineItem(apiTimelineItem, markBlock);
                                    markBlock.Text = tokens[5].Substring(11) + " (" + tokens[15] + ")";
                                    markBlock.BlockColor = GetAPIColor(apiTimelineItem.Text, apiTimelineItem.BlockColor); 
                                    markBlock.FontColor = Color.White;
                                    markBlock.QueuedTime = queueTime;
                                    markBlock.SubmitTime = submitTime;
                                    markBlock.DeviceType = tokens[14];
                                    markBlock.CommandType = tokens[5];
                                    markBlock.CPUItem = apiTimelineItem;
                                    kernelBranch.AddTimelineItem(markBlock);
                                }
                                else
                                {
                                    CLTimelineItem blockItem = null;
                                    // These command-type ranges carry a byte count in token 15,
                                    // shown as a size before the shortened command name; other
                                    // commands appear on the same branch with the name only.
                                    if ((cmdType >= 3 && cmdType <= 12) || (cmdType >= 17 && cmdType <= 19))
                                    {
                                        CLMemTimelineItem memBlock = new CLMemTimelineItem(memBranch, count, gpuStart, gpuEnd);
                                        memBlock.DataTransferInByte = ulong.Parse(tokens[15]);
                                        memBlock.Text = CLMemTimelineItem.GetTransferSizeStr(memBlock.DataTransferInByte, "F1") + " " + tokens[5].Substring(11);
                                        blockItem = memBlock;
                                    }
                                    else
                                    {
                                        CLTimelineItem cmdTypeBlock = new CLTimelineItem(memBranch, count, gpuStart, gpuEnd);
                                        cmdTypeBlock.Text = tokens[5].Substring(11);
                                        blockItem = cmdTypeBlock;
                                    }
                                    
                                    apiTimelineItem = new CLEnqueueAPITimelineItem(apiTimelineItem, blockItem);
                                    blockItem.BlockColor = GetAPIColor(apiTimelineItem.Text, apiTimelineItem.BlockColor); 
                                    blockItem.FontColor = Color.White;

                                    blockItem.QueuedTime = queueTime;
                                    blockItem.SubmitTime = submitTime;
                                    blockItem.DeviceType = tokens[14];
                                    blockItem.CommandType = tokens[5];
                                    blockItem.CPUItem = apiTimelineItem;
                                    memBranch.AddTimelineItem(blockItem);
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any parse error in a line skips the rest of its processing; the finally
                        // block still runs.
                        continue;
                    }
                    finally
                    {
                        // Runs on every exit from the iteration, including continue, break and a
                        // caught exception, adding whichever CPU item, plain or wrapped, was built
                        // before that point.
                        if (apiTimelineItem != null)
                        {
                            threadBranch.AddTimelineItem(apiTimelineItem);    
                        }
                    }
                }
                // The thread branch is attached after all its items, even when the item loop
                // stopped early.
                AppHostBranch.AddSubBranch(threadBranch);
            }

            // Create Perf Marker Branch
            CLPerfMarkerParser perfParser = new CLPerfMarkerParser((TraceSession)session);
            // Perf markers are parsed from the same session and handed the timeline before the
            // OpenCL branch is added.
            perfParser.CreatePerfMarkerBranch(traceView.Timeline);

            //Init the Timeline
            if (openCLTypeBranch != null)
            {
                // SortedList yields contexts in ascending id order regardless of their first
                // appearance in the trace.
                foreach (TimelineBranch branch in contextBranches.Values)
                {
                    openCLTypeBranch.AddSubBranch(branch);
                }
                traceView.Timeline.AddBranch(openCLTypeBranch);                    
            }

            return true;
        }

        /// <summary>
        /// Returns a color for an API name, deciding once per name. Kernel enqueues are dark green,
        /// reads midnight blue, writes royal blue and the listed memory commands purple; other
        /// names use the caller's default. E.g. clEnqueueReadImage caches MidnightBlue; clFinish
        /// caches UseDefaultColor, so a later call with another default returns that new default.
        /// </summary>
        private Color GetAPIColor(string apiName, Color defaultColor)
        {
            if (this.apiColorMap.ContainsKey(apiName))
            {
                APIColorInfo info = this.apiColorMap[apiName];

                // Default entries are cached too, so the switch runs only once per name.
                if (info.UseDefaultColor)
                {
                    return defaultColor;
                }
                else
                {
                    return this.apiColorMap[apiName].Color;
                }
            }

            Color color = defaultColor;
            bool useDefaultColor = false;

            switch (apiName)
            {
                case "clEnqueueNDRangeKernel":
                case "clEnqueueTask":
                case "clEnqueueNativeKernel":
                    color = Color.DarkGreen;
                    break;
                case "clEnqueueReadBuffer":
                case "clEnqueueReadBufferRect":
                case "clEnqueueReadImage":
                    color = Color.MidnightBlue;
                    break;
                case "clEnqueueWriteBuffer":
                case "clEnqueueWriteBufferRect":
                case "clEnqueueWriteImage":
                    color = Color.RoyalBlue;
                    break;
                case "clEnqueueCopyBuffer":
                case "clEnqueueCopyBufferRect":
                case "clEnqueueCopyImage":
                case "clEnqueueCopyImageToBuffer":
                case "clEnqueueCopyBufferToImage":
                case "clEnqueueMapBuffer":
                case "clEnqueueMapImage":
                case "clEnqueueUnmapMemObject":
                case "clEnqueueAcquireGLObjects":
                case "clEnqueueReleaseGLObjects":
                case "clEnqueueAcquireD3D10ObjectsKHR":
                case "clEnqueueReleaseD3D10ObjectsKHR":
                case "clEnqueueFillBuffer":
                case "clEnqueueFillImage":
                case "clEnqueueMigrateMemObjects":
                    color = Color.Purple;
                    break;
                default:
                    useDefaultColor = true;
                    break;
            }

            APIColorInfo newInfo = new APIColorInfo();
            newInfo.Color = color;
            newInfo.UseDefaultColor = useDefaultColor;
            this.apiColorMap.Add(apiName, newInfo);

            return color;
        }

        private void TraceView_GetAPIColor(object sender, TraceViewGetAPIColorEventArgs e)
        {
            // e.Object is the row's APIInfo; the cast throws for any other object.
            e.APIColor =  GetAPIColor(((APIInfo)e.Object).Interface, e.DefaultColor);
        }

        /// <summary>
        /// Handles clicks on the two link columns. The row index is used directly as an index into
        /// the thread branch's timeline items, relying on rows and CPU items sharing order. Column
        /// 4 zooms to the device block of an enqueue call or to the CPU block otherwise; column 5
        /// raises ShowOccupancyEvent for kernels with occupancy data.
        /// </summary>
        private void TraceView_CellLinkClicked(object sender, TraceViewSelectedCellEventArgs e)
        {
            TimelineBranch branch = this.traceView.GetTimelineBranchForTrace(e.TraceIndex);
            if (branch != null && e.SelectedAPIIndex < branch.TimelineItems.Count)
            {
                TimelineItem item = branch.TimelineItems[e.SelectedAPIIndex];
                CLEnqueueAPITimelineItem clitem = null;
                if (item is CLEnqueueAPITimelineItem)
                {
                    clitem = (CLEnqueueAPITimelineItem)item;
                }
                if (e.ColumnIndex == 4)
                {
                    if (clitem != null)
                    {
                        this.traceView.Timeline.ZoomIn(clitem.GPUItem);
                    }
                    else
                    {
                        this.traceView.Timeline.ZoomIn(item);
                    }
                }
                else if (e.ColumnIndex == 5 && clitem != null && clitem.GPUItem is CLKernelTimelineItem)
                {
                    CLKernelTimelineItem kitem = (CLKernelTimelineItem)clitem.GPUItem;
                    if (this.showOccupancyCallback != null && kitem.KernelOccupancy != null)
                    {
                        this.showOccupancyCallback.Invoke(kitem.KernelOccupancy, e.SelectedAPIIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Supplies text for the callback-valued columns: column 4 shows the device block's text,
        /// column 5 the kernel occupancy formatted with two decimals, passed through
        /// Util.RemoveTrailingZero and suffixed with a percent sign. Rows without an enqueue item,
        /// or beyond the branch's items, show empty text.
        /// </summary>
        private void TraceView_GetCellValue(object sender, TraceViewGetCellValueEventArgs e)
        {
            TimelineBranch branch = this.traceView.GetTimelineBranchForTrace(e.TraceIndex);
            if (branch != null && e.SelectedAPIIndex < branch.TimelineItems.Count)
            {
                TimelineItem item = branch.TimelineItems[e.SelectedAPIIndex];
                if (item is CLEnqueueAPITimelineItem)
                {
                    CLEnqueueAPITimelineItem clitem = (CLEnqueueAPITimelineItem)item;
                    if (e.ColumnIndex == 4)
                    {
                        e.Value = clitem.GPUItem.Text;
                    }
                    else if (e.ColumnIndex == 5 && clitem.GPUItem is CLKernelTimelineItem)
                    {
                        CLKernelTimelineItem kitem = (CLKernelTimelineItem)clitem.GPUItem;
                        // A negative occupancy, or none, leaves the cell value as it was.
                        if (kitem.KernelOccupancy != null && kitem.KernelOccupancy.Occupancy >= 0)
                        {
                            e.Value = string.Format("{0}%", Util.RemoveTrailingZero(kitem.KernelOccupancy.Occupancy.ToString("F2")));
                        }
                    }
                }
                else
                {
                    e.Value = string.Empty;
                }
            }
            else
            {
                e.Value = string.Empty;
            }
        }

        /// <summary>
        /// Selects the table row for the summary link's thread and call sequence id, using the same
        /// tab name format as LoadAPIInfo.
        /// </summary>
        void SumView_ShowAPITraceViewHyperlinkClickedEvent(uint tid, uint seqid)
        {
            this.traceView.SelectApiTraceCall(string.Format(HostThreadLabel, tid), (int)seqid);
        }

        /// <summary>
        /// Finds the thread branch by its HostThreadLabel name and zooms to the device block of the
        /// call at seqid; calls without a device block, or an out-of-range seqid, do nothing.
        /// </summary>
        void SumView_ShowTimelineViewHyperlinkClickedEvent(uint tid, uint seqid)
        {
            TimelineBranch threadBranch = traceView.Timeline.GetBranchByName(string.Format(HostThreadLabel, tid), false);
            if (threadBranch != null && threadBranch.TimelineItems.Count > seqid)
            {
                TimelineItem item = threadBranch.TimelineItems[(int)seqid];
                if (item is CLEnqueueAPITimelineItem)
                {
                    CLEnqueueAPITimelineItem clitem = (CLEnqueueAPITimelineItem)item;
                    if (clitem.GPUItem != null)
                    {
                        traceView.Timeline.ZoomIn(clitem.GPUItem);
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies the two global display options the constructor applied.
        /// </summary>
        void TraceOptions_DisplayOptionsChanged(object sender, EventArgs e)
        {
            traceView.Timeline.VisualEffects = GlobalSettings.Instance.TraceOptions.UseVisualEffects;
            traceView.Timeline.PivotMouseTracking = GlobalSettings.Instance.TraceOptions.PivotMouseTracking;
        }

        /// <summary>
        /// Fires navigation only if the popup found symbol info and someone subscribed; clearing it
        /// afterwards means a later click does nothing until the next popup fills it again.
        /// </summary>
        private void MIGoToSrc_Click(object sender, EventArgs e)
        {
            if (this.selectedAPISymInfo != null)
            {                
                if (sourceNavigationRequestCallback != null)
                {
                    sourceNavigationRequestCallback(this.selectedAPISymInfo);
                    this.selectedAPISymInfo = null;
                }
            }
        }

        /// <summary>
        /// Runs before the context menu shows. It recovers the thread id from the last word of the
        /// selected tab's text, e.g. "Host Thread 1234" gives 1234, and asks subscribers for the
        /// symbol of the selected call by its position in the thread list rather than its displayed
        /// number, so clGetEventInfo rows work too. Without symbol info the item is disabled, and
        /// its text hints at the Trace Options when the trace session has no symbol file.
        /// </summary>
        private void ApiTraceItemContextMenu_Popup(object sender, EventArgs e)
        {
            if (traceView.SelectedAPITraceObject != null && traceView.SelectedAPITraceObject is APIInfo)
            {
                APIInfo info = traceView.SelectedAPITraceObject as APIInfo;
                if (this.symbolInfoRequestCallback != null)
                {
                    uint TID = 0;
                    if (!string.IsNullOrEmpty(this.traceView.SelectedTabText))
                    {
                        string[] token = this.traceView.SelectedTabText.Split(' ');
                        if (uint.TryParse(token[token.Length - 1], out TID))
                        {
                            // The handler writes selectedAPISymInfo directly through the out
                            // parameter, replacing any earlier value.
                            this.symbolInfoRequestCallback(TID, info.Index.ArrayIndex, out selectedAPISymInfo);
                            if (this.selectedAPISymInfo == null)
                            {
                                // When the current session is not a TraceSession, the menu item
                                // keeps its previous text and enabled state.
                                if (this.CurrentSession != null && this.CurrentSession is TraceSession)
                                {
                                    TraceSession ts = this.CurrentSession as TraceSession;
                                    if (string.IsNullOrEmpty(ts.SymbolFile))
                                    {
                                        this.menuItemGoToSrc.Text = "Go to &source code(Enable navigation to source code in the Trace Options.)";
                                    }
                                    else
                                    {
                                        this.menuItemGoToSrc.Text = "Go to &source code";
                                    }

                                    this.menuItemGoToSrc.Enabled = false;
                                }
                            }
                            else
                            {
                                this.menuItemGoToSrc.Text = "Go to &source code";
                                this.menuItemGoToSrc.Enabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Removing with a new delegate works because delegates compare by target and
                // method; without this the global options event would keep referencing and
                // updating a disposed control.
                GlobalSettings.Instance.TraceOptions.DisplayOptionsChanged -= new EventHandler(TraceOptions_DisplayOptionsChanged);
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.traceView = new AMD.GDTControls.TraceView.TraceView();
            this.traceView.SuspendLayout();
            this.SuspendLayout();
            // 
            // traceView
            // 
            this.traceView.AutoSyncTimeline = AMD.GDTControls.TraceView.TimelineAutoSyncMode.None;
            this.traceView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traceView.Location = new System.Drawing.Point(0, 0);
            this.traceView.Name = "traceView";
            this.traceView.Orientation = System.Windows.Forms.Orientation.Horizontal;            
            this.traceView.Size = new System.Drawing.Size(350, 325);
            this.traceView.SplitterDistance = 162;
            this.traceView.TabIndex = 0;
            this.traceView.CellLinkClicked += new AMD.GDTControls.TraceView.TraceView.OnCellLinkClicked(this.TraceView_CellLinkClicked);
            this.traceView.GetAPIColor += new AMD.GDTControls.TraceView.TraceView.OnGetAPIColor(this.TraceView_GetAPIColor);
            this.traceView.GetCellValue += new AMD.GDTControls.TraceView.TraceView.OnGetCellValue(this.TraceView_GetCellValue);
            // 
            // TraceViewWrapper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.traceView);
            this.Name = "TraceViewWrapper";
            this.Size = new System.Drawing.Size(350, 325);
            this.traceView.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The designer-created control hosting the tables, tabs and timeline; its three callbacks
        /// are wired in InitializeComponent.
        /// </summary>
        private AMD.GDTControls.TraceView.TraceView traceView;
    }
}
