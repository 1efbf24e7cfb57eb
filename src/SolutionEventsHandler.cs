/*
 * Receives Visual Studio solution events for the profiler package and acts on two of its ten
 * callbacks. After a solution opens, previous sessions are reloaded between BeginUpdateExplorer
 * and EndUpdateExplorer on the session explorer; before it closes, session files are checked,
 * SessionManager is cleared and each existing profiler tool window is cleared and hidden. Every
 * callback returns S_OK, and the query callbacks leave cancel untouched, so this handler never
 * vetoes closing or unloading.
 */
using System;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.VCProjectEngine;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace LorbeVan.CLProfiler
{
    public class SolutionEventsHandler : IVsSolutionEvents
    {
        /// <summary>
        /// The owning package, used to reach DTE and to look up tool windows.
        /// </summary>
        private CLProfilerPackage package;
        public SolutionEventsHandler(CLProfilerPackage p)
        {
            package = p;
        }
        public int OnAfterCloseSolution(Object unkReserved)
        {
            return VSConstants.S_OK;
        }
        public int OnAfterLoadProject(IVsHierarchy stubHierarchy, IVsHierarchy realHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterOpenProject(IVsHierarchy hierarchy, int added)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterOpenSolution(object unkReserved, int newSolution)
        {
            DTE2 dte = package.GetDTE();
            if (dte != null)
            {
                string strErrMsg;
                // create is false, so sessions are reloaded only when the explorer window already
                // exists.
                SessionExplorerWindow window = package.FindToolWindow(typeof(SessionExplorerWindow), 0, false) as SessionExplorerWindow;
                if (window != null)
                {
                    // The load runs between these two calls on the explorer window; keep them
                    // paired.
                    window.BeginUpdateExplorer();
                    SessionManager.Instance.LoadPreviousSessions(ref dte, out strErrMsg);
                    window.EndUpdateExplorer();
                }
            }
            return VSConstants.S_OK;
        }
        public int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed)
        {
            return VSConstants.S_OK;
        }
        public int OnBeforeCloseSolution(Object unkReserved)
        {
            DTE2 dte = package.GetDTE();
            if (dte != null)
            {
                SessionManager.Instance.CheckAndDeleteSessionFiles(ref dte);
            }
            // Runs even when no DTE was obtained, so the manager is emptied before every solution
            // close.
            SessionManager.Instance.Clear();

            if (dte != null)
            {
                // Each window is looked up without creating it, so windows never opened are
                // skipped; an existing one is cleared and its frame hidden, and ThrowOnFailure
                // throws if Hide returns a failure HRESULT.
                SessionWindow window = package.FindToolWindow(typeof(SessionWindow), 0, false) as SessionWindow;

                if (window != null)
                {
                    window.Clear();
                    IVsWindowFrame windowFrame = window.Frame as IVsWindowFrame;
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Hide());
                }
                TimelineWindow timelineWindow = package.FindToolWindow(typeof(TimelineWindow), 0, false) as TimelineWindow;

                if (timelineWindow != null)
                {
                    timelineWindow.Clear();
                    IVsWindowFrame windowFrame = timelineWindow.Frame as IVsWindowFrame;
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Hide());
                }
                CodeViewerWindow cvWindow = package.FindToolWindow(typeof(CodeViewerWindow), 0, false) as CodeViewerWindow;

                if (cvWindow != null)
                {
                    cvWindow.Clear();
                    IVsWindowFrame windowFrame = cvWindow.Frame as IVsWindowFrame;
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Hide());
                }
                KernelOccupancyWindow koWindow = package.FindToolWindow(typeof(KernelOccupancyWindow), 0, false) as KernelOccupancyWindow;
                if (koWindow != null)
                {
                    koWindow.Clear();
                    IVsWindowFrame windowFrame = koWindow.Frame as IVsWindowFrame;
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Hide());
                }
            }
            return VSConstants.S_OK;
        }
        public int OnBeforeUnloadProject(IVsHierarchy realHierarchy, IVsHierarchy stubHierarchy)
        {
            return VSConstants.S_OK;
        }
        public int OnQueryCloseProject(IVsHierarchy hierarchy, int removing, ref int cancel)
        {
            return VSConstants.S_OK;
        }
        public int OnQueryCloseSolution(Object unkReserved, ref int cancel)
        {
            // Leaving cancel unchanged lets the solution close proceed.
            return VSConstants.S_OK;
        }
        public int OnQueryUnloadProject(IVsHierarchy realHierarchy, ref int cancel)
        {
            return VSConstants.S_OK;
        }
    }
}
