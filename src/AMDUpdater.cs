/*
 * Checks a remote XML version file against the locally recorded program version, keeps the user's
 * check settings in an XML profile on disk, and downloads a newer program file on request.
 * Construction loads or recreates the profile and then wires a tray notification whose menu
 * choices feed back into the schedule, skip and download members. CheckUpdate decides from the
 * profile whether a check is due and, if so, starts a worker thread that fetches and parses the
 * server file, stamps and saves the check date, and raises UpdateEvent with whether a non-skipped
 * newer version exists. DownloadUpdate then fetches ProgramFile into a folder on another thread
 * and reports through DownloadCompleteEvent or ErrorEvent. The schedule, skip and enable setters
 * each rewrite the whole profile.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    // Error event handler
    public delegate void OnErrorEventHandler(string errorMsg);

    // Checking update event handler
    public delegate void OnCheckUpdateEventHandler(bool updateNeeded, AMDUpdater amdUpdater);

    // Download complete event handler
    public delegate void OnDownloadCompleteEventHandler(string filePath);

    /// <summary>
    /// Auto Update class
    /// </summary>
    public class AMDUpdater
    {
        #region Inner class
        /// <summary>
        /// Program information structure
        /// </summary>
        public class ProgramInfo
        {
            // Default structure constructor that initialize member variables
            public ProgramInfo()
            {
                // -1 marks a field not yet read, so, for example, a server version 1.0.0 compares
                // greater than an unset -1.-1.-1.
                ProgramVersionBuild = -1;
                ProgramVersionMajor = -1;
                ProgramVersionMinor = -1;
                ReleaseDay = -1;
                ReleaseMonth = -1;
                ReleaseYear = -1;
                ProgramFile = string.Empty;
                ProgramLocation = string.Empty;
                ProgramName = string.Empty;
            }

            // Overload operator ">" to take care of version compare service
            public static bool operator >(ProgramInfo left, ProgramInfo right)
            {
                // Compares major first, then minor only on equal major, then build only on equal
                // major and minor; e.g. 2.1.0 > 2.0.9 is true at the minor step, while 2.1.5 >
                // 2.1.5 falls through to false.
                if (left.ProgramVersionMajor > right.ProgramVersionMajor)
                {
                    return true;
                }
                else if ((left.ProgramVersionMajor == right.ProgramVersionMajor) && (left.ProgramVersionMinor > right.ProgramVersionMinor))
                {
                    return true;
                }
                else if ((left.ProgramVersionMajor == right.ProgramVersionMajor) && 
                    (left.ProgramVersionMinor == right.ProgramVersionMinor) && (left.ProgramVersionBuild > right.ProgramVersionBuild))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Overload operator "<" to take care of version compare service
            public static bool operator <(ProgramInfo left, ProgramInfo right)
            {
                // Mirrors operator > with each test reversed; equal versions make both operators
                // return false, so neither one can stand in for >= or <=.
                if (left.ProgramVersionMajor < right.ProgramVersionMajor)
                {
                    return true;
                }
                else if ((left.ProgramVersionMajor == right.ProgramVersionMajor) && (left.ProgramVersionMinor < right.ProgramVersionMinor))
                {
                    return true;
                }
                else if ((left.ProgramVersionMajor == right.ProgramVersionMajor) &&
                    (left.ProgramVersionMinor == right.ProgramVersionMinor) && (left.ProgramVersionBuild < right.ProgramVersionBuild))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Copy of this info, which later changes to this info leave as it is
            public ProgramInfo Clone()
            {
                return (ProgramInfo)MemberwiseClone();
            }

            #region Properties
            public int ProgramVersionMajor { get;set;}
            public int ProgramVersionMinor { get;set;}
            public int ProgramVersionBuild { get;set;}
            /// <summary>
            /// Release date parts are kept as plain ints and are never combined into a DateTime, so
            /// the fallback values of 0 are stored and written as they are.
            /// </summary>
            public int ReleaseYear{ get;set;}
            public int ReleaseMonth{ get;set;}
            public int ReleaseDay {get;set;}
            public string ProgramName{ get;set;}
            /// <summary>
            /// ProgramLocation is opened with Process.Start from the tray menu, and ProgramFile is
            /// the download source whose text after the last slash or backslash becomes the local
            /// file name.
            /// </summary>
            public string ProgramLocation{ get;set;}
            public string ProgramFile{ get;set;}
            #endregion
        }
        #endregion

        #region Events
        /// <summary>
        /// UpdateEvent is raised on the caller's thread when no check is due and on a worker thread
        /// after a real check; DownloadCompleteEvent and download errors come from a worker thread,
        /// so handlers that touch UI must marshal as the ones in InitGUI do.
        /// </summary>
        public event OnErrorEventHandler ErrorEvent;
        public event OnCheckUpdateEventHandler UpdateEvent;
        public event OnDownloadCompleteEventHandler DownloadCompleteEvent;
        /// <summary>
        /// Raised only when the schedule setter receives a different value, and only after the
        /// profile has been saved.
        /// </summary>
        public event EventHandler ScheduleChangedEvent;
        #endregion

        #region ctor
        /// <summary>
        /// Constructor to specify user profile on disk and version info URL
        /// </summary>
        /// <param name="profileFile">User profile file inlcuding path</param>
        /// <param name="versionURL">Version info URL, when checking update
        /// the xml config file is downloaded from this URL</param>
        public AMDUpdater(string profileFile ,string versionURL)
        {
            // These defaults are set before LoadUserProfile because loading overwrites them; the
            // 1-day schedule survives only if the profile supplies no Next_Check element.
            this.userProfile = profileFile;
            this.versionInfoURL = versionURL;
            this.nextCheckScheduleInDay = 1;
            currentInfo = new ProgramInfo();
            LatestVersionInfo = new ProgramInfo();
            newerVersionAvailable = false;
            // new DateTime() is DateTime.MinValue; a readable profile replaces it, an unreadable
            // one leaves it, and NeedCheck then ignores it because the profile counts as missing.
            lastCheckDate = new DateTime();
            LoadUserProfile();
            // InitGUI runs last so its UpdateEvent and DownloadCompleteEvent handlers are attached
            // before any check can start; ErrorEvent has no handler yet during construction, so
            // save errors raised while loading go unreported.
            InitGUI();
        }

        /// <summary>
        /// Create Updater and specify user profile on disk, version info URL and current program version info
        /// </summary>
        /// <param name="profileFile">User profile file inlcuding path</param>
        /// <param name="versionURL">Version info URL, when checking update
        /// the xml config file is downloaded from this URL</param>
        /// <param name="currentProVerBuild">Current Program Build version, e.g. xxx.xxx.[1234]</param>
        /// <param name="currentProVerMinor">Current Program Minor version, e.g. xxx.[123].1234</param>
        /// <param name="currentProVerMajor">Current Program Major version, e.g. [123].123.1234</param>
        /// <param name="currentReleaseYear">Current program released year</param>
        /// <param name="currentReleaseMonth">Current program released month</param>
        /// <param name="currentReleaseDay">Current program released day</param>
        public AMDUpdater(string profileFile, string versionURL, int currentProVerBuild, int currentProVerMinor, int currentProVerMajor,
            int currentReleaseYear, int currentReleaseMonth, int currentReleaseDay)
            : this(profileFile, versionURL)
        {
            // Runs after the primary constructor has loaded the profile, so these caller-supplied
            // values override the version read from the file and from the assembly, and the save
            // below writes them back to the profile at once.
            currentInfo.ProgramVersionBuild = currentProVerBuild;
            currentInfo.ProgramVersionMajor = currentProVerMajor;
            currentInfo.ProgramVersionMinor = currentProVerMinor;
            currentInfo.ReleaseYear = currentReleaseYear;
            currentInfo.ReleaseMonth = currentReleaseMonth;
            currentInfo.ReleaseDay = currentReleaseDay;
            SaveUserProfile();
        }

        /// <summary>
        /// Create Updater and specify user profile on disk, version info URL and the assembly whose version is the current program version
        /// </summary>
        /// <param name="profileFile">User profile file inlcuding path</param>
        /// <param name="versionURL">Version info URL, when checking update
        /// the xml config file is downloaded from this URL</param>
        /// <param name="assembly">Assembly of the current program</param>
        public AMDUpdater(string profileFile, string versionURL, Assembly assembly)
            : this(profileFile, versionURL, assembly.GetName().Version.Build, assembly.GetName().Version.Minor, assembly.GetName().Version.Major, 0, 0, 0)
        {
        }

        /// <summary>
        /// Parameterless construction leaves the profile path at config.xml, loads no profile and
        /// wires no tray GUI.
        /// </summary>
        private AMDUpdater()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time period(day) until next time check
        /// </summary>
        public int NextCheckScheduleInDay
        {
            get
            {
                return nextCheckScheduleInDay;
            }
            set
            {
                // changed is taken before assignment so the event fires only on a real change,
                // while the profile is saved even when the value is the same.
                bool changed = nextCheckScheduleInDay != value;
                nextCheckScheduleInDay = value;
                //Save to profile
                SaveUserProfile();
                if (changed && ScheduleChangedEvent != null)
                {
                    ScheduleChangedEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Date of the last check, DateTime.MinValue if never checked
        /// </summary>
        public DateTime LastCheckDate
        {
            get
            {
                // After a profile load this holds only the saved year, month and day, so the time
                // is midnight; a readable profile without date elements gives the loader's
                // defaults of year 1900, month 1, day 1.
                return lastCheckDate;
            }
        }

        /// <summary>
        /// Skip this build later time
        /// </summary>
        public bool SkipThisBuild
        {
            get
            {
                // A build counts as skipped when the stored major and minor equal the latest
                // exactly and the stored build is at least the latest build; e.g. skipped 3.2.40
                // against latest 3.2.38 gives true, against 3.2.41 or 3.3.0 gives false.
                return SkippedBuild >= LatestVersionInfo.ProgramVersionBuild &&
                    skippedMajor == LatestVersionInfo.ProgramVersionMajor && skippedMinor == LatestVersionInfo.ProgramVersionMinor;
            }
            set
            {
                // Setting true copies the latest server version, so it belongs after a completed
                // check; before any check it stores -1 in all three parts, and setting false
                // clears all three to 0.
                if (value == true)
                {
                    SkippedBuild = LatestVersionInfo.ProgramVersionBuild;
                    skippedMajor = LatestVersionInfo.ProgramVersionMajor;
                    skippedMinor = LatestVersionInfo.ProgramVersionMinor;
                }
                else
                {
                    SkippedBuild = 0;
                    skippedMajor = 0;
                    skippedMinor = 0;
                }

                // Saved whichever branch ran, so assigning an unchanged value still rewrites the
                // profile.
                SaveUserProfile();
            }
        }

        /// <summary>
        /// Skipped build version
        /// </summary>
        public int SkippedBuild
        {
            // Only the SkipThisBuild setter and the profile loader assign this; its major and
            // minor companions are the private skippedMajor and skippedMinor fields.
            get;
            private set;
        }

        /// <summary>
        /// Download to where
        /// </summary>
        public string DownloadPath
        {
            // DownloadUpdate overwrites this before each download, appending a backslash when
            // missing, and Download concatenates it directly with the file name.
            get;
            set;
        }

        /// <summary>
        /// Enable auto update on startup
        /// </summary>
        public bool EnableCheck
        {
            get
            {
                return enableCheck;
            }
            set
            {
                // CheckUpdate reads this flag but ForceCheckUpdate does not, so a forced check
                // still runs while checking is disabled.
                enableCheck = value;
                //Save to profile
                SaveUserProfile();
            }
        }

        /// <summary>
        /// Latest version info read from the server
        /// </summary>
        public ProgramInfo LatestVersionInfo
        {
            // Reused across checks: each server parse overwrites only the elements present in the
            // response, so a field absent from a later response keeps its earlier value, or -1
            // before any check.
            get;
            private set;
        }
        #endregion

        #region Public memeber function
        /// <summary>
        /// Get latest version info
        /// </summary>
        /// <returns>false when no UpdateEvent handler is attached. Otherwise true; a check that is
        /// disabled or not yet due raises UpdateEvent with false</returns>
        public bool CheckUpdate()
        {
            // With no UpdateEvent subscriber nothing could receive a result, so no check is
            // started and false is returned.
            if (UpdateEvent == null)
            {
                return false;
            }

            // A disabled check and a check not yet due both report false at once on the caller's
            // thread; only a due check goes to the worker thread, whose result arrives later
            // through UpdateEvent.
            if (enableCheck)
            {
                if (NeedCheck())
                {
                    ForceCheckUpdate();
                }
                else
                {
                    if (UpdateEvent != null)
                    {
                        UpdateEvent(false, this);
                    }
                }
            }
            else
            {
                if (UpdateEvent != null)
                {
                    UpdateEvent(false, this);
                }
            }
            // true means the request was handled, not that an update exists or that the
            // asynchronous check has finished.
            return true;
        }

        /// <summary>
        /// Get latest version info now, whatever the schedule
        /// </summary>
        public void ForceCheckUpdate()
        {
            //Start check as a thread
            Thread th = new Thread(GetLatestVersionInfo);
            // STA thread with default foreground status, so ForceCheckUpdate returns at once while
            // the process stays alive until the check ends, and results arrive only through
            // UpdateEvent or ErrorEvent on that thread.
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// Download latest program from download location
        /// </summary>
        /// <param name="newFilePath">Full path location to store file</param>
        public void DownloadUpdate(string newFilePath)
        {
            // Does nothing unless the most recent check that reached the version comparison found
            // a newer, non-skipped version.
            if (newerVersionAvailable)
            {
                // The latest version is recorded as current and saved before the file is fetched,
                // so the profile holds the new version even if no file URL is given or the
                // download below fails.
                currentInfo = LatestVersionInfo.Clone();
                SaveUserProfile();
                // Reads the last character, so an empty path throws IndexOutOfRangeException to
                // the caller; e.g. D:\Out becomes D:\Out\ while D:\Out\ is kept as it is.
                if (newFilePath[newFilePath.Length-1] != '\\')
                {
                    DownloadPath = newFilePath + "\\";
                }
                else
                {
                    DownloadPath = newFilePath;
                }

                // An empty ProgramFile means the server response had no Program_File element with
                // text, so only ErrorEvent is raised and no thread starts.
                if (string.IsNullOrEmpty(LatestVersionInfo.ProgramFile))
                {
                    if (ErrorEvent != null)
                    {
                        ErrorEvent("[DownloadUpdate]No file URL is specified");
                    }
                    return;
                }

                //Start download as a thread
                Thread th = new Thread(Download);
                th.SetApartmentState(ApartmentState.STA);
                th.Start();
            }
        }
        #endregion

        #region Private member function
        // Create the tray notification and wire its menu
        private void InitGUI()
        {
            // Created during construction, so the tray GUI belongs to the thread that constructed
            // this updater.
            gui = new AMDUpdaterGUI();
            // Opens whatever Program_Location the last check returned; before any check it is an
            // empty string.
            gui.GoToWebsiteMenuItem.Click += (s, e) => Process.Start(LatestVersionInfo.ProgramLocation);
            gui.DownloadMenuItem.Click += (s, e) =>
            {
                // Hides the update icon only when a folder is chosen; DownloadUpdate still returns
                // silently if no newer version was found.
                if (gui.DownloadFolderDialog.ShowDialog() == DialogResult.OK)
                {
                    gui.UpdateNotifyIcon.Visible = false;
                    DownloadUpdate(gui.DownloadFolderDialog.SelectedPath);
                }
            };
            gui.RemindComboBox.SelectedIndexChanged += (s, e) =>
            {
                // Indexes 0, 1 and 2 set the schedule to 1, 7 and 30 days through the property,
                // which saves and may raise ScheduleChangedEvent; any other index, including -1,
                // marks the latest build as skipped.
                switch (gui.RemindComboBox.SelectedIndex)
                {
                    case 0:
                        NextCheckScheduleInDay = 1;
                        break;
                    case 1:
                        NextCheckScheduleInDay = 7;
                        break;
                    case 2:
                        NextCheckScheduleInDay = 30;
                        break;
                    default:
                        SkipThisBuild = true;
                        break;
                }
                // The menu is closed and the icon hidden after any choice, so one selection
                // answers the notification.
                gui.UpdateContextMenuStrip.Close();
                gui.UpdateNotifyIcon.Visible = false;
            };
            gui.DownloadNotifyIcon.Click += (s, e) => gui.DownloadNotifyIcon.Visible = false;
            // Remove the icons while the windowing system is still up
            Application.ApplicationExit += (s, e) =>
            {
                gui.UpdateNotifyIcon.Dispose();
                gui.DownloadNotifyIcon.Dispose();
            };

            // The events come from the worker threads: show the icons on the thread that created them
            UpdateEvent += (updateNeeded, amdUpdater) =>
            {
                // Only a positive result shows anything; a false result leaves the icon as it was.
                if (updateNeeded)
                {
                    gui.UpdateContextMenuStrip.BeginInvoke(new MethodInvoker(() =>
                    {
                        gui.UpdateNotifyIcon.Visible = true;
                        // The balloon text is the latest name and version, e.g. a name Tool with
                        // version 1.4.12 shows "Tool 1.4.12", and 10000 ms is requested as its
                        // timeout.
                        gui.UpdateNotifyIcon.ShowBalloonTip(10000, gui.UpdateNotifyIcon.Text, string.Format("{0} {1}.{2}.{3}",
                            LatestVersionInfo.ProgramName, LatestVersionInfo.ProgramVersionMajor, LatestVersionInfo.ProgramVersionMinor, LatestVersionInfo.ProgramVersionBuild), ToolTipIcon.Info);
                    }));
                }
            };
            // The downloaded file's full local path becomes the balloon text.
            DownloadCompleteEvent += (filePath) => gui.UpdateContextMenuStrip.BeginInvoke(new MethodInvoker(() =>
            {
                gui.DownloadNotifyIcon.Visible = true;
                gui.DownloadNotifyIcon.ShowBalloonTip(10000, gui.DownloadNotifyIcon.Text, filePath, ToolTipIcon.Info);
            }));
        }

        //Download file from Internet
        private void Download()
        {
            // filepath starts empty so finally always has a value to pass, but it is reported only
            // when DownloadFile returned without throwing.
            string filepath = string.Empty;
            bool downloaded = false;
            try
            {
                WebClient wc = new WebClient();
                // LastIndexOfAny finds the last slash or backslash; e.g. a/b/setup.msi gives idx 3
                // and the name setup.msi, and with neither character idx is -1 so Substring(0)
                // keeps the whole string.
                int idx = LatestVersionInfo.ProgramFile.LastIndexOfAny(new char[] { '/', '\\' });
                filepath = this.DownloadPath + LatestVersionInfo.ProgramFile.Substring(idx + 1);
                wc.DownloadFile(LatestVersionInfo.ProgramFile, filepath);
                downloaded = true;
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid URL, an unreachable server or an unwritable
                // folder, is reported by message only, and DownloadCompleteEvent is then not
                // raised.
                if (ErrorEvent != null)
                {
                    ErrorEvent(ex.Message);
                }
            }
            finally
            {
                if (downloaded && DownloadCompleteEvent != null)
                {
                    DownloadCompleteEvent(filepath);
                }
            }
        }

        // Load user profile
        private void LoadUserProfile()
        {
            // Any exception in the try, from a missing or malformed file, a missing Program_Info
            // root, a non-numeric value or an invalid date, goes to the catch, which treats the
            // profile as missing.
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(userProfile);
                userProfileMissing = false;

                XmlNode root = doc.SelectSingleNode("/Program_Info");
                XmlNodeList nodeList = root.ChildNodes;
                int i;

                // Defaults for a profile lacking the date elements, giving a last check far in the
                // past so NeedCheck reports a check as due.
                int lastYear = 1900;
                int lastMonth = 1;
                int lastDay = 1;
                string s;

                for (i = 0; i < nodeList.Count; i++)
                {
                    // InnerText is read once per child; element names must match exactly, and
                    // unknown names are ignored.
                    s = nodeList.Item(i).InnerText;
                    switch (nodeList.Item(i).Name)
                    {
                        case "Program_Version_Major":
                            currentInfo.ProgramVersionMajor = int.Parse(s);
                            break;
                        case "Program_Version_Minor":
                            currentInfo.ProgramVersionMinor = int.Parse(s);
                            break;
                        case "Program_Version_Build":
                            currentInfo.ProgramVersionBuild = int.Parse(s);
                            break;
                        case "Program_Release_Year":
                            currentInfo.ReleaseYear = int.Parse(s);
                            break;
                        case "Program_Release_Month":
                            currentInfo.ReleaseMonth = int.Parse(s);
                            break;
                        case "Program_Release_Day":
                            currentInfo.ReleaseDay = int.Parse(s);
                            break;
                        case "Program_Name":
                            currentInfo.ProgramName = s;
                            break;
                        case "Enable_Auto_Update":
                            // ToLower lets this match both "true" and the "True" that
                            // SaveUserProfile writes through bool.ToString; any other text
                            // disables checking.
                            if (s.ToLower() == "true")
                            {
                                enableCheck = true;
                            }
                            else
                            {
                                enableCheck = false;
                            }
                            break;
                        case "Last_Check_Date_Year":
                            lastYear = int.Parse(s);
                            break;
                        case "Last_Check_Date_Month":
                            lastMonth = int.Parse(s);
                            break;
                        case "Last_Check_Date_Day":
                            lastDay = int.Parse(s);
                            break;
                        case "Next_Check":
                            nextCheckScheduleInDay = int.Parse(s);
                            break;
                        case "Skipped_Build":
                            SkippedBuild = int.Parse(s);
                            break;
                        case "Skipped_Version_Major":
                            skippedMajor = int.Parse(s);
                            break;
                        case "Skipped_Version_Minor":
                            skippedMinor = int.Parse(s);
                            break;
                        default:
                            break;
                    }
                }

                // Load version info from the executing application
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Replaces the version just parsed from the profile with the product version of
                // the file holding the assembly that contains this code; a constructor given
                // explicit versions overrides it again afterwards.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                currentInfo.ProgramVersionBuild = info.ProductBuildPart;
                currentInfo.ProgramVersionMajor = info.ProductMajorPart;
                currentInfo.ProgramVersionMinor = info.ProductMinorPart;
                // Built last, so an invalid combination such as month 13 throws into the catch
                // after the other fields were already assigned.
                lastCheckDate = new DateTime(lastYear, lastMonth, lastDay);
            }
            catch
            {
                // Fields parsed before the failure, such as the schedule or skipped version, are
                // kept; the version, name and release date below are replaced.
                userProfileMissing = true;
                int idx = userProfile.LastIndexOf('\\');
                string path;
                if (idx >= 0)
                {
                    path = userProfile.Substring(0, idx );
                    if (!Directory.Exists(path))
                    {
                        //Create new folder
                        Directory.CreateDirectory(path);
                    }
                }
                // NeedCheck treats userProfileMissing as due, so with checking enabled here the
                // next CheckUpdate starts a server check unless checking is disabled first.
                enableCheck = true;

                // Load version info from the executing application
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                currentInfo.ProgramVersionBuild = info.ProductBuildPart;
                currentInfo.ProgramVersionMajor = info.ProductMajorPart;
                currentInfo.ProgramVersionMinor = info.ProductMinorPart;
                // FileDescription is used as the program name only on this path; a successful
                // server check while the profile is still marked missing replaces the name and
                // release date with the server's.
                currentInfo.ProgramName = info.FileDescription;
                currentInfo.ReleaseDay = 0;
                currentInfo.ReleaseMonth = 0;
                currentInfo.ReleaseYear = 0;

                // Written at once so the next start finds a readable file, while
                // userProfileMissing stays true for this run.
                SaveUserProfile();
            }
        }

        //Save user profile
        public void SaveUserProfile()
        {
            // Writes every setting in full on each call; the element names match the cases read by
            // LoadUserProfile, so a saved profile loads back into the same fields.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = "\n";
            try
            {
                // XmlWriter.Create with a path creates or overwrites the file; any failure, such
                // as a missing folder or a locked file, is passed to ErrorEvent as its message.
                XmlWriter writer = XmlWriter.Create(userProfile, settings);
                writer.WriteStartDocument();  
                writer.WriteStartElement("Program_Info");

                writer.WriteElementString("Program_Version_Major", currentInfo.ProgramVersionMajor.ToString());
                writer.WriteElementString("Program_Version_Minor", currentInfo.ProgramVersionMinor.ToString());
                writer.WriteElementString("Program_Version_Build", currentInfo.ProgramVersionBuild.ToString());
                writer.WriteElementString("Program_Release_Year", currentInfo.ReleaseYear.ToString());
                writer.WriteElementString("Program_Release_Month", currentInfo.ReleaseMonth.ToString());
                writer.WriteElementString("Program_Release_Day", currentInfo.ReleaseDay.ToString());
                writer.WriteElementString("Program_Name", currentInfo.ProgramName);
                writer.WriteElementString("Enable_Auto_Update", enableCheck.ToString());
                // Only the date part of the last check is stored, so a check made during a day
                // reloads as midnight of that day.
                writer.WriteElementString("Last_Check_Date_Year", lastCheckDate.Year.ToString());
                writer.WriteElementString("Last_Check_Date_Month", lastCheckDate.Month.ToString());
                writer.WriteElementString("Last_Check_Date_Day", lastCheckDate.Day.ToString());
                writer.WriteElementString("Next_Check", nextCheckScheduleInDay.ToString());
                writer.WriteElementString("Skipped_Build", SkippedBuild.ToString());
                writer.WriteElementString("Skipped_Version_Major", skippedMajor.ToString());
                writer.WriteElementString("Skipped_Version_Minor", skippedMinor.ToString());

                writer.WriteEndElement();  
                writer.WriteEndDocument();  
                writer.Close();
            }
            catch (Exception ex)
            {
                if (ErrorEvent != null)
                {
                    ErrorEvent(ex.Message);
                }
            }
        }

        //Check if version info XML file need to download from server
        private bool NeedCheck()
        {
            // An unreadable profile at startup forces a check whatever the stored date or
            // schedule.
            if (userProfileMissing)
            {
                return true;
            }

            // Due once now reaches last check plus the schedule; e.g. with a last check 3 days ago
            // and a 7-day schedule the next check lies 4 days ahead and false is returned.
            DateTime NextCheckDate = this.lastCheckDate.AddDays(nextCheckScheduleInDay);
            if (DateTime.Now.CompareTo(NextCheckDate) < 0)
            {
                return false;
            }
            return true;
        }

        // Get latest version info from the server
        private void GetLatestVersionInfo()
        {
            WebResponse response = null;
            string content = string.Empty;
            try
            {
                // WebRequest.Create picks the handler from the URL scheme; the whole response body
                // is read as text before any parsing.
                WebRequest request = WebRequest.Create(versionInfoURL);
                response = request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    content = sr.ReadToEnd();
                    sr.Close();
                }

                XmlDocument doc = new XmlDocument();
                // Clearing XmlResolver stops LoadXml from fetching external DTDs or entities named
                // in the server document.
                doc.XmlResolver = null;
                doc.LoadXml(content);
                XmlNode root = doc.SelectSingleNode("/Program_Info");
                // A response without a Program_Info root makes root null and throws into the catch
                // below, so no UpdateEvent is raised and the check date is not updated.
                XmlNodeList nodeList = root.ChildNodes;

                for (int i = 0; i < nodeList.Count; i++)
                {
                    // Elements absent from the response leave earlier values in LatestVersionInfo;
                    // Program_File and Program_Location come only from the server, never from the
                    // profile.
                    string s = nodeList.Item(i).InnerText;
                    switch (nodeList.Item(i).Name)
                    {
                        case "Program_Version_Major":
                            LatestVersionInfo.ProgramVersionMajor = int.Parse(s);
                            break;
                        case "Program_Version_Minor":
                            LatestVersionInfo.ProgramVersionMinor = int.Parse(s);
                            break;
                        case "Program_Version_Build":
                            LatestVersionInfo.ProgramVersionBuild = int.Parse(s);
                            break;
                        case "Program_Release_Year":
                            LatestVersionInfo.ReleaseYear = int.Parse(s);
                            break;
                        case "Program_Release_Month":
                            LatestVersionInfo.ReleaseMonth = int.Parse(s);
                            break;
                        case "Program_Release_Day":
                            LatestVersionInfo.ReleaseDay = int.Parse(s);
                            break;
                        case "Program_Name":
                            LatestVersionInfo.ProgramName = s;
                            break;
                        case "Program_File":
                            LatestVersionInfo.ProgramFile = s;
                            break;
                        case "Program_Location":
                            LatestVersionInfo.ProgramLocation = s;
                            break;
                    }
                }

                // Only when the profile was unreadable at startup do the local name and release
                // date take the server's values; the version stays as read from the assembly or
                // given to the constructor.
                if (this.userProfileMissing)
                {
                    currentInfo.ProgramName = LatestVersionInfo.ProgramName;
                    currentInfo.ReleaseDay = LatestVersionInfo.ReleaseDay;
                    currentInfo.ReleaseMonth = LatestVersionInfo.ReleaseMonth;
                    currentInfo.ReleaseYear = LatestVersionInfo.ReleaseYear;
                }
                // Stamped and saved before the comparison, so any check that reaches the server
                // and parses restarts the schedule whatever the result.
                lastCheckDate = DateTime.Now;
                SaveUserProfile();
                
                // Uses the ProgramInfo operator, so an equal or older server version counts as no
                // update; e.g. local 1.2.7 against server 1.2.8 takes this branch.
                if (LatestVersionInfo > currentInfo)
                {
                    // Ignored only when the stored skip has the latest major and minor and exactly
                    // its build number.
                    if (SkipThisBuild && SkippedBuild == LatestVersionInfo.ProgramVersionBuild)
                    {
                        // This build has been skipped, ignore it
                        newerVersionAvailable = false;
                        if (UpdateEvent != null)
                        {
                            UpdateEvent(false, this);
                        }
                    }
                    else
                    {
                        // This flag is what later lets DownloadUpdate proceed.
                        newerVersionAvailable = true;
                        if (UpdateEvent != null)
                        {
                            UpdateEvent(true, this);
                        }
                    }
                }
                else
                {
                    newerVersionAvailable = false;
                    if (UpdateEvent != null)
                    {
                        UpdateEvent(false, this);
                    }
                }
            }
            catch(Exception ex)
            {
                // Network, XML and number-format failures end here with the method name prefixed,
                // and newerVersionAvailable keeps its previous value.
                if (ErrorEvent != null)
                {
                    ErrorEvent("[GetLatestVersionInfo()]" + ex.Message);
                }
            }
        }
        #endregion

        #region Member variables
        // Current local program version info
        private ProgramInfo currentInfo;

        //Last check date
        private DateTime lastCheckDate;

        //True means check update enabled, false means disabled
        private bool enableCheck;

        //True means newer version is availabe, vice versus
        private bool newerVersionAvailable;

        //Program info file path
        private string userProfile = "config.xml";

        //URL of the version info file
        private string versionInfoURL = String.Empty;

        //True if cannot load user profile
        private bool userProfileMissing;

        // Time period(day) until next time check
        private int nextCheckScheduleInDay;

        // Major and minor version of the skipped build
        private int skippedMajor;
        private int skippedMinor;

        // Tray notification of an available update
        private AMDUpdaterGUI gui;
        #endregion
    }
}
