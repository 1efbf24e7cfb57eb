/*
 * Provides the Visual Studio tool windows for an OpenCL profiler: a session explorer, a kernel
 * occupancy HTML viewer, and a timeline item that draws a sampled curve. The explorer binds six
 * toolbar commands to handlers that profile the startup project, import result files, clear
 * sessions, or open settings and help. Profiling and import go through SessionManager.Instance,
 * either on a worker thread or inline, and the manager's NewSessionAdded event feeds new sessions
 * back into the tree. Opening a session shows the matching viewer window through the package.
 * Worker threads share the isProfiling flag, guarded by sessionLock, so a second profile or import
 * started during a run warns and exits.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Thread = System.Threading.Thread;

using System.ComponentModel.Design;
using System.Drawing;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics;
using AMD.GDTControls;
using AMD.GDTControls.Timeline;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;
using EnvDTE80;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// Tool window that hosts the session tree. It turns toolbar clicks, mouse clicks and file
    /// drops into profiling, import and open actions. It also clears or hides the viewer windows
    /// whose session is removed from the tree.
    /// </summary>
    [Guid(GuidList.GuidSessionExplorerWindowString)]
    public class SessionExplorerWindow : ToolWindowPane
    {
        /// <summary>
        /// Created once in the constructor; every handler reaches the tree through
        /// control.SessionExplorer.
        /// </summary>
        SessionExplorerControl control = null;
        /// <summary>
        /// Created lazily on the first import and then reused, so later imports share the same
        /// dialog instance and its FilterIndex.
        /// </summary>
        System.Windows.Forms.OpenFileDialog openFileDialog = null;
        /// <summary>
        /// True while a worker thread is profiling or importing. It is tested and set in a single
        /// lock block, so two threads cannot both see false and start together.
        /// </summary>
        bool isProfiling;
        /// <summary>
        /// Lock object guarding isProfiling; used only by the three worker-thread methods.
        /// </summary>
        Object sessionLock;
        /// <summary>
        /// Both dialogs are built once with the window and shown again on each button press.
        /// </summary>
        OptionsWindow optionsWindow = new OptionsWindow();
        CHMHelp helpWindow = new CHMHelp("CLSessionExplorerPage.html");
        
        /// <summary>
        /// Registers the six toolbar commands, then builds the control and subscribes to tree,
        /// drag-drop and session manager events. The commands are only registered when the menu
        /// command service is available; without it the toolbar buttons have no handlers.
        /// </summary>
        public SessionExplorerWindow()
            : base(null)
        {
            this.Caption = Resources.SessionExplorerWindowTitle; // window title
            // Set the image that will appear on the tab of the window frame.
            // when docked with an other window.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 5;

            // Attaches the toolbar defined in the command table to the top edge of this pane.
            this.ToolBar = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ToolbarID);            
            this.ToolBarLocation = (int)VSTWT_LOCATION.VSTWT_TOP;

            OleMenuCommandService mcs = this.GetService
                (typeof(IMenuCommandService)) as OleMenuCommandService;
            // A null service skips every AddCommand below, but the control and event wiring
            // further down still runs.
            if (null != mcs)
            {

                #region Handling the play button
                // Create the command for the menu item.
                CommandID menuCommandPlay = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.PlayButtonID);
                MenuCommand menuItemPlay = new MenuCommand(
                    new EventHandler(this.ButtonPlayHandler),
                    menuCommandPlay);
                mcs.AddCommand(menuItemPlay);
                #endregion

                #region Handling the play API Trace button
                // Create the command for the menu item.
                CommandID menuCommandAPITrace = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.APITraceButtonID);
                MenuCommand menuItemAPITrace = new MenuCommand(
                    new EventHandler(this.ButtonAPITraceHandler),
                    menuCommandAPITrace);
                mcs.AddCommand(menuItemAPITrace);
                #endregion

                #region Handling the reset button
                // Create the command for the menu item.
                CommandID menuCommandClear = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ClearButtonID);
                MenuCommand menuItemClear = new MenuCommand(
                    new EventHandler(this.ButtonClearHandler),
                    menuCommandClear);
                mcs.AddCommand(menuItemClear);
                #endregion

                #region Handling the import button
                // Create the command for the menu item.
                CommandID menuCommandImport = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ImportButtonID);
                MenuCommand menuItemImport = new MenuCommand(
                    new EventHandler(this.ButtonImportHandler),
                    menuCommandImport);
                mcs.AddCommand(menuItemImport);
                #endregion

                #region Handling the settings button
                // Create the command for the menu item.
                CommandID menuCommandSettings = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.SettingsButtonID);
                MenuCommand menuItemSettings = new MenuCommand(
                    new EventHandler(this.ButtonSettingsHandler),
                    menuCommandSettings);
                mcs.AddCommand(menuItemSettings);
                #endregion

                #region Handling the help button
                // Create the command for the menu item.
                CommandID menuCommandHelp = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.HelpButtonID);
                MenuCommand menuItemHelp = new MenuCommand(
                    new EventHandler(this.ButtonHelpHandler),
                    menuCommandHelp);
                mcs.AddCommand(menuItemHelp);
                #endregion
            }

            // Defaults to running profiling and import on background threads. This also makes
            // SessionMgr_NewSessionAdded add nodes through the async path.
            ProfileInWorkingThread = true;
            isProfiling = false;
            // Must exist before any handler can start a worker thread that locks on it.
            sessionLock = new Object();

            // Construct the control.
            control = new SessionExplorerControl();
            // DragEnter and DragDrop only fire on a control that accepts drops.
            control.AllowDrop = true;

            // Connect to events exposed by the SessionExplorer.
            control.SessionExplorer.NodeMouseClick += new TreeNodeMouseClickEventHandler(SessionExplorer_NodeMouseClick);
            control.DragDrop += new DragEventHandler(SessionExplorer_DragDrop);
            control.DragEnter += new DragEventHandler(SessionExplorer_DragEnter);
            // Removing a node from the tree triggers viewer cleanup and removal from
            // SessionManager in SessionExplorer_SessionNodeRemoved.
            control.SessionExplorer.SessionNodeRemoved += new OnSessionNodeRemoved(SessionExplorer_SessionNodeRemoved);
            // Fired after AddSessionNodeAsync finishes adding a node; the handler expands the
            // node's parent and opens the session.
            control.SessionExplorer.SessionNodeAddedAsync += new OnSessionNodeAddedAsync(SessionExplorer_SessionNodeAddedAsync);
            // SessionManager is a singleton, so these handlers receive every session it adds or
            // clears, including those produced by profile and import runs started here.
            SessionManager.Instance.NewSessionAdded += new OnNewSessionAdded(SessionMgr_NewSessionAdded);
            SessionManager.Instance.ClearSessions += new OnClearSessions(SessionMgr_ClearSessions);

            // Starts empty; saved per-project choices live only in memory for the life of this
            // window.
            OpenedProjectList = new List<string>();
        }

        /// <summary>
        /// Chooses between starting a worker thread and running on the calling thread, for both
        /// profiling and import.
        /// </summary>
        public bool ProfileInWorkingThread
        {
            get;
            set;
        }

        /// <summary>
        /// This property returns the handle to the window that should be returned to the underlying 
        /// Shell when the tool windows Window property is called. Typically, this will return the
        /// handle to a user control that implements the tool windows UI.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return this.control;
            }
        }
        /// <summary>
        /// Each entry is one setting record whose four fields are joined by Environment.NewLine:
        /// project full name, platform and configuration, application command, and whether the
        /// original setting was last used.
        /// </summary>
        private List<String> OpenedProjectList
        {
            get;
            set;
        }

        /// <summary>
        /// Loads earlier sessions the first time a window is created, guarded by SessionManager's
        /// IsPreviousSessionsLoaded flag. BeginUpdate/EndUpdate suppress repainting while the nodes
        /// are added. Nothing is loaded when the DTE service is unavailable.
        /// </summary>
        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();

            DTE2 dte = this.GetService(typeof(DTE)) as DTE2;

            if (!SessionManager.Instance.IsPreviousSessionsLoaded && dte != null)
            {
                string strInfo = string.Empty;
                control.SessionExplorer.BeginUpdate();
                SessionManager.Instance.LoadPreviousSessions(ref dte, out strInfo);
                control.SessionExplorer.EndUpdate();
            }
        }

        /// <summary>
        /// Public so outside code can batch tree changes; each call must be paired with
        /// EndUpdateExplorer, or the tree stops repainting.
        /// </summary>
        public void BeginUpdateExplorer()
        {
            control.SessionExplorer.BeginUpdate();
        }

        public void EndUpdateExplorer()
        {
            control.SessionExplorer.EndUpdate();
        }

        /// <summary>
        /// Performance counter profiling of the current startup project.
        /// </summary>
        private void ButtonPlayHandler(object sender, EventArgs arguments)
        {
            DTE2 dte = this.GetService(typeof(DTE)) as DTE2;

            ProfileProject(ref dte, ProfileType.ptPerformance);
        }

        /// <summary>
        /// Same flow as ButtonPlayHandler, with the API trace profile type.
        /// </summary>
        private void ButtonAPITraceHandler(object sender, EventArgs arguments)
        {
            DTE2 dte = this.GetService(typeof(DTE)) as DTE2;

            ProfileProject(ref dte, ProfileType.ptAPITrace);
        }

        /// <summary>
        /// Prompts only when the tree has nodes; an empty tree does nothing. After a Yes, the four
        /// viewer windows are hidden even if clearing failed. In that case a warning is shown
        /// first, with the manager's detail text appended when there is any.
        /// </summary>
        private void ButtonClearHandler(object sender, EventArgs arguments)
        {
            if (control.SessionExplorer.Nodes.Count > 0 && System.Windows.Forms.MessageBox.Show("Are you sure you want to delete all sessions?", "Delete all sessions", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                string strInfo = string.Empty;
                if (!control.ClearSessionExplorer(out strInfo))
                {
                    string strMsg = "An error occurred when attempting to clear all sessions.";
                    if (strInfo != string.Empty)
                    {
                        strMsg += "\n\n";
                        strMsg += strInfo;
                    }
                    ShowWarningBox(strMsg);
                }

                // hide windows
                CLProfilerPackage package = ((CLProfilerPackage)this.Package);
                package.HideSessionWindow(sender, arguments);
                package.HideTimelineWindow(sender, arguments);
                package.HideCodeViewerWindow(sender, arguments);
                package.HideKernelOccupancyViewerWindow(sender, arguments);
            }
        }

        /// <summary>
        /// ParameterizedThreadStart accepts a single object, so the file name and type are packed
        /// into an ImportSessionParam and unpacked in ImportSessionThread.
        /// </summary>
        private void ImportSession(string strFileName, ProfileType profileType)
        {
            if (ProfileInWorkingThread)
            {
                Thread threadImport = new Thread(new ParameterizedThreadStart(ImportSessionThread));
                ImportSessionParam obj = new ImportSessionParam();
                obj.FileName = strFileName;
                obj.Type = profileType;
                threadImport.Start(obj);
            }
            else
            {
                ImportSessionHelper(strFileName, profileType);
            }
        }

        /// <summary>
        /// The source folder is the file's directory with a trailing backslash; for example,
        /// "C:\out\run.atp" gives "C:\out\". For API trace files, summary pages must be generated
        /// before the session is added. If that fails, a warning is shown and no session is added.
        /// </summary>
        private void ImportSessionHelper(string strFileName, ProfileType profileType)
        {
            string strSrcFolder = System.IO.Path.GetDirectoryName(strFileName) + "\\";

            // generate summary page for API Trace
            if (profileType == ProfileType.ptAPITrace)
            {
                DTE2 dte = this.GetService(typeof(DTE)) as DTE2;
                string strInfo = string.Empty;
                if (!SessionManager.Instance.GenerateSummaryPages(ref dte, strFileName, out strInfo))
                {
                    ShowWarningBox(strInfo);
                    return;
                }
            }

            SessionManager.Instance.AddSession(string.Empty, strSrcFolder, strFileName, profileType);
        }

        /// <summary>
        /// Uses the extension first and sniffs the content only for other names. The EndsWith
        /// checks are case-sensitive, so "RUN.CSV" is sniffed rather than matched. Exceptions from
        /// opening the file propagate to the caller; the drag-drop handler catches them.
        /// </summary>
        private ProfileType GetProfileType(string strFileName)
        {
            ProfileType type = ProfileType.ptUnknown;
            // if profile result file has file extension "csv", it must be performance counter profile result
            if (strFileName.EndsWith(".csv"))
            {
                type = ProfileType.ptPerformance;
            }
            // if profile result file has file extension ".atp", it must be application trace profile result
            else if (strFileName.EndsWith(".atp"))
            {
                type = ProfileType.ptAPITrace;
            }
            else
            {
                // if the file extension is not any of above, open the file to check the context
                System.IO.FileStream fs = System.IO.File.OpenRead(strFileName);
                // Only the first 64 bytes are examined. The whole buffer is decoded, so for
                // shorter files the unread tail is zero bytes, which decode to NUL characters and
                // do not affect the Contains checks.
                int streamLength = 64;
                Byte[] bytesInStream = new Byte[streamLength];
                streamLength = fs.Read(bytesInStream, 0, streamLength);
                fs.Close();

                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                string strFirstLine = ascii.GetString(bytesInStream);

                // Tracefile version has been defined in application trace profile result file
                if (strFirstLine.Contains("TraceFileVersion="))
                {
                    // Checked before the separator test, so a trace header that also contains a
                    // comma is still classed as an API trace.
                    type = ProfileType.ptAPITrace;
                }
                else if (strFirstLine.Contains(",") || strFirstLine.Contains("#")) // Seperator is ',' or '#'
                {
                    // For example, a header "Method,ExecutionOrder" becomes performance, while 64
                    // bytes with neither marker leave ptUnknown.
                    type = ProfileType.ptPerformance;
                }
            }
            return type;
        }

        /// <summary>
        /// FilterIndex is 1-based. Index 2 forces a performance result and 3 forces an API trace.
        /// Index 1 (the combined filter) and 4 (all files) fall back to GetProfileType.
        /// </summary>
        private void ButtonImportHandler(object sender, EventArgs arguments)
        {
            if (openFileDialog == null)
            {
                openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "Import Profile Result";
                openFileDialog.Filter = "Profile Result (*.csv;*.atp)|*.csv;*.atp|Performance Counter Profile Result (*.csv)|*.csv|Application Trace Profile Result (*.atp)|*.atp|All Files (*.*)|*.*";
            }
            
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string strFileName = openFileDialog.FileName;
                ProfileType type = ProfileType.ptUnknown;
                if (openFileDialog.FilterIndex == 2)
                {
                    type = ProfileType.ptPerformance;
                }
                else if (openFileDialog.FilterIndex == 3)
                {
                    type = ProfileType.ptAPITrace;
                }
                else
                {
                    type = GetProfileType(strFileName);
                }

                // check the selected file type
                if (type == ProfileType.ptUnknown)
                {
                    // Only reached through sniffing, since indexes 2 and 3 always set a known
                    // type.
                    ShowWarningBox("The specified file does not appear to be a valid profile result file");
                    return;
                }

                ImportSession(openFileDialog.FileName, type);
            }
        }

        /// <summary>
        /// Clears any viewer still showing the removed session before SessionManager drops it.
        /// Performance sessions check the session and code viewers, API traces check the timeline,
        /// and the kernel occupancy window is checked for both. FindToolWindow with create=false
        /// returns null for a window never created; the calls passing true create the window if
        /// needed.
        /// </summary>
        private void SessionExplorer_SessionNodeRemoved(SessionExplorer sender, SessionTreeNode node)
        {
            CLProfilerPackage package = ((CLProfilerPackage)this.Package);
            if (package != null)
            {
                if (node.Session.ProfileType == ProfileType.ptPerformance)
                {
                    SessionWindow sessionWindow = (SessionWindow)package.FindToolWindow(typeof(SessionWindow), 0, false);
                    // The reference comparison matches only the exact Session object being
                    // removed.
                    if (sessionWindow != null && sessionWindow.CurrentSession != null && sessionWindow.CurrentSession == node.Session)
                    {
                        package.HideSessionWindow(this, null);
                        sessionWindow.Clear();
                    }

                    CodeViewerWindow codeViewerWindow = (CodeViewerWindow)package.FindToolWindow(typeof(CodeViewerWindow), 0, true);
                    if (codeViewerWindow != null && codeViewerWindow.CurrentSession != null && codeViewerWindow.CurrentSession == node.Session)
                    {
                        package.HideCodeViewerWindow(this, null);
                        codeViewerWindow.Clear();
                    }

                }
                else if (node.Session.ProfileType == ProfileType.ptAPITrace)
                {
                    TimelineWindow timelineWindow = (TimelineWindow)package.FindToolWindow(typeof(TimelineWindow), 0, false);
                    if (timelineWindow != null && timelineWindow.CurrentSession != null && timelineWindow.CurrentSession == node.Session)
                    {
                        package.HideTimelineWindow(this, null);
                        timelineWindow.Clear();
                    }
                }

                KernelOccupancyWindow kernelOccupancyWindow = (KernelOccupancyWindow)package.FindToolWindow(typeof(KernelOccupancyWindow), 0, true);
                if (kernelOccupancyWindow != null && kernelOccupancyWindow.CurrentSession != null && kernelOccupancyWindow.CurrentSession == node.Session)
                {
                    package.HideKernelOccupancyViewerWindow(this, null);
                    kernelOccupancyWindow.Clear();

                }
            }

            string strInfo;
            // A failed removal shows a warning, and the manager's detail text is appended when it
            // is not empty.
            if (!SessionManager.Instance.RemoveSession(node.Session, true, out strInfo))
            {
                string strWarning = "An error occurred when attempting to delete a session.";
                if (strInfo != string.Empty)
                {
                    strWarning += "\n\n";
                    strWarning += strInfo;
                }
                ShowWarningBox(strWarning);
            }
        }

        private void ButtonSettingsHandler(object sender, EventArgs arguments)
        {
            optionsWindow.ShowDialog();
        }

        private void ButtonHelpHandler(object sender, EventArgs arguments)
        {
            helpWindow.ShowHelp();
        }

        /// <summary>
        /// Left clicks on session nodes open that session; other buttons and non-session nodes,
        /// such as group parents, are ignored.
        /// </summary>
        private void SessionExplorer_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (!control.SessionExplorer.IsSessionNode(e.Node))
                {
                    return;
                }

                SessionTreeNode node = (SessionTreeNode)e.Node;
                OpenSession(node.Session, node);
            }
        }

        /// <summary>
        /// Loads the session file on first open, then shows and fills the viewer for its type.
        /// Returns true only when that viewer reports success. A session with an empty name returns
        /// false without any message.
        /// </summary>
        private bool OpenSession(Session session, SessionTreeNode node)
        {
            string strSessionName = session.Name;
            Debug.Assert(!string.IsNullOrEmpty(strSessionName));
            if (!string.IsNullOrEmpty(strSessionName))
            {
                bool isLoadFileFailed = false;
                string strInfo = string.Empty;
                if (!session.IsLoaded)
                {
                    // Runs only on the first open; later opens reuse the loaded data.
                    isLoadFileFailed = !session.Load(out strInfo);

                    // generate summary page for old API Trace sessions
                    if (session.ProfileType == ProfileType.ptAPITrace && GlobalSettings.Instance.TraceOptions.GenerateSummaryPage)
                    {
                        DTE2 dte = this.GetService(typeof(DTE)) as DTE2;
                        // This call writes into strInfo as well, replacing any load message from
                        // session.Load above.
                        if (!SessionManager.Instance.GenerateSummaryPages(ref dte, session.OutputFileName, out strInfo))
                        {
                            ShowWarningBox(strInfo);
                        }
                    }
                }

                CLProfilerPackage package = ((CLProfilerPackage)this.Package);
                // Stays false when the package is unavailable or the profile type is neither
                // performance nor API trace, so those cases also end in the "Unable to load"
                // warning.
                bool isLoaded = false;
                string strError = string.Empty;
                if (package != null)
                {
                    if (session.ProfileType == ProfileType.ptPerformance)
                    {
                        package.ShowSessionWindow(null, null);
                        isLoaded = package.LoadSession(session);
                    }
                    else if (session.ProfileType == ProfileType.ptAPITrace)
                    {
                        package.ShowTimelineWindow(null, null);
                        isLoaded = package.LoadTimeline(session, out strError);
                    }
                }
                
                if (!isLoaded)
                {
                    string info = "Unable to load profile data.";
                    // The load detail is appended only when Load itself failed, not when only the
                    // viewer failed.
                    if (isLoadFileFailed && strInfo != string.Empty)
                    {
                        info += "\n\n";
                        info += strInfo;
                    }

                    if (strError != string.Empty)
                    {
                        info += "\n\n";
                        info += strError;
                    }

                    ShowWarningBox(info);
                    return false;
                }

                // Nodes without a parent are not selected or focused, but the session is still
                // reported as opened.
                if (null != node && node.Parent != null)
                {
                    node.Parent.Expand();
                    control.SessionExplorer.SelectedNode = node;
                    control.Focus();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Worker entry for performance profiling. The early return under the lock leaves the flag
        /// set by the running thread untouched. The flag is cleared only after
        /// SessionManager.ProfileProject returns.
        /// </summary>
        private void ProfileThread(object obj)
        {
            lock (sessionLock)
            {
                if (isProfiling)
                {
                    ShowWarningBox("AMD APP Profiler is still profiling. Please wait until the current session is finished.");
                    return;
                }
                isProfiling = true;
            }
           
            IVsStatusbar statusBar = (IVsStatusbar)GetService(typeof(IVsStatusbar));
            if (statusBar != null)
            {
                statusBar.SetText("AMD APP Profiler is profiling...");
            }
            
            // obj is the DTE2 passed to thread.Start in ProfileProject.
            DTE2 dte = (DTE2)obj;
            string strInfo = string.Empty;
            Session session = null;
            if (!SessionManager.Instance.ProfileProject(ref dte, ProfileType.ptPerformance, out strInfo, out session))
            {
                ShowWarningBox(strInfo);
                if (statusBar != null)
                {
                    statusBar.SetText("Ready");
                }
            }
            // The flag is cleared on both success and failure, so a failed run does not block
            // later runs.
            lock (sessionLock)
            {
                isProfiling = false;
            }
            
            if (statusBar != null)
            {
                statusBar.SetText("Ready");
            }
        }

        /// <summary>
        /// Carrier for ParameterizedThreadStart. Being a struct, it is boxed when passed and
        /// unboxed as a copy in ImportSessionThread.
        /// </summary>
        private struct ImportSessionParam
        {
            public string FileName { get; set; }
            public ProfileType Type { get; set; }
        }

        /// <summary>
        /// Shares isProfiling with the profiling threads, so an import and a profile run cannot
        /// overlap; whichever starts second warns and exits.
        /// </summary>
        private void ImportSessionThread(object obj)
        {
            lock (sessionLock)
            {
                if (isProfiling)
                {
                    ShowWarningBox("AMD APP Profiler is still loading a session. Please wait until the loading is complete.");
                    return;
                }
                isProfiling = true;
            }

            IVsStatusbar statusBar = (IVsStatusbar)GetService(typeof(IVsStatusbar));
            if (statusBar != null)
            {
                statusBar.SetText("AMD APP Profiler is importing session...");
            }

            ImportSessionParam para = (ImportSessionParam)obj;
            ImportSessionHelper(para.FileName, para.Type);

            lock (sessionLock)
            {
                isProfiling = false;
            }

            if (statusBar != null)
            {
                statusBar.SetText("Ready");
            }
        }

        /// <summary>
        /// Same sequence as ProfileThread, except it requests an API trace from SessionManager.
        /// </summary>
        private void TraceThread(object obj)
        {
            lock (sessionLock)
            {
                if (isProfiling)
                {
                    ShowWarningBox("AMD APP Profiler is still profiling. Please wait until the current session is finished.");
                    return;
                }
                isProfiling = true;
            }

            IVsStatusbar statusBar = (IVsStatusbar)GetService(typeof(IVsStatusbar));
            if (statusBar != null)
            {
                statusBar.SetText("AMD APP Profiler is profiling...");
            }

            DTE2 dte = (DTE2)obj;
            string strInfo = string.Empty;
            Session session = null;
            if (!SessionManager.Instance.ProfileProject(ref dte, ProfileType.ptAPITrace, out strInfo, out session))
            {
                ShowWarningBox(strInfo);
                if (statusBar != null)
                {
                    statusBar.SetText("Ready");
                }
            }

            lock (sessionLock)
            {
                isProfiling = false;
            }

            if (statusBar != null)
            {
                statusBar.SetText("Ready");
            }
        }

        /// <summary>
        /// Raised once AddSessionNodeAsync has placed the node. The node's group is expanded and
        /// the new session is opened at once.
        /// </summary>
        private void SessionExplorer_SessionNodeAddedAsync(SessionTreeNode node)
        {
            if (node.Parent != null)
            {
                node.Parent.Expand();
            }

            OpenSession(node.Session, node);
        }

        /// <summary>
        /// Accepts only file drops. Copy, Move and Scroll are all allowed, so the cursor shows a
        /// drop target for any dragged file.
        /// </summary>
        private void SessionExplorer_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll : DragDropEffects.None;
        }

        /// <summary>
        /// Only the first dropped file is imported; any others are ignored. Exceptions such as an
        /// unreadable file in GetProfileType are shown as a warning instead of escaping the
        /// handler.
        /// </summary>
        private void SessionExplorer_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    string strFileName = files[0];
                    ProfileType type = GetProfileType(strFileName);
                    if (type == ProfileType.ptUnknown)
                    {
                        ShowWarningBox("The specified file does not appear to be a valid profile result file");
                        return;
                    }

                    ImportSession(strFileName, type);
                }
            }
            catch (Exception ex)
            {
                ShowWarningBox(ex.Message);
            }
        }

        /// <summary>
        /// Previous sessions, or all sessions when running inline, are added to the tree directly.
        /// New sessions from a worker thread go through AddSessionNodeAsync and are opened by
        /// SessionExplorer_SessionNodeAddedAsync.
        /// </summary>
        private void SessionMgr_NewSessionAdded(Session session, bool isPreviousSession, bool isActiveProjectSession)
        {
            if (isPreviousSession || !ProfileInWorkingThread)
            {
                SessionTreeNode node = control.AddSession(session);

                // The active project's group is expanded and other groups are collapsed, so loaded
                // history does not open every group.
                if(isActiveProjectSession)
                {
                    if (node.Parent != null)
                    {
                        node.Parent.Expand();
                    }
                }
                else
                {
                    if (node.Parent != null)
                    {
                        node.Parent.Collapse();
                    }
                }

                // Restored sessions are only listed; a newly profiled or imported session is
                // opened immediately.
                if (!isPreviousSession)
                {
                    OpenSession(session, node);
                }
            }
            else
            {
                control.SessionExplorer.AddSessionNodeAsync(session);
            }
        }

        /// <summary>
        /// Clears only the tree nodes; hiding the viewer windows is done in ButtonClearHandler.
        /// </summary>
        private void SessionMgr_ClearSessions(SessionManager sessionMgr)
        {
            control.SessionExplorer.Clear();
        }

        /// <summary>
        /// Shows a modal shell message box with an OK button and a warning icon, titled with the
        /// profiler name. ThrowOnFailure turns a failing HRESULT from the shell into an exception.
        /// The worker threads also call this method.
        /// </summary>
        private void ShowWarningBox(string strInfo)
        {
            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid clsid = Guid.Empty;
            int result;

            ErrorHandler.ThrowOnFailure(uiShell.ShowMessageBox(
                       0,
                       ref clsid,
                       "AMD APP Profiler",
                       strInfo,
                       string.Empty,
                       0,
                       OLEMSGBUTTON.OLEMSGBUTTON_OK,
                       OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST,
                       OLEMSGICON.OLEMSGICON_WARNING,
                       0,        // false
                       out result));
        }

        /// <summary>
        /// Seeds the settings dialog with the project's current launch parameters. It shows the
        /// dialog when an error needs correcting or when the ShowProfileSetting option is on.
        /// Returns false only if the user cancels. When a custom setting is in use, the ref
        /// parameters are overwritten with the dialog's values; otherwise they pass through
        /// unchanged.
        /// </summary>
        private bool ShowProfileSettingDialog(ref DTE2 dte, ref string strProjectCommand, 
            ref string strProjectCommandArguments, ref string strProjectWorkingDir, ref bool mergeEnvironment, ref string strProjectEnvironment,
            bool errInSetting, string strErrorMessage)
        {            
            ProfileSetting settingDlg = new ProfileSetting();
            ProfileSetting.ProfileSettingData profilerSettings = new ProfileSetting.ProfileSettingData();

            // Finding current platform and config.
            Array startupProjects = (Array)dte.Solution.SolutionBuild.StartupProjects;
            // Takes the first startup project only. With no startup project, GetValue(0) throws,
            // and the catch in ProfileProject reports "Failed to profile."
            string startupProjectName = startupProjects.GetValue(0).ToString();
            EnvDTE.Project project = SolutionUtil.GetProject(dte.Solution, startupProjectName);
            // Platform and configuration names are joined without a separator; for example, "x64"
            // and "Debug" give the lookup key "x64Debug".
            string strPlatformConfig = project.ConfigurationManager.ActiveConfiguration.PlatformName + project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            string strProjFullName = project.FullName;

            // Get saved values
            string strProjectCmd = string.Empty;
            // Defaults to the original setting when nothing has been saved for this project and
            // configuration.
            bool isLastUsedOriginal = true;
            bool result = GetSettingOfProject(strProjFullName, strPlatformConfig, ref strProjectCmd, ref isLastUsedOriginal);

            if (result)
            {
                // Found saved setting, set flag to saved value.
                settingDlg.OriginalSelected = isLastUsedOriginal;
            }
            else
            {
                // Setting not found, set flag to true.
                settingDlg.OriginalSelected = true;
            }

            // Setting original setting data into ProfileSetting dialog
            profilerSettings.ApplicationPath = strProjectCommand;
            profilerSettings.WorkingDirectory = strProjectWorkingDir;
            profilerSettings.CommandlineArgument = strProjectCommandArguments;
            profilerSettings.MergeEnvironment = mergeEnvironment;
            profilerSettings.EnvVariableList.Clear();
            // Splits the environment block on '\n' and keeps every non-blank line; empty and
            // whitespace-only lines are dropped.
            if (string.IsNullOrEmpty(strProjectEnvironment.Trim()) == false)
            {
                string[] replaceEnvList = strProjectEnvironment.Split('\n');
                foreach (string strEnv in replaceEnvList)
                {
                    if (false == string.IsNullOrEmpty(strEnv) && false == string.IsNullOrEmpty(strEnv.Trim()))
                    {
                        profilerSettings.EnvVariableList.Add(strEnv);
                    }
                }

            }

            settingDlg.LoadDialogData(strProjFullName, profilerSettings, strPlatformConfig, strProjectCmd);
            // Setting validation set to false, since the validation of the setting will ended in ShowProfileSettingDialog, no need to do it twice in  ShowProfileSettingDialog.
            if (result && (!isLastUsedOriginal))
            {
                // Only the local copy changes. If the user last chose a custom setting, the error
                // from the original project setting is neither shown nor used to force the dialog.
                errInSetting = false;
            }

            if (errInSetting)
            {
                MessageBox.Show(strErrorMessage);
            }

            // change to use custom setting for current profile session
            if (errInSetting || GlobalSettings.Instance.GeneralOpt.ShowProfileSetting)
            {
                // Saving happens only on OK, so cancelling leaves the stored choice unchanged.
                DialogResult dResult = settingDlg.ShowDialog();
                if (DialogResult.OK == dResult)
                {                
                    settingDlg.GetProfileSetting(out profilerSettings);

                    // Save chosen setting.
                    isLastUsedOriginal = settingDlg.OriginalSelected;
                    SaveSettingOfProject(strProjFullName, strPlatformConfig, profilerSettings.ApplicationPath, isLastUsedOriginal);
                }
                else
                {
                    return false;
                }
            }            

            // Read after the dialog or without it; when the dialog was not shown, this reflects
            // the state loaded by LoadDialogData.
            if (settingDlg.UseCustomSetting)
            {
                settingDlg.GetProfileSetting(out profilerSettings);

                strProjectCommand = profilerSettings.ApplicationPath;
                strProjectWorkingDir = profilerSettings.WorkingDirectory;
                strProjectCommandArguments = profilerSettings.CommandlineArgument;
                mergeEnvironment = profilerSettings.MergeEnvironment;
                strProjectEnvironment = string.Empty;
                // Joins the variables back into one block, each followed by Environment.NewLine,
                // including the last one.
                foreach (string strEnv in profilerSettings.EnvVariableList)
                {
                    strProjectEnvironment += strEnv;
                    strProjectEnvironment += System.Environment.NewLine;

                }
            }
            return true;
        }
        /// <summary>
        /// Scans the in-memory list for a record matching the trimmed project name and
        /// configuration, and returns its command and flag. Records that do not split into exactly
        /// four parts are skipped. A flag that bool.Parse rejects is caught, and the method returns
        /// false.
        /// </summary>
        private bool GetSettingOfProject(string projFullName, string platformConfig, ref string strProjectCommand, ref bool lastUsedWasOriginal)
        {
            // Getting the setting from memory
            try
            {
                foreach (string str in OpenedProjectList)
                {
                    // Records are joined with Environment.NewLine, so on Windows each part before
                    // the last ends in '\r' after splitting on '\n'; the Trim calls remove it.
                    string[] strData = str.Split('\n');

                    if (4 == strData.Length)
                    {
                        if (strData[0].Trim() == projFullName.Trim() && strData[1].Trim() == platformConfig.Trim())
                        {
                            strProjectCommand = strData[2].Trim();
                            lastUsedWasOriginal = bool.Parse(strData[3].Trim());
                            return true;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
        /// <summary>
        /// Replaces any record for the same project and configuration with a new one at the end of
        /// the list. Errors are caught and ignored, so a failed save leaves the list as far as it
        /// got.
        /// </summary>
        private void SaveSettingOfProject(string projFullName, string platformConfig, string strProjectCommand, bool lastUsedWasOriginal)
        {
            // Save the setting into memory            
            try
            {
                foreach (string str in OpenedProjectList)
                {
                    string[] strData = str.Split('\n');
                    if (4 == strData.Length)
                    {
                        if (strData[0].Trim() == projFullName.Trim() && strData[1].Trim() == platformConfig.Trim())
                        {
                            // The break is required: removing from the list during a foreach would
                            // make the enumerator throw on its next step.
                            OpenedProjectList.Remove(str);
                            break;
                        }
                    }
                }

                string strNewProfileSetting = string.Empty;
                // For example, "C:\p\a.vcxproj", "x64Debug", "C:\p\a.exe" and false give a record
                // that GetSettingOfProject splits back into four trimmed parts ending in "False".
                strNewProfileSetting += projFullName.Trim() + System.Environment.NewLine;
                strNewProfileSetting += platformConfig.Trim() + System.Environment.NewLine;
                strNewProfileSetting += strProjectCommand.Trim() + System.Environment.NewLine;
                strNewProfileSetting += lastUsedWasOriginal.ToString();

                OpenedProjectList.Add(strNewProfileSetting);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order of steps: read the launch parameters from SessionManager, let the user confirm or
        /// edit them, write them back, then profile either on a new thread or inline. A false
        /// return from GetParametersForProfiling marks the settings as erroneous, which forces the
        /// dialog. Any exception not handled below ends in a generic warning.
        /// </summary>
        private void ProfileProject(ref DTE2 dte, ProfileType profileType)
        {
            string strProjectCommand = string.Empty;
            bool mergeEnvironment = false;
            string strProjectEnvironment = string.Empty;
            string projectWorkingDir = string.Empty;
            bool projectCommandUsed = false;
            string strProjectCommandArguments = string.Empty;
            bool errInSetting = false;
            string strErrMessage = string.Empty;
            bool continueProfiling = true; 

            try
            {
                errInSetting = !SessionManager.Instance.GetParametersForProfiling(ref dte, ref strProjectCommand, ref projectCommandUsed, ref strProjectCommandArguments, ref projectWorkingDir,
                    ref mergeEnvironment, ref strProjectEnvironment, ref strErrMessage, ref continueProfiling);
                // The user declined inside GetParametersForProfiling, so neither the dialog nor
                // profiling runs.
                if (false == continueProfiling)
                {
                    // User has cancelled to continue profiling, so quit first.
                    return;
                }


                continueProfiling = ShowProfileSettingDialog(
                    ref dte,
                    ref strProjectCommand,
                    ref strProjectCommandArguments,
                    ref projectWorkingDir,
                     ref mergeEnvironment,
                    ref strProjectEnvironment,
                    errInSetting,
                    strErrMessage);

                if (false == continueProfiling)
                {
                    return;
                }

                // Must run before profiling starts, since the profile calls below take only the
                // DTE and the type.
                SessionManager.Instance.SetParametersForProfiling(strProjectCommand, projectCommandUsed,
                        strProjectCommandArguments, projectWorkingDir,
                        mergeEnvironment,
                        strProjectEnvironment);

                if (ProfileInWorkingThread)
                {
                    // start the profiling working thread
                    try
                    {
                        Thread thread;

                        // On the worker path an unknown profile type returns silently; on the
                        // inline path it is passed to SessionManager unchanged.
                        if (ProfileType.ptAPITrace == profileType)
                        {
                            thread = new Thread(new ParameterizedThreadStart(TraceThread));
                        }
                        else if (ProfileType.ptPerformance == profileType)
                        {
                            thread = new Thread(new ParameterizedThreadStart(ProfileThread));
                        }
                        else
                        {
                            return;
                        }

                        // Apartment state can only be set before Start, so this call must come
                        // first.
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start(dte);
                    }
                    catch (Exception ex)
                    {
                        ShowWarningBox(ex.Message);
                    }
                }
                else
                {
                    // start the profiling in main thread                    
                    string strInfo = string.Empty;
                    Session session = null;
                    // Runs on the calling thread, which blocks until profiling ends. The
                    // isProfiling flag is not used on this path.
                    if (!SessionManager.Instance.ProfileProject(ref dte, profileType, out strInfo, out session))
                    {
                        ShowWarningBox(strInfo);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                ShowWarningBox("Failed to profile.");
            }
        }
    }

    /// <summary>
    /// Tool window that shows an HTML kernel occupancy page in a browser control. It records which
    /// session the page belongs to, so the explorer can clear it when that session is removed.
    /// </summary>
    [Guid(GuidList.GuidKernelOccupancyWindowString)]
    public class KernelOccupancyWindow : ToolWindowPane
    {
        KernelOccupancyControl kernelOccupancyControl = null;

        public KernelOccupancyWindow()
            : base(null)
        {
            this.Caption = Resources.KernelOccupancyWindowTitle; 
            // Set the image that will appear on the tab of the window frame.
            // when docked with an other window.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 5;

            CurrentSession = null;

            // Construct the control.
            kernelOccupancyControl = new KernelOccupancyControl();
        }

        /// <summary>
        /// Changed only by LoadHTMLFile and Clear. The explorer compares it by reference against
        /// the session being removed.
        /// </summary>
        public Session CurrentSession
        {
            get;
            private set;
        }

        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return this.kernelOccupancyControl; 
            }
        }

        /// <summary>
        /// Navigating to about:blank empties the browser. Restoring the base caption and dropping
        /// the session means this window no longer matches any removed session.
        /// </summary>
        public void Clear()
        {
            kernelOccupancyControl.WebBrowser.Navigate("about:blank");
            this.Caption = Resources.KernelOccupancyWindowTitle;
            CurrentSession = null;
        }

        /// <summary>
        /// The caption gains the kernel name; for example, kernel "add" gives the base title
        /// followed by " (add)". The file name is turned into a URL before navigating.
        /// </summary>
        public void LoadHTMLFile(Session session, string strHTMLFileName, string strKernelName)
        {
            CurrentSession = session;
            this.Caption = Resources.KernelOccupancyWindowTitle + " (" + strKernelName + ")";
            kernelOccupancyControl.WebBrowser.Navigate(Util.GetURLFromFileName(strHTMLFileName));
        }
    }

    /// <summary>
    /// Timeline item that draws a polyline of (timestamp, value) samples, scaled vertically against
    /// the largest value added so far.
    /// </summary>
    public class TimelineItemCurve : TimelineItem
    {
        /// <summary>
        /// Keyed by timestamp; adding a timestamp that already exists makes Dictionary.Add throw.
        /// </summary>
        Dictionary<ulong, float> samplePairs;

        /// <summary>
        /// Both start at 0. Until a positive value arrives, invMaxValue stays 0 and every sample
        /// maps to normalized 0.
        /// </summary>
        float maxValue = 0;
        float invMaxValue = 0;

        /// <summary>
        /// Kept between draws and reallocated only when the sample count changes.
        /// </summary>
        Point[] buffer = null;

        Rectangle clipBound;

        public TimelineItemCurve(TimelineBranch parent)
            : base(parent, 0, 0)
        {
            samplePairs = new Dictionary<ulong, float>();
            buffer = null;
            // StartTime is set above EndTime, giving an empty initial range.
            StartTime = ulong.MaxValue;
            EndTime = 0;
            clipBound = new Rectangle();

            Propagatable = false;
        }

        /// <summary>
        /// Maps each sample to screen coordinates and draws the polyline clipped to the data area.
        /// The points are joined in the dictionary's enumeration order, not sorted by timestamp.
        /// </summary>
        public override void Draw(Graphics g)
        {
            // DrawLines needs two points at least
            if (samplePairs.Count < 2)
            {
                return;
            }

            //Mine the data and generate the points
            int i = 0;

            if (buffer == null || buffer.Length != samplePairs.Count)
            {
                buffer = new Point[samplePairs.Count];
            }

            foreach (ulong timestamp in samplePairs.Keys)
            {
                int pos = ParentControl.ToGUIPositionX(timestamp);
                float value = samplePairs[timestamp];

                // Shifted right by TitleWidth so the curve starts at the left edge of the clip
                // rectangle, after the title column.
                buffer[i].X = pos + ParentControl.TitleWidth;
                buffer[i].Y = (int)GetY(value);
                i++;
            }

            // Pen0 belongs to the parent control, so setting its color here also affects other
            // drawing that uses that pen afterwards.
            ParentControl.Pen0.Color = Color.Black;

            // The caller's clip is saved and restored, so drawing later on the same Graphics is
            // not confined to this clip rectangle.
            RectangleF oldclip = g.ClipBounds;
            clipBound.X = ParentControl.TitleWidth;
            clipBound.Y = 0;
            clipBound.Width = ParentControl.RowWidth;
            clipBound.Height = ParentControl.Height;
            g.SetClip(clipBound);
            g.DrawLines(ParentControl.Pen0, buffer);
            g.SetClip(oldclip);
        }

        /// <summary>
        /// Refreshes the stored reciprocal only when a new maximum arrives, so GetY multiplies
        /// instead of dividing. For example, adding 2 and then 8 gives maxValue 8 and invMaxValue
        /// 0.125. Points already added are rescaled on the next Draw, since GetY is evaluated at
        /// draw time.
        /// </summary>
        public void AddTimestampValuePair(ulong timestamp, float value)
        {
            if (value > maxValue)
            {
                maxValue = value;
				invMaxValue = 1.0F / maxValue;
            }
            samplePairs.Add(timestamp, value);
        }

        /// <summary>
        /// Y = Parent.Y + RowHeight * (value / max) + TimelineSectionTopSpace. For example,
        /// Parent.Y 100, RowHeight 40, top space 5, value 4 and max 8 give 100 + 20 + 5 = 125. The
        /// result is truncated to int in Draw.
        /// </summary>
        float GetY(float value)
        {
            //Pixels per value
            float valueNormalized = value * invMaxValue;

            //all the value that equals to 0 should draw at "position", so add topSpace to the region
            //full range of y value should be within the range of section
            return this.Parent.Y + ParentControl.RowHeight * valueNormalized + ParentControl.TimelineSectionTopSpace;
        }
    }

}
