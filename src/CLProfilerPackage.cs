#region File Description
/*
* The package Visual Studio loads: it registers the commands that open the tool windows, listens to
* solution events, and shows, hides and fills the tool windows for the rest of the package.
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using System;
    using System.ComponentModel.Design;
    using System.Runtime.InteropServices;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    //! @brief The package class of the profiler
    [Guid(GuidList.GuidCLProfilerPkgString)]
    public sealed class CLProfilerPackage : Package
    {
        //! @brief receives the solution events
        private SolutionEventsHandler solutionEventsHandler;

        //! @brief cookie of the solution events subscription
        private uint solutionEventsCookie;

        //! @brief Called once the package is sited: registers the commands and the solution events.
        protected override void Initialize()
        {
            base.Initialize();

            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                AddCommand(mcs, PkgCmdIDList.SessionExplorerWindowID, ShowSessionExplorerWindow);
                AddCommand(mcs, PkgCmdIDList.SessionWindowID, ShowSessionWindow);
                AddCommand(mcs, PkgCmdIDList.CodeViewerWindowID, ShowCodeViewerWindow);
                AddCommand(mcs, PkgCmdIDList.TimelineWindowID, ShowTimelineWindow);
                AddCommand(mcs, PkgCmdIDList.KernelOccupancyWindowID, ShowKernelOccupancyViewerWindow);
            }

            IVsSolution solution = GetService(typeof(SVsSolution)) as IVsSolution;
            if (null != solution)
            {
                solutionEventsHandler = new SolutionEventsHandler(this);
                solution.AdviseSolutionEvents(solutionEventsHandler, out solutionEventsCookie);
            }

            // the scheduled update check
            GlobalSettings.Instance.Updater.CheckUpdate();
        }

        private static void AddCommand(OleMenuCommandService mcs, int commandId, EventHandler handler)
        {
            mcs.AddCommand(new MenuCommand(handler, new CommandID(GuidList.GuidCLProfilerCmdSet, commandId)));
        }

        //! @brief the DTE of the running Visual Studio
        public DTE2 GetDTE()
        {
            return GetService(typeof(DTE)) as DTE2;
        }

        //! @brief Shows the counter session in the session window
        public bool LoadSession(Session session)
        {
            SessionWindow window = (SessionWindow)FindToolWindow(typeof(SessionWindow), 0, true);
            return window != null && window.LoadSession(session);
        }

        //! @brief Shows the trace session in the timeline window
        public bool LoadTimeline(Session session, out string strError)
        {
            TimelineWindow window = (TimelineWindow)FindToolWindow(typeof(TimelineWindow), 0, true);
            if (window == null)
            {
                strError = "Unable to create the timeline window.";
                return false;
            }
            return window.LoadTimeline(session, out strError);
        }

        private void ShowToolWindow(Type toolWindowType, bool show)
        {
            ToolWindowPane window = FindToolWindow(toolWindowType, 0, show);
            if (window == null || window.Frame == null)
            {
                return;
            }
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            ErrorHandler.ThrowOnFailure(show ? windowFrame.Show() : windowFrame.Hide());
        }

        public void ShowSessionExplorerWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(SessionExplorerWindow), true);
        }

        public void ShowSessionWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(SessionWindow), true);
        }

        public void HideSessionWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(SessionWindow), false);
        }

        public void ShowTimelineWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(TimelineWindow), true);
        }

        public void HideTimelineWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(TimelineWindow), false);
        }

        public void ShowCodeViewerWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(CodeViewerWindow), true);
        }

        public void HideCodeViewerWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(CodeViewerWindow), false);
        }

        public void ShowKernelOccupancyViewerWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(KernelOccupancyWindow), true);
        }

        public void HideKernelOccupancyViewerWindow(object sender, EventArgs e)
        {
            ShowToolWindow(typeof(KernelOccupancyWindow), false);
        }
    }
}
