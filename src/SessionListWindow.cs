// SessionListWindow.cs
//
// This window shows the list of sessions

using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;


namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    /// </summary>
    [Guid(GuidList.GuidToolWindowPersistanceString)]
    public class SessionListWindow : ToolWindowPane
    {
        // This the user control hosted by the tool window; it is exposed to the base class 
        // using the Window property. Note that, even if this class implements IDispose, we are
        // not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
        // the object returned by the Window property.
        private SessionListControl control;

        //for counter list window        
        private CounterSelectionWindow counterSelectionWindow = new CounterSelectionWindow();

        // For session help
        private CHMHelp helpWindow = new CHMHelp("CLSessionListPage.html");

        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public SessionListWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.SessionListWindowTitle;
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 4;

            // Init tool bar
            this.ToolBar = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ToolbarID);


            this.ToolBarLocation = (int)VSTWT_LOCATION.VSTWT_TOP;

            // Add handlers for custom command       
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Play session button
                CommandID menuCommandIDProfileRun = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.PlayButtonID);
                MenuCommand buttonPlay = new MenuCommand(new EventHandler(this.ButtonPlayHandler), menuCommandIDProfileRun);
                mcs.AddCommand(buttonPlay);

                // Clear session list button
                CommandID menuCommandIDClearSession = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ClearButtonID);
                MenuCommand buttonClear = new MenuCommand(new EventHandler(this.ButtonClearHandler), menuCommandIDClearSession);
                mcs.AddCommand(buttonClear);

                // Setting up counters button
                CommandID menuCommandIDSetting = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.SettingsButtonID);
                MenuCommand buttonSettings = new MenuCommand(new EventHandler(this.ButtonSettingsHandler), menuCommandIDSetting);
                mcs.AddCommand(buttonSettings);

                // Help button
                CommandID menuCommandIDHelp = new CommandID(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.HelpButtonID);
                MenuCommand buttonHelp = new MenuCommand(new EventHandler(this.ButtonHelpHandler), menuCommandIDHelp);
                mcs.AddCommand(buttonHelp);
            }

            
            // init list box
            control = new SessionListControl();           
            control.m_listBox.SelectedIndexChanged += new EventHandler(this.ListBox_SelectedIndexChanged);

        }

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            get
            {
                return this.control;
            }
        }

        /// <summary>
        /// Click play button to profile project. It wiil add new session to session listbox.
        /// If profiling fail, show dialog box to let use know the reason.
        /// </summary>
        private void ButtonPlayHandler(object sender, EventArgs arguments)
        {
            System.Diagnostics.Debug.Assert(arguments == null);

            string strSessionName = "Session" + control.GetSessionNum();
            DTE2 dte2 = GetService(typeof(DTE)) as DTE2;
            System.Diagnostics.Debug.Assert(dte2 != null);
            string strError = string.Empty;
            Session session = null;
            if (!SessionManager.Instance.ProfileProject(ref dte2, ProfileType.ptPerformance, out strError, out session))
            {
                ShowWarningBox(strError);
                return;
            }

            control.AddSession(session.OutputFileName);
            
            return;
        }

        /// <summary>
        /// Call session list control to clear session list box and counter value list in code view window.
        /// </summary>
        private void ButtonClearHandler(object sender, EventArgs arguments)
        {
            System.Diagnostics.Debug.Assert(arguments == null);

            control.ClearSessionList();

            // clear counter value list and timeline
            CLProfilerPackage package = (CLProfilerPackage)this.Package;
            package.HideSessionWindow(sender, arguments);
            package.HideCodeViewerWindow(sender, arguments);

            return;            
        }

        // Show counter selection window
        private void ButtonSettingsHandler(object sender, EventArgs arguments)
        {
            System.Diagnostics.Debug.Assert(arguments == null);

            this.counterSelectionWindow.Show();
        }

        private void ButtonHelpHandler(object sender, EventArgs arguments)
        {
            this.helpWindow.ShowHelp();
        }

        private void ListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (control.m_listBox.SelectedItem != null)
            {
                string strSelectedSessionName = control.m_listBox.SelectedItem.ToString();
                DTE2 dte2 = GetService(typeof(DTE)) as DTE2;
                string strProjectName;
                Session retSession = SolutionUtil.GetProjectName(dte2, out strProjectName) ? SessionManager.Instance.GetSession(strProjectName, strSelectedSessionName) : null;
                bool bRslt = retSession != null;
                System.Diagnostics.Debug.Assert(bRslt);
                CLProfilerPackage package = (CLProfilerPackage)this.Package;
                if (package != null)
                {
                    if (bRslt)
                    {
                        package.ShowSessionWindow(null, null);
                        package.LoadSession(retSession);
                    }
                }
            }            
        }

        private void ShowWarningBox(string strInfo)
        {
            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid clsid = Guid.Empty;
            int result;

            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(uiShell.ShowMessageBox(
                       0,
                       ref clsid,
                       "Stream Profiler",
                       strInfo,
                       string.Empty,
                       0,
                       OLEMSGBUTTON.OLEMSGBUTTON_OK,
                       OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST,
                       OLEMSGICON.OLEMSGICON_WARNING,
                       0,
                       out result));

            return;
        }
    }
}
