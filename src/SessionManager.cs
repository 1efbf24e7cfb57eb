/*
 * Keeps one shared registry of profiling sessions keyed by project name. It fills the registry in
 * two ways: by running the external profiler server on the active project, or by rescanning each
 * project's ProfilerOutput folder. It also removes sessions and their files on request. A
 * profiling run needs two steps in order: GetParametersForProfiling (optionally followed by
 * SetParametersForProfiling with values the user edited) fills the shared ProfileParameters and
 * marks them fetched, then ProfileProject consumes them once, launches the profiler and hands the
 * result to AddSession. Each project's sessions live in a Sessions bucket that also records the
 * numbers at the end of session names, so new names continue from the highest one. Listeners learn
 * of additions and of a full clear through two events, and two helper methods launch the same
 * server to build trace summary and occupancy HTML pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System.Diagnostics;
using Process = System.Diagnostics.Process;

namespace LorbeVan.CLProfiler
{
    public class SessionManager
    {
        #region public fields

        /// <summary>
        /// Serves both as the map key for sessions that belong to no project and as the marker that
        /// makes GetSessionName put "Imported " in front of the name.
        /// </summary>
        public const string UNKNOWNPROJECT = "Unknown Project";
        public const string IMPORTED = "Imported"; // "Imported " + the session name
        public const string UNABLEDELETEMSG = "Unable to delete";
        public const string DELETEMSG = "Deleted";
        #endregion

        #region private fields

        /// <summary>
        /// Created lazily by Instance and reused for the whole add-in.
        /// </summary>
        private static SessionManager instance;
        /// <summary>
        /// Backing delegates for the two events; this class calls them directly after a null check,
        /// because no handler may be attached.
        /// </summary>
        private OnNewSessionAdded onNewSessionAdded;
        private OnClearSessions onClearSessions;
        #endregion

        #region constructors

        /// <summary>
        /// Private, so Instance is the only way to get the registry; the loaded flag starts false
        /// so the first LoadPreviousSessions call scans the disk.
        /// </summary>
        private SessionManager()
        {
            FilePrefix = "sp_tmp.";
            APITracePrefix = "cltrace.";
            SessionMap = new Dictionary<string, Sessions>();
            ProfileParameters = new ProfileParam(); 
            IsPreviousSessionsLoaded = false;
        }

        #endregion

        #region public events
        /// <summary>
        /// The custom add and remove accessors lock on the instance, so handlers attached from
        /// different threads are combined into the delegate without lost updates.
        /// </summary>
        public event OnNewSessionAdded NewSessionAdded
        {
            add
            {
                lock (this)
                {
                    this.onNewSessionAdded += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.onNewSessionAdded -= value;
                }
            }
        }

        public event OnClearSessions ClearSessions
        {
            add
            {
                lock (this)
                {
                    this.onClearSessions += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.onClearSessions -= value;
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Created on the first read and returned unchanged on every later read.
        /// </summary>
        public static SessionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SessionManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// State shared by GetParametersForProfiling, SetParametersForProfiling and ProfileProject;
        /// ProfileProject refuses to run when this is null or not marked fetched.
        /// </summary>
        public ProfileParam ProfileParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a project name to the bucket of its sessions; the setter is private, so callers can
        /// change the contents but never replace the dictionary.
        /// </summary>
        public Dictionary<string, Sessions> SessionMap
        {
            get;
            private set;
        }

        public string FilePrefix
        {
            get;
            private set;
        }

        public string APITracePrefix
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only after LoadPreviousSessions finishes its scan without an exception, and reset by
        /// Clear; while it is true, later LoadPreviousSessions calls do nothing.
        /// </summary>
        public bool IsPreviousSessionsLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Add a session
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strWorkingDirectory"></param>
        /// <param name="strOutputDirectory"></param>
        /// <param name="strSessionOutputFile"></param>
        /// <param name="strProjName"></param>
        public Session AddSession(string strName, string strWorkingDirectory, string strOutputDirectory, string strSessionOutputFile, 
            string strProjName, ProfileType profileType)
        {
            // A session whose project and output file name both match an existing entry is
            // returned as it is, so registering the same result file twice gives one session and
            // no second event.
            Session sessionExisting = GetSession(strProjName, strSessionOutputFile);
            if (sessionExisting != null)
            {
                return sessionExisting;
            }

            // The profile type picks the concrete session class; every type other than the API
            // trace, performance included, gets a counter session.
            Session session;
            if (profileType == ProfileType.ptAPITrace)
            {
                session = new TraceSession(strName, strWorkingDirectory, strOutputDirectory, strSessionOutputFile, strProjName);
            }
            else
            {
                session = new PerformanceCounterSession(strName, strWorkingDirectory, strOutputDirectory, strSessionOutputFile, strProjName);
            }

            string strLoadError;
            // Only a session that loads is stored and announced. On failure the user sees the load
            // error, and the unloaded session is still returned but is absent from SessionMap.
            if (session.Load(out strLoadError))
            {
                AddToSessionMap(strProjName, session);
                if (this.onNewSessionAdded != null)
                {
                    // Passes false and true as the two flags, whereas the disk reload path passes
                    // true and whether the session's project is the active one.
                    this.onNewSessionAdded(session, false, true);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Failed to load session.\n" + strLoadError, "Failed to load session.");
            }
            return session;
        }

        public Session AddSession(string strWorkingDirectory, string strOutputDirectory, 
            string strSessionOutputFile, ProfileType profileType)
        {
            // Sessions added without a project go under the unknown project key, so their names
            // come out as "Imported Session1", "Imported Session2" and so on, numbered from that
            // bucket.
            string SessionName = GetSessionName(SessionManager.UNKNOWNPROJECT);
            return AddSession(SessionName, strWorkingDirectory, strOutputDirectory, strSessionOutputFile, SessionManager.UNKNOWNPROJECT, profileType);
        }

        /// <summary>
        /// Load all profile sessions for all projects in a solution
        /// </summary>
        /// <param name="dte"></param>
        /// <param name="strErrMsg"></param>
        public void LoadPreviousSessions(ref DTE2 dte, out string strErrMsg)
        {
            // A repeated call after a complete scan returns at once with an empty message, so the
            // disk is scanned at most once until Clear resets the flag.
            if (IsPreviousSessionsLoaded)
            {
                strErrMsg = string.Empty;
                return ;
            }

            List<SolutionUtil.ProjectProperty> projDirs = new List<SolutionUtil.ProjectProperty>();
            strErrMsg = String.Empty;

            try 
            {

                // When the solution reports no project directories, the method returns without
                // setting the flag, so a later call scans again.
                SolutionUtil.GetProjectDirs(dte, ref projDirs);
                if (projDirs.Count == 0)
                {
                    strErrMsg = String.Empty;
                    return;
                }
                // Each project's name is compared with the active project's name to tell listeners
                // which reloaded sessions belong to the active project. The name stays empty when
                // there is no active project, so then no project matches.
                EnvDTE.Project actProj = SolutionUtil.GetActiveProject(dte);
                string strActProjName = string.Empty;
                if (null != actProj)
                {
                    strActProjName = actProj.Name;
                }

                // foreach project, load its sessions
                foreach (SolutionUtil.ProjectProperty projProperty in projDirs)
                {
                    // Sessions are read from <project property>\ProfilerOutput\<session folder>\;
                    // a project without that folder contributes nothing.
                    string strSessionDir = projProperty.Property + "\\ProfilerOutput\\";
                    if (!Directory.Exists(strSessionDir))
                    {
                        continue;
                    }

                    bool isActiveProject = (projProperty.Name == strActProjName);

                    // get all sessions
                    string[] sessionSubDirs = Directory.GetDirectories(strSessionDir);

                    // sort sessionSubDirs before add each session into session manager
                    Array.Sort(sessionSubDirs, new SessionDirComparer());

                    // The comparer orders folders by the number after "Session", so Session9 is
                    // added before Session10 and each bucket records its IDs in numeric order.
                    foreach (string subDir in sessionSubDirs)
                    {
                        // Only paths that contain "Session" are read; the test is case-sensitive
                        // and runs on the full path, not just the last folder name.
                        if (subDir.IndexOf("Session") < 0)
                        {
                            continue;
                        }
                        // The name is the text after the last separator; for example,
                        // "C:\proj\ProfilerOutput\Session3" becomes "Session3", which is also the
                        // name of every session read from that folder.
                        string strSubDir2 = subDir.Replace('\\', '/');
                        int index = strSubDir2.LastIndexOf("/");
                        string name = strSubDir2.Substring(index + 1);
                        int sessionID;
                        int.TryParse(
                           Sessions.GetSessionIDFromSessionName(name),
                           out sessionID);

                        // Every file in the folder is checked. A path containing ".csv" becomes a
                        // counter session and one containing ".atp" becomes a trace session, so a
                        // folder holding both gives two sessions with the same name. Load is not
                        // called on these sessions here.
                        string[] outputFiles = Directory.GetFiles(subDir);
                        foreach (string ofile in outputFiles)
                        {
                            // A file that a failed earlier scan already added is not added again
                            if (GetSession(projProperty.Name, ofile) != null)
                            {
                                continue;
                            }

                            if (ofile.IndexOf(".csv") >= 0)
                            {
                                Session sess = new PerformanceCounterSession(name, string.Empty,
                                        subDir + "\\", ofile, projProperty.Name);

                                AddToSessionMap(projProperty.Name, sess);
                                if (this.onNewSessionAdded != null)
                                {
                                    // The first flag, true, marks a reload; the second tells
                                    // whether this project is the active one.
                                    this.onNewSessionAdded(sess, true, isActiveProject);
                                }

                            }
                            else if (ofile.IndexOf(".atp") >= 0)
                            {
                                Session sess = new TraceSession(name, string.Empty,
                                        subDir + "\\", ofile, projProperty.Name);

                                AddToSessionMap(projProperty.Name, sess);
                                if (this.onNewSessionAdded != null)
                                {
                                    this.onNewSessionAdded(sess, true, isActiveProject);
                                }

                            }
                        }

                    }
                }
                // Set the flag to true at end of method as if we check the flag 
                // at the time when slot is added for event handler.At that time the 
                //flag may not be set to True always immediately.Hence all previous sessions 
                // don't appear in Session manager window.
                this.IsPreviousSessionsLoaded = true;
            }
            catch (Exception exp) 
            {
                // Any exception stops the scan, keeps the sessions already added in the map and
                // leaves the flag false, so a later call scans again.
                strErrMsg= exp.Message;
            }
        }

        public bool RemoveSession(Session session, bool removeFile, out string strError)
        {
            strError = String.Empty;
            // Sessions are found by reference in their project's bucket, so a session object that
            // was never registered returns false and no files are touched.
            if (SessionMap.ContainsKey(session.ProjectName))
            {
                Sessions sessions = SessionMap[session.ProjectName];
                bool bSessionValid = false;
                foreach(Session sess in sessions.SessionList)
                {
                    if (object.ReferenceEquals(session,sess))
                    {
                        bSessionValid = true;
                        break;
                    }
                }
                if (bSessionValid)
                {
                    bool bRet = true;
                    // Files are deleted before the session leaves the list. When file deletion
                    // fails, the method returns false, passes the error out and keeps the session
                    // registered.
                    if (removeFile)
                    {
                        bRet = RemoveSessionFile(session, out strError);
                    }
                    if (bRet)
                        bRet &= sessions.RemoveSession(session);
                    return bRet;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool RemoveSessionFile(Session session,out string strError)
        {
            strError = string.Empty;
            string strSessDir = session.OutputDirectory;
            try
            {
                // The session removes its own files first. The folder is deleted only when nothing
                // is left in it, so any other files keep the folder in place. An exception from
                // either step becomes false plus its message.
                session.DeleteSessionFiles();

                if (Directory.GetFiles(strSessDir).Length == 0 && Directory.GetDirectories(strSessDir).Length == 0)
                {
                    Directory.Delete(strSessDir);
                }
            }
            catch(Exception exc)
            {
                strError = exc.Message;
                return false;
            }
            return true;
        }

        public bool RemoveAllSessions(out string strError)
        {
            strError = string.Empty;
            // Walks every bucket, deleting files and then emptying the bucket. At the first
            // session whose files cannot be removed, it returns false with that error: buckets
            // already emptied stay empty, and the map keeps all its keys. Unlike Clear, it neither
            // raises ClearSessions nor resets the loaded flag.
            foreach (Sessions sessions in SessionMap.Values )
            {
                foreach (Session session in sessions.SessionList)
                {
                    if (!RemoveSessionFile(session,out strError))
                    {
                        return false;
                    }
                }
                sessions.Clear();
            }
            SessionMap.Clear();
            return true;
        }


        /// <summary>
        /// Generate the summary html pages for API Trace sessions
        /// </summary>
        /// <param name="dte"></param>
        /// <returns></returns>
        public bool GenerateSummaryPages(ref DTE2 dte, string strInputAtpFile, out string strErrorMessageOut)
        {
            // The existence check uses the raw server path, so the quotes are added only after it.
            string strPath = Util.GetProfilerServer(dte);

            if (!File.Exists(strPath))
            {
                strErrorMessageOut = strPath + " does not exist, please re-install the plug-in. Please make sure the tool installation directory is not empty.";
                return false;
            }

            // Example: the input "C:\p\Session1\cltrace.atp" gives the arguments --tracesummary
            // --atpfile "C:\p\Session1\cltrace.atp".
            string strArgs = "--tracesummary --atpfile \"" + strInputAtpFile + "\"";

            ProcessStartInfo startInfo = new ProcessStartInfo(strPath);

            startInfo.UseShellExecute = false;
            startInfo.Arguments = strArgs;
            startInfo.CreateNoWindow = true;

            // Blocks the caller until the server exits; the exit code is not read, so once the
            // server exists the method reports success.
            Process Exec = Process.Start(startInfo);
            Exec.WaitForExit();
            strErrorMessageOut = string.Empty;
            return true;
        }

        public bool GenerateAndShowOccupancyPage(ref DTE2 dte, CLProfilerPackage package, Session session, OccupancyInfo occInfo,int callIndex, out string strErrorMessageOut)
        {

            string strPath = Util.GetProfilerServer(dte);

            if (!File.Exists(strPath))
            {
                strErrorMessageOut = strPath + " does not exist, please re-install the plug-in. Please make sure the tool installation directory is not empty.";
                return false;
            }

            // The occupancy data for the chosen call is written to a temporary file for the server
            // to read. An empty path means that save failed, and the server is not started.
            string strOccupancyInputFile = occInfo.SaveToTempFile(callIndex);
            if (strOccupancyInputFile == string.Empty)
            {
                strErrorMessageOut = "Unable to call " + strPath + " with valid occupancy parameters";
                return false;
            }

            // Example: output directory "C:\p\ProfilerOutput\Session2\", kernel "vadd", thread
            // 1234 and call 5 give "C:\p\ProfilerOutput\Session2\vadd_1234_5_Occupancy.html". No
            // separator is inserted, so the directory has to end with one.
            string strOutputFile =
                string.Format("{0}{1}_{2}_{3}_Occupancy.html", session.OutputDirectory,occInfo.KernelName, occInfo.ThreadId,callIndex);

            string strArgs = "--occupancydisplay \"" + strOccupancyInputFile + "\" --outputfile \"" + strOutputFile + "\"";

            ProcessStartInfo startInfo = new ProcessStartInfo(strPath);

            startInfo.UseShellExecute = false;
            startInfo.Arguments = strArgs;
            startInfo.CreateNoWindow = true;

            Process Exec = Process.Start(startInfo);
            Exec.WaitForExit();
            strErrorMessageOut = string.Empty;

            // The temporary input is deleted right after the server exits, before the output is
            // checked, so it is removed on both outcomes.
            File.Delete(strOccupancyInputFile);

            if (!File.Exists(strOutputFile))
            {
                strErrorMessageOut = "Error generating Occupancy HTML page";
                return false;
            }

            // The generated page and every .js or .css file in the session folder are registered
            // with the session as additional files.
            session.AddAdditionalFile(strOutputFile);
            string [] strFileList = Directory.GetFiles(session.OutputDirectory);
            foreach (string strFile in strFileList)
            {
                string strFileExt = Path.GetExtension(strFile);
                if (strFileExt == ".js" || strFileExt == ".css")
                {
                    session.AddAdditionalFile(strFile);
                }
            }

            // The tool window is looked up with creation allowed, so the first call creates it. A
            // null result ends with an error after the page has already been generated and
            // registered.
            KernelOccupancyWindow kernelOccupancyWindow = (KernelOccupancyWindow)package.FindToolWindow(typeof(KernelOccupancyWindow), 0, true);

            if (null == kernelOccupancyWindow)
            {    
                strErrorMessageOut = "Error displaying Occupancy HTML page";
                return false;
            }

            package.ShowKernelOccupancyViewerWindow(null, null);
            // The window is shown first and the page is then loaded into it, under the kernel
            // name.
            kernelOccupancyWindow.LoadHTMLFile(session, strOutputFile, occInfo.KernelName);

            return true;
        }

        public void Clear()
        {
            // Forgets every session without touching files and resets the loaded flag so the next
            // LoadPreviousSessions call rescans the disk. It then raises ClearSessions with this
            // registry as the argument.
            this.SessionMap.Clear();
            IsPreviousSessionsLoaded = false;
            if (onClearSessions != null)
            {
                this.onClearSessions(this);
            }

        }

        public void DeleteSessionFiles(ref DTE2 dte)
        {
            // Collects one text report across all projects; the report is shown only when the
            // detail-deletion option is on, otherwise deletion runs without any message.
            string strMsg = string.Empty;

            List<SolutionUtil.ProjectProperty> projDirs = new List<SolutionUtil.ProjectProperty>();
            SolutionUtil.GetProjectDirs(dte, ref projDirs);

            // Only projects of the current solution that have a bucket are handled, so sessions
            // stored under the unknown project key are not reached here. The map entries stay in
            // place after their files are gone.
            foreach (SolutionUtil.ProjectProperty proj in projDirs)
            {
                if (!SessionMap.ContainsKey(proj.Name))
                {
                    continue;
                }
                Sessions sessions = SessionMap[proj.Name];
                string strDetailedReport;
                foreach(Session session in sessions.SessionList)
                {
                    // A session's report is added, with a line break, only when it has visible
                    // text, so blank reports add no empty lines.
                    RemoveSessionFileWithReport(session, out strDetailedReport);
                    if (strDetailedReport.Trim().Length>0)
                    {
                        strMsg = strMsg + strDetailedReport + Environment.NewLine;
                    }
                }

                // Builds <project property>\ProfilerOutput\ and adds the separator only when it is
                // missing; "C:\p" and "C:\p\" both give "C:\p\ProfilerOutput\".
                string strSessionDir = proj.Property;
                if (!strSessionDir.EndsWith("\\"))
                {
                    strSessionDir+="\\";
                }
                strSessionDir += "ProfilerOutput\\";

                // remove the ProfilerOutput folder, which goes only when it is empty
                string strDirRemovedMsg = Util.RemoveAFile(strSessionDir);
                if (!String.IsNullOrEmpty(strDirRemovedMsg.Trim()))
                    strMsg+=strDirRemovedMsg;

            }


            if (GlobalSettings.Instance.GeneralOpt.ShowDetailDeletion)
            {
                // The report is split at "\n"; a blank first line is taken to mean nothing was
                // deleted, and a warning is shown instead of the list.
                string [] strLines = System.Text.RegularExpressions.Regex.Split(strMsg, "\n");
                if ((strLines.Length > 0) && (strLines[0].Trim().Length>0))
                {
                    ListViewDialog viewer = new ListViewDialog();
                    viewer.SetDataAndConfig("Deleted APP Profiler Session Files", "List of deleted files/folders", strLines, GlobalSettings.Instance.GeneralOpt.ShowDetailDeletion);
                    viewer.ShowDialog();
                }
                else
                {
                    MessageBox.Show("No session file found for deletion", "Delete APP Profiler Session Files",
                       MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        public void CheckAndDeleteSessionFiles(ref DTE2 dte)
        {
            DialogResult dr = DialogResult.No;

            List<SolutionUtil.ProjectProperty> projDirs = new List<SolutionUtil.ProjectProperty>();
            SolutionUtil.GetProjectDirs(dte, ref projDirs);

            // With no projects in the solution or no session registered, there is nothing to ask
            // about.
            if (projDirs.Count == 0 || SessionMap.Count == 0)
            {
                return;
            }

            // With the Ask setting the user decides, and with Always the files are deleted without
            // a prompt; any other setting leaves dr at No and deletes nothing.
            if (GlobalSettings.Instance.GeneralOpt.DelOption == GlobalSettings.GeneralOptions.DeleteSessionFileOption.Ask)
            {
                dr = MessageBox.Show("Do you want to delete the session files?", "Delete APP Profiler Session Files",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            }

            if (GlobalSettings.Instance.GeneralOpt.DelOption == GlobalSettings.GeneralOptions.DeleteSessionFileOption.Always || dr == DialogResult.Yes)
            {
                DeleteSessionFiles(ref dte);
            }

        }

        public void RemoveSessionFileWithReport(Session session,out string strDetailReport)
        {
            // Unlike RemoveSessionFile, this method catches no exceptions. The report is the
            // session's own deletion text, followed by the text Util.RemoveAFile returns for the
            // session folder when that is not blank.
            strDetailReport = session.DeleteSessionFiles();

            //now delete the session directory
            string strSessDir = session.OutputDirectory;
            string strDirRemovedMsg = Util.RemoveAFile(strSessDir);

            if(!String.IsNullOrEmpty(strDirRemovedMsg.Trim()))
                strDetailReport = strDetailReport + strDirRemovedMsg;
        }

        private bool IsDllExist(string dllDir, string dllName ,out string strErrorMessageOut)
        {
            // Joins the directory and the DLL name with a backslash; the error message names only
            // the DLL, not the full path.
            string strDLLPath = dllDir + "\\"  +dllName;
            if (!File.Exists(strDLLPath))
            {
                strErrorMessageOut = dllName + " does not exist, please re-install the plug-in. Please make sure the tool installation directory is not empty.";
                return false;
            }
            strErrorMessageOut = string.Empty;
            return true;
        }

        public bool ProfileProject(ref DTE2 dte ,ProfileType profileType,out string strErrorMessageOut,out Session session)
        {
            session = null;
            string strEnvFile = string.Empty;
            try
            {
                // Needs a GetParametersForProfiling call first, which marks the parameters
                // fetched. The flag is cleared at once, so each fetch allows one run and a second
                // call fails until the parameters are fetched again.
                if(ProfileParameters == null || !ProfileParameters.DataIsFetched)
                {
                    strErrorMessageOut = "Failed to profile.";
                    return false;
                }
                ProfileParameters.DataIsFetched = false;
                // prepare parameters for the command line

                if (ProfileParameters.ProjectCommandUsed)
                {
                    // The executable path, possibly edited through SetParametersForProfiling, is
                    // copied back to the source it came from: the debug command or the build
                    // output.
                    ProfileParameters.ProjectCommand = ProfileParameters.ExecutableFilePath;
                }
                else
                {
                    ProfileParameters.FullOutputFile = ProfileParameters.ExecutableFilePath;
                }
                if (ProfileParameters.ProjectCommandArguments != null && 
                        ProfileParameters.ProjectCommandArguments.Trim() != string.Empty)
                {
                    // Arguments that are not blank are rewritten by Util.ProcessCmdLineArgsStr
                    // before they go on the profiler command line.
                    ProfileParameters.ProjectCommandArguments = Util.ProcessCmdLineArgsStr(ProfileParameters.ProjectCommandArguments);
                }
                
                String strEnvParam = String.Empty;
                // A non-empty environment is written to a temporary file passed with -E, with -f
                // placed before it when the environment is not to be merged, giving for example:
                // -f -E "C:\Temp\tmp1.tmp". Write errors are swallowed and the run goes on.
                if (!String.IsNullOrEmpty(ProfileParameters.ProjectEnvironment))
                {

                    if(!ProfileParameters.MergeEnvironment)
                    {
                        strEnvParam = strEnvParam + " -f";
                    }
                    strEnvFile = System.IO.Path.GetTempFileName();
                    StreamWriter sw = new StreamWriter(strEnvFile, false);
                    try
                    {
                        sw.Write(ProfileParameters.ProjectEnvironment);
                    }
                    catch
                    {
                        // Ignore all exceptions and move on
                    }
                    finally
                    {
                        sw.Close();
                    }
                    strEnvParam = strEnvParam + " -E \"" + strEnvFile + "\"";
                }

                // The working directory is always passed with -w and quoted, even when it is
                // empty.
                string strWorkingDirParam = " -w \"" + ProfileParameters.ProjectWorkingDir + "\"";


                string strPath = Util.GetProfilerServer(dte);

                if (!File.Exists(strPath))
                {
                    strErrorMessageOut = strPath +" does not exist, please re-install the plug-in. Please make sure the tool installation directory is not empty.";
                    return false;
                }

                // The plug-in directory is the server path up to its last backslash; the agent
                // DLLs are looked for next to the server.
                string strPluginDir = strPath.Substring(0, strPath.LastIndexOf('\\'));

                string strProfileTypeStr = String.Empty;
                

                // Counter runs write SessionDir + SessionName + ".csv"; trace runs replace this
                // with a fixed "cltrace.atp" in the same folder.
                string strSessionFile = ProfileParameters.SessionDir + ProfileParameters.SessionName+".csv";
                string strCounterFile = string.Empty;
                if (profileType == ProfileType.ptAPITrace)
                {
                    // Trace runs need the trace agent DLL, with the "-x64" suffix when the target
                    // is 64-bit.
                    if (!IsDllExist(strPluginDir, GetRequiredDLLName("CLTraceAgent",dte), out strErrorMessageOut))
                    {
                        return false;
                    }
                    strProfileTypeStr = " --apitrace ";
                    // Each enabled trace option adds its own flag. The maximum call count is
                    // passed only when it differs from the default, and the API filter file only when
                    // no summary page is requested.
                    if (GlobalSettings.Instance.TraceOptions.Mode == GlobalSettings.APITraceOptions.APITraceMode.TimeOut)
                    {
                        strProfileTypeStr += " --timeout ";

                        strProfileTypeStr += string.Format(" --interval {0} ", GlobalSettings.Instance.TraceOptions.TimeoutInterval.ToString());
                    }
                    if (GlobalSettings.Instance.TraceOptions.MaxAPICalls != GlobalSettings.APITraceOptions.DefaultMaxAPIs)
                    {
                        strProfileTypeStr += string.Format(" --maxapicalls {0} ",GlobalSettings.Instance.TraceOptions.MaxAPICalls.ToString());
                    }
                    if (GlobalSettings.Instance.TraceOptions.GenerateSummaryPage)
                    {
                        strProfileTypeStr += " --tracesummary ";
                        strProfileTypeStr += string.Format (" --apirulesfile \"{0}\" ",GlobalSettings.Instance.ConfigFile);
                    }
                    if (GlobalSettings.Instance.TraceOptions.QueryRetStat)
                    {
                        strProfileTypeStr += " --ret ";
                    }
                    if (GlobalSettings.Instance.TraceOptions.GenerateSymInfo)
                    {
                        strProfileTypeStr += " --sym ";
                    }
                    if (!GlobalSettings.Instance.TraceOptions.CollapseClGetEventInfo)
                    {
                        strProfileTypeStr += " --nocollapse ";
                    }
                    if (GlobalSettings.Instance.TraceOptions.FilterManager.Enabled && !GlobalSettings.Instance.TraceOptions.GenerateSummaryPage)
                    {
                        strProfileTypeStr += string.Format(" --apifilterfile \"{0}\" ", GlobalSettings.Instance.TraceOptions.FilterManager.APIFilterFile);
                    }

                    strSessionFile = ProfileParameters.SessionDir + "cltrace.atp";
                }
                else if (profileType == ProfileType.ptPerformance)
                {
                    // Counter runs need both the profile agent DLL and the counter library DLL;
                    // the first one missing stops the run, and its message is returned.
                    if (!IsDllExist(strPluginDir, GetRequiredDLLName("CLProfileAgent", dte), out strErrorMessageOut) ||
                        !IsDllExist(strPluginDir, GetRequiredDLLName("GPUPerfAPICL"  , dte), out strErrorMessageOut))
                    {
                        return false;
                    }
                    // The counter selection is written to ".CounterFile.csl" in the session
                    // folder; when that fails, no -c option is passed, and "-k all" is added in
                    // both cases.
                    strCounterFile = ProfileParameters.SessionDir + ".CounterFile.csl";

                    string strCounterFileParam = string.Empty;
                    strProfileTypeStr = " --perfcounter ";
                    
                    

                    if (CounterManager.Instance.GenerateCounterFile(strCounterFile, true))
                    {
                        strCounterFileParam = " -c \"" + strCounterFile + "\"";
                    }

                    strProfileTypeStr = strProfileTypeStr + strCounterFileParam + " -k all";
                }

                // Occupancy collection is added for both profile types when the general option
                // asks for it.
                if (GlobalSettings.Instance.GeneralOpt.GenerateOccupancy)
                {
                    strProfileTypeStr += " --occupancy ";
                }
                //delete the session files if any previously present.
                try
                {
                    // A result file left from an earlier run is deleted first, so the existence
                    // check after the run reflects this run only. File.Delete does not throw for a
                    // missing file, so only a file that cannot be deleted stops the run.
                    File.Delete(strSessionFile);
                }
                catch (Exception exc)
                {
                    strErrorMessageOut = "Unable to delete existing session file.\n\n"+exc.Message;
                    return false;
                }

                // The quoted executable and its arguments follow later. The layout is: -o
                // "<session file>" <type flags> -w "<dir>" -f -E "<env file>" "<exe>" <args>.
                string strArgs = " -o \"" + strSessionFile + "\" " + strProfileTypeStr + " " + strWorkingDirParam + " " + strEnvParam + " ";

                ProcessStartInfo startInfo = new ProcessStartInfo(strPath);

                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                // The server is started only when the executable exists. Otherwise no run happens,
                // and the missing result file below produces the diagnostic message.
                if (!string.IsNullOrEmpty(ProfileParameters.ExecutableFilePath) && File.Exists(ProfileParameters.ExecutableFilePath))
                {
                    ProfileParameters.ExecutableFilePath = "\"" + ProfileParameters.ExecutableFilePath + "\"";
                    startInfo.Arguments = strArgs + ProfileParameters.ExecutableFilePath + " " + ProfileParameters.ProjectCommandArguments;

                    Process Exec = Process.Start(startInfo);
                    Exec.WaitForExit();
                }

                // after profiling
                if (!File.Exists(strSessionFile))
                {
                    // The hint names the program types that fit the chosen profile type; the
                    // counter message adds the case of a program that made no enqueue calls.
                    string strProgramType = "an OpenCL or a DirectCompute program";
                    if (profileType == ProfileType.ptAPITrace)
                    {
                        strProgramType = "an OpenCL program";
                    }
                    else
                    {
                        strProgramType += ".\n- The active project is an OpenCL program, but it did not make any \"enqueue\" calls";
                    }
                    strErrorMessageOut = string.Format("Unable to gather profile data.  This error can occur for one of several reasons:\n\n- The active project is not {0}.\n- The active project does not compile or run properly (try running it manually).\n- You do not have write access to the active project's directory.",strProgramType);
                    return false;
                }
                // The result goes through AddSession, which loads it and raises NewSessionAdded;
                // the session out value is that object even when its load failed.
                session = AddSession(ProfileParameters.SessionName, ProfileParameters.ProjectWorkingDir, ProfileParameters.SessionDir,
                                        strSessionFile, ProfileParameters.ProjectName,profileType);

                strErrorMessageOut = String.Empty;
                return true;

            }
            catch
            {
                // Any exception reports the generic failure and leaves session null.
                strErrorMessageOut = "Failed to profile.";
                return false;
            }
            finally
            {
                // The environment file is removed on every way out, whether or not the server
                // was started.
                if (strEnvFile != string.Empty)
                {
                    File.Delete(strEnvFile);
                }
            }
        }

        public bool GetParametersForProfiling(ref DTE2 dte,
                                              ref String strExecutableFilename,
                                              ref bool projectCommandUsed,
                                              ref String strProjectCommandArguments,
                                              ref String strProjectWorkingDir,
                                              ref bool mergeEnvironment,
                                              ref String strProjectEnvironment,
                                              ref String strErrorMessageOut,
                                              ref bool continueExecution)
        {
            bool bError = false;
            // continueExecution starts true and is set to false only when the build fails while no
            // earlier error message is set.
            continueExecution = true;

            try
            {
                // initialize defaults
                ProfileParameters.ClearAndInitialize();
                // Every ref output is reset before anything is read, so values passed in by the
                // caller are never used.
                strExecutableFilename = string.Empty;
                projectCommandUsed = true;
                strProjectCommandArguments = string.Empty;
                strProjectWorkingDir = string.Empty;
                mergeEnvironment = false;
                strProjectEnvironment = string.Empty;
                strErrorMessageOut = string.Empty;

                // The parameters are marked fetched before any check, so ProfileProject accepts
                // them even when this method returns false.
                ProfileParameters.DataIsFetched = true;

                string strWarning = "Please make sure that a VC++ project been loaded and the startup project has been set correctly.";

                // The out arguments write straight into ProfileParameters fields.
                bool isFullOutputFileExist = SolutionUtil.GetActiveFullOutputFile(dte, out ProfileParameters.FullOutputFile);

                // Without a project name, the session goes under the unknown project key, so its
                // name gets the "Imported " prefix.
                if (!SolutionUtil.GetProjectName(dte, out ProfileParameters.ProjectName))
                {
                    ProfileParameters.ProjectName = SessionManager.UNKNOWNPROJECT;
                }
                // The name continues the project's numbering; for example, a project holding
                // Session1 and Session4 gets "Session5".
                ProfileParameters.SessionName = GetSessionName(ProfileParameters.ProjectName);

                if (!SolutionUtil.GetActiveSessionDir(dte, ProfileParameters.SessionName,out ProfileParameters.SessionDir))
                {
                    bError = true;
                    // Every failing check sets bError, but a message is written only when none is
                    // set yet, so the caller sees the first failure's text.
                    if (String.IsNullOrEmpty(strErrorMessageOut))
                    {
                        strErrorMessageOut = string.Format("Can't retrieve the active project directory. {0}", strWarning);
                    }
                }


                // get debug settings
                // get Executable filename
                ProfileParameters.ProjectCommandUsed = true;
                // When the debug settings cannot be read, or they give no command while no build
                // output file is known either, the command flag is cleared and the build output
                // path is used instead.
                if (!SolutionUtil.GetDebugSettings(dte, out ProfileParameters.ProjectCommand,
                                               out ProfileParameters.ProjectCommandArguments,
                                               out ProfileParameters.ProjectEnvironment,
                                               out ProfileParameters.MergeEnvironment))
                {
                    if (String.IsNullOrEmpty(strErrorMessageOut))
                    {
                        strErrorMessageOut = string.Format("Can't retrieve the active project's debug settings. {0}", strWarning);
                    }
                    bError = true;
                    ProfileParameters.ProjectCommandUsed = false;
                }
                else
                {
                    if (string.IsNullOrEmpty(ProfileParameters.ProjectCommand) && !isFullOutputFileExist)
                    {
                        if (String.IsNullOrEmpty(strErrorMessageOut))
                        {
                            strErrorMessageOut = string.Format("Can't determine the executable to run for this project. {0} If the current project is a static library or DLL project, please make sure the \"Command\" project property is set correctly.", strWarning);
                        }
                        bError = true;
                        ProfileParameters.ProjectCommandUsed = false;
                    }
                }

                projectCommandUsed = ProfileParameters.ProjectCommandUsed;

                // The executable reported to the caller follows the flag: the debug command when
                // it is set, otherwise the build output file.
                if (projectCommandUsed)
                {
                    strExecutableFilename = ProfileParameters.ProjectCommand;
                }
                else
                {
                    strExecutableFilename = ProfileParameters.FullOutputFile;
                }

                ProfileParameters.ExecutableFilePath = strExecutableFilename;

                strProjectCommandArguments = ProfileParameters.ProjectCommandArguments;
                mergeEnvironment = ProfileParameters.MergeEnvironment;
                strProjectEnvironment = ProfileParameters.ProjectEnvironment;

                if (!SolutionUtil.GetActiveWorkingDir(dte, out ProfileParameters.ProjectWorkingDir))
                {
                    if (String.IsNullOrEmpty(strErrorMessageOut))
                    {
                        strErrorMessageOut = string.Format("Can't retrieve the active project working directory. {0}", strWarning);
                    }
                    bError = true;
                }
                strProjectWorkingDir = ProfileParameters.ProjectWorkingDir;
                // The stored executable path is set again after the working directory is read; the
                // build output path is used only when that file exists, otherwise the earlier
                // value stays.
                if (ProfileParameters.ProjectCommandUsed)
                {
                    ProfileParameters.ExecutableFilePath = ProfileParameters.ProjectCommand;
                }
                else if (isFullOutputFileExist && File.Exists(ProfileParameters.FullOutputFile))
                    ProfileParameters.ExecutableFilePath = ProfileParameters.FullOutputFile;

                // build the project if it is dirty
                if (SolutionUtil.IsActiveProjectDirty(dte))
                {
                    // When SolutionUtil.IsActiveProjectDirty reports true, the active project is
                    // built before the executable is checked, and a failed build counts as an
                    // error.
                    if (!SolutionUtil.BuildActiveProject(dte))
                    {
                        if (string.IsNullOrEmpty(strErrorMessageOut))
                        {
                            strErrorMessageOut = "Unable to profile the active project due to build errors.";
                            continueExecution = false;
                        }
                        bError = true;
                    }
                }

                // This check runs after any build, so a freshly built executable passes it.
                if (!File.Exists(ProfileParameters.ExecutableFilePath))
                {
                    bError = true;
                    if (string.IsNullOrEmpty(strErrorMessageOut))
                    {
                        strErrorMessageOut = "Can't retrieve the active project executable path.";
                    }
                }
                return !bError;
            }
            catch (Exception)
            {
                // Any exception replaces whatever message was collected with the generic one.
                strErrorMessageOut = "Failed to profile.";
                return false;
            }
        }

        public void SetParametersForProfiling(String strExecutableFilename, bool projectCommandUsed, String strProjectCommandArguments, String strProjectWorkingDir, bool mergeEnvironment, String strProjectEnvironment)
        {
            // Stores values the caller may have edited; the fetched flag, project name, session
            // name and session folder keep the values from GetParametersForProfiling.
            ProfileParameters.ExecutableFilePath = strExecutableFilename;
            ProfileParameters.ProjectCommandArguments = strProjectCommandArguments;
            ProfileParameters.ProjectWorkingDir = strProjectWorkingDir;
            ProfileParameters.MergeEnvironment = mergeEnvironment;
            ProfileParameters.ProjectEnvironment = strProjectEnvironment;
            ProfileParameters.ProjectCommandUsed = projectCommandUsed;
        }

        #endregion

        #region private methods 
        public Session GetSession(string projName, string fileName)
        {
            // Returns the first session in the project's bucket whose OutputFileName exactly
            // equals the given name, case included; returns null when the project or the file is
            // unknown.
            if (SessionMap.ContainsKey(projName))
            {
                Sessions sessions = SessionMap[projName];
                foreach (Session session in sessions.SessionList)
                {
                    if (session.OutputFileName == fileName)
                    {
                        return session;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        private Sessions AddToSessionMap(string strProjName, Session session)
        {
            Sessions sessions = null;

            // Creates the project's bucket with its first session. Sessions are appended even when
            // an equal one is already listed.
            if (SessionMap.ContainsKey(strProjName))
            {
                sessions = SessionMap[strProjName];
                sessions.AddSession(session);
            }
            else
            {
                sessions = new Sessions();
                sessions.AddSession(session);
                SessionMap.Add(strProjName, sessions);
            }
            return sessions;
        }

        private string GetSessionName(string strProjName)
        {
            // Example: a bucket holding IDs 1, 2 and 5 gives "Session6"; the unknown project with
            // no bucket gives "Imported Session1".
            int nextSessionId = 1;
            if (SessionMap.ContainsKey(strProjName))
            {
                nextSessionId= SessionMap[strProjName].NextSessionID;
            }
            string strName = "Session";
            strName += nextSessionId.ToString();
            if (SessionManager.UNKNOWNPROJECT == strProjName)
            {
                strName = "Imported " + strName;
            }
            return strName;
        }

        private string GetRequiredDLLName(string strDLLBaseName, DTE2 dte)
        {
            //64 bit support
            if (Util.Is64BitApp(dte))
                strDLLBaseName += "-x64";
            
            // Example: "CLTraceAgent" becomes "CLTraceAgent-x64.dll" for a 64-bit target and
            // "CLTraceAgent.dll" otherwise.
            strDLLBaseName += ".dll";
            return strDLLBaseName;
        }

        

        #endregion

#region private data types
        /// <summary>
        /// data structure,sorted by its session id and hold all the sessions serial of one project
        /// </summary>
        public class Sessions
        {

            #region constructors

            /// <summary>
            /// Starts with no sessions and no recorded IDs, so NextSessionID begins at 1.
            /// </summary>
            public Sessions()
            {
                SessionList = new List<Session>();
                sessionIDList = new SortedList<int, int>();
            }

            #endregion

            #region public properties
            public List<Session> SessionList
            {
                get;
                private set;
            }

            /// <summary>
            /// SortedList keeps its keys in ascending order, so the last value is the largest
            /// recorded ID; IDs 1, 3 and 7 give 8, even when lower numbers are free.
            /// </summary>
            public int NextSessionID
            {
                get
                {
                    if (sessionIDList.Count == 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return sessionIDList.Values[sessionIDList.Count - 1] + 1;
                    }
                }
            }
            #endregion

            #region public methods

            /// <summary>
            /// Walks left from the end while the characters are digits and returns the run after
            /// the first non-digit. "Imported Session12" gives "12", while "Session" and
            /// "Session2a" give an empty string, which int.TryParse rejects.
            /// </summary>
            public static string GetSessionIDFromSessionName(string strSessionName)
            {
                string strSessionID = string.Empty;

                int i = strSessionName.Length - 1;
                for (; i >= 0; i--)
                {
                    if (Char.IsDigit(strSessionName[i]) == false)
                    {
                        break;
                    }
                }
                strSessionID = strSessionName.Substring(i + 1);

                return strSessionID;
            }

            /// <summary>
            /// Forgets both the sessions and their IDs, so numbering restarts at 1.
            /// </summary>
            public void Clear()
            {
                sessionIDList.Clear();
                SessionList.Clear();
            }

            public bool RemoveSession(Session session)
            {
                int sessionID;
                // A name whose trailing digits parse frees that ID, so NextSessionID drops back
                // when the highest-numbered session is removed; the result reports whether the
                // list held the session.
                if (int.TryParse(
                    Sessions.GetSessionIDFromSessionName(
                        session.Name),
                        out sessionID))
                {
                    if (sessionIDList.ContainsKey(sessionID))
                        sessionIDList.Remove(sessionID);
                }
                return SessionList.Remove(session);
            }
            public void AddSession(Session session)
            {
                int sessionID;
                // Each ID is recorded once, so two sessions with the same name share one entry; a
                // name without trailing digits is listed but leaves the numbering unchanged.
                if (int.TryParse(
                    Sessions.GetSessionIDFromSessionName(
                    session.Name),
                    out sessionID))
                {
                    if (!sessionIDList.ContainsKey(sessionID))
                        sessionIDList.Add(sessionID, sessionID);
                }
                SessionList.Add(session);
            }
            #endregion

            #region private fields
            /// <summary>
            /// Keys and values are both the session ID; NextSessionID relies only on the sorted key
            /// order.
            /// </summary>
            private SortedList<int, int> sessionIDList;
            #endregion
        }

        public class ProfileParam
        {
            /// <summary>
            /// Resets every field through ClearAndInitialize, the same reset
            /// GetParametersForProfiling runs before each fetch.
            /// </summary>
            public ProfileParam()
            {
                ClearAndInitialize();
            }

            public void ClearAndInitialize()
            {
                // SessionName is not reset here, so it keeps its earlier value until
                // GetParametersForProfiling assigns a new one.
                DataIsFetched = false;
                ProjectCommandUsed = true;
                ProjectName = String.Empty;
                FullOutputFile = String.Empty;
                ProjectCommand = String.Empty;
                ExecutableFilePath = String.Empty;
                ProjectCommandArguments = String.Empty;
                ProjectWorkingDir = String.Empty;
                MergeEnvironment = false;
                ProjectEnvironment = String.Empty;
                SessionDir = String.Empty;
            }

            /// <summary>
            /// One-shot token between fetching parameters and running ProfileProject.
            /// </summary>
            public bool DataIsFetched { get; set; }
            /// <summary>
            /// Plain fields rather than properties, because GetParametersForProfiling passes them
            /// directly as out arguments, which C# allows for fields but not for properties.
            /// </summary>
            public bool ProjectCommandUsed;
            public string ProjectName;
            public string FullOutputFile;
            public string ProjectCommand;
            public string ExecutableFilePath;
            public string ProjectCommandArguments;
            public string ProjectWorkingDir;
            public bool MergeEnvironment;
            public string ProjectEnvironment;
            public string SessionDir;
            public string SessionName;
        }

        //A Comparer class for sorting the session serial collection
        class SessionDirComparer : IComparer<string>
        {
            /// <summary>
            /// Compares the text after the last "Session" in each path as numbers, so
            /// "...\Session9" sorts before "...\Session10" (10 - 9 = 1, so the second is larger).
            /// If either part is not an integer, the full paths are compared as culture-sensitive
            /// strings.
            /// </summary>
            public int Compare(string x, string y)
            {
                int i, j;

                //Handles the case where we have Session in dir name. Session1 , Session2 ,..., SessionN

                int nIndex1 = x.LastIndexOf("Session");
                int nIndex2 = y.LastIndexOf("Session");

                string strX = x;
                string strY = y;

                if (nIndex1 >= 0)
                {
                    // Skips the seven characters of "Session" itself, leaving only the suffix
                    // after it.
                    strX = strX.Substring(nIndex1+7);
                }
                if (nIndex2 >= 0)
                {
                    strY = strY.Substring(nIndex2+7);
                }

                if (int.TryParse(strX, out i))
                {
                    if (int.TryParse(strY, out j))
                    {
                        return (i - j);
                    }
                    else
                    {
                        return (string.Compare(x,y));
                    }
                }
                else
                {
                    return (string.Compare(x, y));
                }

            }
        }
        #endregion
    }
}
