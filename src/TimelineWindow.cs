/*
 * Hosts a trace timeline control in a Visual Studio tool window and connects its events to the
 * IDE. The constructor subscribes handlers that look up symbol info in the current TraceSession,
 * open a source file at a line, write invalid-timestamp messages to the Output window's General
 * pane, and hand occupancy data to SessionManager. LoadTimeline stores the loaded session on the
 * control and adds its output file name to the caption. Clear resets both. CurrentSession is read
 * from the control each time, so every handler sees the session most recently loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel.Design;

using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio;
using EnvDTE;
using EnvDTE80;

namespace LorbeVan.CLProfiler
{
    [Guid(GuidList.GuidTimelineWindowString)]
    public class TimelineWindow : ToolWindowPane
    {
        /// <summary>
        /// The hosted control holds the current session and is also the window object handed to the
        /// shell.
        /// </summary>
        private TraceViewWrapper wrapperControl;

        public TimelineWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.TimelineWindowTitle;
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 5;

            // The four events are subscribed once, here, and stay subscribed for the life of the
            // pane.
            wrapperControl = new TraceViewWrapper();
            this.wrapperControl.SourceNavigationRequestEvent += new OnSourceNavigationRequestEventHandler(this.WrapperControl_SourceNavigationRequestEvent);
            this.wrapperControl.SymbolInfoRequestEvent += new OnSymbolInfoRequestEventHandler(this.WrapperControl_SymbolInfoRequestEvent);
            this.wrapperControl.ShowOccupancyEvent += new OnShowOccupancy(WrapperControl_ShowOccupancyEvent);
            this.wrapperControl.InvalidTimestampEvent += new OnInvalidTimestampEventHandler(this.WrapperControl_InvalidTimestampEvent);
        }

        public Session CurrentSession
        {
            get { return wrapperControl.CurrentSession; }
        }

        /// <summary>
        /// The shell shows wrapperControl itself as this pane's content.
        /// </summary>
        public override IWin32Window Window
        {
            get { return wrapperControl; }
        }

        public void Clear()
        {
            wrapperControl.Clear();
            this.Caption = Resources.TimelineWindowTitle;
        }

        /// <summary>
        /// If the same session is already current, nothing is reloaded and the call succeeds. On
        /// failure, the control's error text is returned, the current session becomes null and the
        /// caption is left unchanged. On success, the caption becomes the title followed by the
        /// file name in parentheses, for example "Title (run1.xml)".
        /// </summary>
        public Boolean LoadTimeline(Session session, out String strError)
        {
            if (CurrentSession != session)
            {
                if (wrapperControl.LoadTimeline(session))
                {
                    wrapperControl.CurrentSession = session;
                    strError = String.Empty;
                    this.Caption = Resources.TimelineWindowTitle + " (" + session.OutputFileName + ")";
                    return true;
                }
                else
                {
                    strError = wrapperControl.ErrorString;
                    wrapperControl.CurrentSession = null;
                    return false;
                }
            }
            else
            {
                strError = String.Empty;
                return true;
            }
        }

        /// <summary>
        /// Returns null when there is no entry or the entry has no source file, so callers can
        /// treat any non-null result as a navigable location.
        /// </summary>
        public SymbolInfo SymInfoAvailable(uint tid, int idx)
        {
            TraceSession ts = CurrentSession as TraceSession;
            SymbolInfo symInfo = ts.GetSymbolEntry(tid, idx);
            if (symInfo != null)
            {
                if (!String.IsNullOrEmpty(symInfo.File))
                    return symInfo;
            }
            return null;
       }

        public void NavigateToAPICall(uint tid, int idx)
        {
            SymbolInfo symInfo = SymInfoAvailable(tid, idx);
            if (symInfo != null)
            {
                NavigateToAPICall(symInfo.File, symInfo.Line - 1, 0, symInfo.Line - 1, 0);
            }
        }

        /// <summary>
        /// Opens the file through its project in the code view, gets the document data from the
        /// frame and resolves it to a text buffer. A missing service, frame, data or buffer returns
        /// silently without navigating.
        /// </summary>
        public void NavigateToAPICall(String fileName, int beginLine, int beginColumn, int endLine, int endColumn)
        {
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider;
            IVsWindowFrame winFrame;
            IVsUIHierarchy hier;
            uint itemID;
            Guid logicalView = VSConstants.LOGVIEWID_Code;
            IVsUIShellOpenDocument openDoc = GetService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDoc == null)
                return;
            openDoc.OpenDocumentViaProject(fileName, ref logicalView, out provider, out hier, out itemID, out winFrame);
            if (winFrame == null)
                return;
            object docData;
            winFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out docData);
            if (docData == null)
                return;

            // The document data may be the buffer itself or an object that provides one, and both
            // forms are accepted.
            VsTextBuffer buffer = docData as VsTextBuffer;
            if (buffer == null)
            {
                IVsTextBufferProvider bufferProvider = docData as IVsTextBufferProvider;
                if (bufferProvider != null)
                {
                    IVsTextLines lines;
                    // Unlike the other steps, a failing GetTextBuffer throws instead of returning
                    // quietly.
                    ErrorHandler.ThrowOnFailure(bufferProvider.GetTextBuffer(out lines));
                    buffer = lines as VsTextBuffer;
                    if (buffer == null)
                        return;
                }
                else
                    return;
            }

            IVsTextManager txtMgr = GetService(typeof(VsTextManagerClass)) as IVsTextManager;
            if (txtMgr == null)
                return;
            txtMgr.NavigateToLineAndColumn((IVsTextBuffer)buffer, ref logicalView, beginLine, beginColumn, endLine, endColumn);
        }

        private void WrapperControl_InvalidTimestampEvent(String strTSEntry)
        {
            // Show the message in the VS Output window.
            IVsOutputWindow outWindow = GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            if (outWindow != null)
            {
                // Get the generic pane according to its Guid.
                Guid guidGeneralPane = VSConstants.GUID_OutWindowGeneralPane;
                IVsOutputWindowPane generalPane;

                if (ErrorHandler.Failed(outWindow.GetPane(ref guidGeneralPane, out generalPane)))
                    return;
                if (generalPane == null)
                    return;

                // Write output text to the General pane.
                String strMsg = "Invalid Timestamp Entry: {0}.\n";
                // For the entry "abc", this produces "Invalid Timestamp Entry: abc." followed by a
                // newline.
                String strOut = String.Format(strMsg, strTSEntry);

                ErrorHandler.Failed(generalPane.OutputString(strOut));
            }
        }

        private void WrapperControl_SourceNavigationRequestEvent(SymbolInfo symInfo)
        {
            // A null symbol is ignored. Otherwise the same zero-based conversion as the tid/idx
            // overload is applied.
            if (symInfo != null)
                NavigateToAPICall(symInfo.File, symInfo.Line - 1, 0, symInfo.Line - 1, 0);
        }

        private void WrapperControl_SymbolInfoRequestEvent(uint tid, int idx, out SymbolInfo symInfo)
        {
            // This is where source file/line is detected!
            symInfo = SymInfoAvailable(tid, idx);
        }

        private void WrapperControl_ShowOccupancyEvent(OccupancyInfo occupancyInfo, int callIndex)
        {
            if (occupancyInfo != null)
            {
                // Generate and display HTML content.
                CLProfilerPackage package = (CLProfilerPackage)base.Package;
                DTE2 dte2 = GetService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;

                string filename;
                // The package, the DTE object, the current session and the call index go to
                // SessionManager, which builds and shows the page.
                SessionManager.Instance.GenerateAndShowOccupancyPage(ref dte2, package, CurrentSession, occupancyInfo, callIndex, out filename);
            }
        }
    }
}
