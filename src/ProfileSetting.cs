/*
 * A Windows Forms dialog for editing how a project is launched for profiling under one platform
 * configuration: the application path, working directory, command-line arguments, a
 * merge-environment flag and a list of name=value environment variables. LoadDialogData copies the
 * caller's settings into originalData, reads any saved entry for the same project name and
 * platform config from an XML file beside the project into modifiedData, and fills the controls
 * from one of the two. Any edit reveals the restore button, which then switches the controls
 * between the two sets. On OK the inputs are validated, the three combo boxes' recent values are
 * written to a cache file, and the displayed settings are written into the XML file.
 * GetProfileSetting reads the controls back out afterwards.
 */
#region Using directives
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.ComponentModel;

using System.IO;

using System.Xml;
#endregion

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// The dialog tracks two settings sets: originalData, the caller's settings, and modifiedData,
    /// a saved entry read from disk. Which set is on screen is partly held in the restore button's
    /// own caption, which ChangeCaptions rewrites and RestoreButton_Click and
    /// SaveProfilerSettingData read back. The constructor must run before LoadDialogData, because
    /// it creates both data objects.
    /// </summary>
    public class ProfileSetting : Form
    {
        //
        // ListView Item Comparer
        //
        public class ListViewSorter : System.Collections.IComparer
        {
            /// <summary>
            /// The sorter starts on column 0, the variable-name column. That column is compared
            /// until a header click changes it.
            /// </summary>
            public ListViewSorter()
            {
                LastSortedColumn = 0;
            }

            /// <summary>
            /// This is the subitem index whose text is compared. The column-click handler sets it
            /// and reads it back to tell a repeated click from a click on a new column.
            /// </summary>
            public int LastSortedColumn { get; set; }

            /// <summary>
            /// Compares two list rows by the text of the LastSortedColumn subitem, using
            /// string.Compare. Any operand that is not a ListViewItem makes the pair compare as
            /// equal (0).
            /// </summary>
            public int Compare(object o1, object o2)
            {
                if (!(o1 is ListViewItem) | !(o2 is ListViewItem))
                {
                    return 0;
                }

                // The operands are taken in reverse order. With Sorting set to Ascending, o1
                // "PATH" and o2 "TEMP" give string.Compare("TEMP", "PATH"), which is positive, so
                // o1 is ranked after o2.
                ListViewItem lvItem1 = (ListViewItem)o2; //swap sequence in order to sort asc/des
                string st1 = lvItem1.SubItems[LastSortedColumn].Text;

                ListViewItem lvItem2 = (ListViewItem)o1;//swap sequence to sort asc/des
                string st2 = lvItem2.SubItems[LastSortedColumn].Text;

                // The direction comes from the owning list view's Sorting property. That is why
                // the click handler sets Sorting before it calls Sort().
                if (lvItem1.ListView.Sorting == SortOrder.Ascending)
                    return string.Compare(st1, st2);
                else
                    return string.Compare(st2, st1); // to support descend.
            }
        }

        /// <summary>
        /// Holds one complete set of launch settings. Each EnvVariableList entry is a "name=value"
        /// string, and readers split it at the first '=' only.
        /// </summary>
        public class ProfileSettingData
        {

            /// <summary>
            /// The strings start empty and the list starts empty, so a fresh instance describes "no
            /// settings" rather than holding nulls.
            /// </summary>
            public ProfileSettingData()
            {
                ApplicationPath = string.Empty;
                WorkingDirectory = string.Empty;
                CommandlineArgument = string.Empty;
                EnvVariableList = new List<string>();
            }

            public List<string> EnvVariableList { get; set; }

            public bool MergeEnvironment { get; set; }

            public string ApplicationPath { get; set; }

            public string WorkingDirectory { get; set; }

            public string CommandlineArgument { get; set; }

            /// <summary>
            /// Copies the scalar values and then copies the variable entries one by one into this
            /// object's own list. Later changes to p's list therefore do not reach this one. A null
            /// p throws.
            /// </summary>
            public void Assign(ProfileSettingData p)
            {
                MergeEnvironment = p.MergeEnvironment;
                ApplicationPath = p.ApplicationPath;
                WorkingDirectory = p.WorkingDirectory;
                CommandlineArgument = p.CommandlineArgument;
                // The list is cleared first, so repeated Assign calls replace the entries instead
                // of accumulating them.
                EnvVariableList.Clear();
                foreach (string kp in p.EnvVariableList)
                {
                    this.EnvVariableList.Add(kp);
                }

            }



        }

        /// <summary>
        /// These five strings are display text. ORIGINALSTR and CUSTOMSTR are also searched for and
        /// swapped inside the restore button's caption, and that caption is read back to tell which
        /// settings set is showing.
        /// </summary>
        const string ORIGINALSTR = "Original";
        const string CUSTOMSTR = "Custom";
        const string CUSTOMSETTINGFULLSTR = "Custom settings";
        const string SAMEASORIGINALSTR = " (same as settings from Visual Studio)";
        const string ORIGINALSETTINGFULLSTR = "Original settings from Visual Studio environment";
        /// <summary>
        /// The XML attribute and element names used by both the load and the save code. An entry
        /// lacking one of them makes LoadProfilerSettingData throw internally and report that no
        /// saved setting exists.
        /// </summary>
        const string PROJFULLNAMESTR = "ProjectFullName";
        const string APPPATHSTR = "ApplicationPath";
        const string PLATFORMCONFIGSTR = "PlatformConfig";
        const string ACTPROJDIRSTR = "ActiveProjectDirectory";
        const string CMDLINEARGSTR = "CmdLineArg";
        const string MERGEENVSTR = "MergeEnvironment";
        const string USECUSTOMSETSTR = "UseCustomSetting";
        const string ENVVARSSTR = "EnvironmentVariables";
        const string VARSTR = "Variable";
        const string NAMESTR = "name";
        /// <summary>
        /// The saved-settings file name is the trimmed project full name plus this suffix plus
        /// ".xml".
        /// </summary>
        const string ProfileSettingDataFileExtn = ".profsetdata";
        
        /// <summary>
        /// A single sorter is shared by all header clicks, so LastSortedColumn survives from one
        /// click to the next.
        /// </summary>
        private ListViewSorter listViewSorter = new ListViewSorter();

        /// <summary>
        /// Util.ProfilerAppDataDir is joined to the file name with no separator added between them.
        /// </summary>
        private string cacheFileName = Util.ProfilerAppDataDir + "profilesetting.cache";
        /// <summary>
        /// When a combo box already has this many entries and its current text is new, SaveCache
        /// drops the oldest entry before inserting the text.
        /// </summary>
        private const uint CacheSize = 5;

        /// <summary>
        /// Records which set LoadDialogData chose to display. The Shown handler applies captions
        /// from it. RestoreButton_Click declares a local of the same name, so that handler never
        /// updates this field.
        /// </summary>
        bool currentIsOriginal;
        string platformConfig;

        /// <summary>
        /// Set to true only when LoadProfilerSettingData found a matching saved entry. It controls
        /// whether the restore button is shown and whether restore can switch to modifiedData.
        /// </summary>
        bool customDataExist;

        /// <summary>
        /// Set by UpdateProfSettingDataFile. It stays empty when the project name is blank, and
        /// then File.Exists reports false, so no saved setting is found.
        /// </summary>
        string profileSettingDataFileXML = string.Empty;

        /// <summary>
        /// Filled from the caller by LoadDialogData through Assign.
        /// </summary>
        private ProfileSettingData originalData;
        /// <summary>
        /// Filled by LoadProfilerSettingData from the matching saved entry. It stays empty when no
        /// entry matches.
        /// </summary>
        private ProfileSettingData modifiedData;

        private System.Windows.Forms.Button restoreButton;
        private System.Windows.Forms.Button okayButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox envGroupBox;
        private System.Windows.Forms.ListView environmentVariableListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.GroupBox profilerSettingGroupBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmdLineArgComboBox;
        private System.Windows.Forms.Button workingDirectoryButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox workingDirectoryComboBox;
        private System.Windows.Forms.Button applicationPathButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox applicationPathComboBox;
        private System.Windows.Forms.Button newButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.CheckBox mergeEnvironmentCheckBox;
        /// <summary>
        /// Owns the error provider and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelProfilesettingStatus;
        /// <summary>
        /// Shows validation messages beside the combo boxes. Each edit clears it, through
        /// ChangeCaptions.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider1;

        /// <summary>
        /// InitializeComponent must run first, because InitializeFieldsAndControls and LoadCache
        /// use the controls it creates. The icon is read from an embedded resource stream by its
        /// manifest name.
        /// </summary>
        public ProfileSetting()
        {
            InitializeComponent();
            this.Icon = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.Configure.ico"));
            InitializeFieldsAndControls();
        }

        /// <summary>
        /// Serves as both input and output. If it is true before LoadDialogData, the caller's
        /// settings are shown even when a saved entry exists. SaveProfilerSettingData sets it to
        /// the opposite of UseCustomSetting.
        /// </summary>
        public bool OriginalSelected { get; set; }

        public string ProjFullName { get; set; }

        /// <summary>
        /// Set to true when a saved entry is loaded. On save it is recomputed from the restore
        /// button's state and written into the entry's UseCustomSetting element.
        /// </summary>
        public bool UseCustomSetting { get; set; }

        /// <summary>
        /// Indicates whether saved setting exist for the project/platform config
        /// </summary>
        public bool SavedSettingExist { get; set; }
        #region Public methods
        /// <summary>
        /// ProjFullName and platformConfig must be set before UpdateProfSettingDataFile and
        /// LoadProfilerSettingData, which use them. A null projFullName throws at Trim. LoadUI adds
        /// list rows without clearing the list, so this method expects a fresh dialog whose
        /// variable list is empty.
        /// </summary>
        public void LoadDialogData(string projFullName, ProfileSettingData pd, string strPlatformConfig, string customApplicationPath)
        {

            ProjFullName = projFullName;
            platformConfig = strPlatformConfig;
            UpdateProfSettingDataFile();
            // The caller's data is copied, not referenced, so edits made in the dialog never
            // change pd.
            originalData.Assign(pd);

            // Matching uses the trimmed project name and the exact platform string. The same
            // values are used when the entry is written.
            SavedSettingExist = LoadProfilerSettingData(ProjFullName.Trim(), platformConfig);

            // For example, a saved entry exists and the caller did not ask for the original: the
            // saved custom settings are shown. If no entry exists, or OriginalSelected is true,
            // the caller's settings are shown.
            if (SavedSettingExist && !OriginalSelected)
            {
                //load the saved setting
                currentIsOriginal = false;
            }
            else
            {
                //show original 
                currentIsOriginal = true;
            }

            LoadUI(currentIsOriginal);

        }

        /// <summary>
        /// Builds a new object from whatever the controls show now, not from originalData or
        /// modifiedData. Variables are rebuilt as name=value from the two columns without trimming,
        /// unlike the trimmed form written to the XML file.
        /// </summary>
        public void GetProfileSetting(out ProfileSettingData pd)
        {
            ProfileSettingData setting = new ProfileSettingData();
            setting.ApplicationPath = this.applicationPathComboBox.Text.ToString();
            setting.WorkingDirectory = this.workingDirectoryComboBox.Text.ToString();
            setting.CommandlineArgument = this.cmdLineArgComboBox.Text.ToString();
            setting.MergeEnvironment = this.mergeEnvironmentCheckBox.Checked;

            string kp;
            foreach (ListViewItem item in this.environmentVariableListView.Items)
            {
                kp = item.SubItems[0].Text;
                kp = kp + "=" + item.SubItems[1].Text;
                setting.EnvVariableList.Add(kp);

            }
            pd = setting;
        }


        /// <summary>
        /// Initializes Fields and Controls
        /// </summary>
        public void InitializeFieldsAndControls()
        {
            // The data objects are created before anything else reads them. LoadCache fills the
            // drop-down lists with recent values. The restore button stays hidden until an edit
            // happens or a saved entry is found. ChangeCaptions(true) starts the dialog in the
            // "original" caption state.
            this.originalData = new ProfileSettingData();
            this.modifiedData = new ProfileSettingData();
            LoadCache();
            this.restoreButton.Visible = false;
            ChangeCaptions(true);
        }

        /// <summary>
        /// Loads the application cache to pre-load the various user inputs
        /// </summary>
        public void LoadCache()
        {
            // Reads key=value lines from the cache file and adds each value to the matching combo
            // box's drop-down list. Missing files, blank values and unknown keys are skipped. Any
            // I/O or parse error is ignored, which can leave the lists partly filled.
            try
            {
                if (File.Exists(cacheFileName))
                {
                    using (StreamReader reader = new StreamReader(cacheFileName))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                // The line is split at the first '=' only, so a command-line value
                                // such as "a=b" is kept whole.
                                int i = line.IndexOf('=');
                                if (-1 != i)
                                {
                                    string[] pair = new string[2];
                                    pair[0] = line.Substring(0, i);
                                    pair[1] = line.Substring(i + 1);
                                    if (pair[1].Trim().Length > 0)
                                    {
                                        if (pair[0] == "EditNameValue.applicationPathComboBox.Text")
                                        {
                                            // Each value is inserted at index 0, so the last line
                                            // in the file ends up first in the list. SaveCache
                                            // writes its lines in reverse to match this.
                                            applicationPathComboBox.Items.Insert(0, pair[1]);
                                        }
                                        else if (pair[0] == "EditNameValue.workingDirectoryComboBox.Text")
                                        {
                                            workingDirectoryComboBox.Items.Insert(0, pair[1]);
                                        }
                                        else if (pair[0] == "EditNameValue.cmdLineArgComboBox.Text")
                                        {
                                            cmdLineArgComboBox.Items.Insert(0, pair[1]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Saves the user inputs in the cache file located in the profiler's application data directory
        /// </summary>
        public void SaveCache()
        {
            // Rewrites the whole cache file (append is false). For each of the three combo boxes
            // it takes the list entries, moves the current text to the front, and writes the list
            // last-to-first, so LoadCache's insert-at-front rebuilds the same order. Write errors
            // are swallowed.
            try
            {
                using (StreamWriter writer = new StreamWriter(cacheFileName, false))
                {
                    List<string> values = new List<string>();
                    values.Clear();
                    string name = applicationPathComboBox.Text.ToString();
                    for (int i = 0; i <= applicationPathComboBox.Items.Count - 1; i++)
                    {
                        values.Add(applicationPathComboBox.Items[i].ToString());

                    }

                    // If the current text is already in the list, it is moved to the front rather
                    // than duplicated. Matching is exact string equality.
                    if (values.Contains(name))
                    {
                        values.Remove(name);
                    }
                    else
                    {
                        // For example, a full list [E, D, C, B, A] with new text F drops A and
                        // becomes [F, E, D, C, B].
                        if (values.Count == CacheSize)
                        {
                            values.RemoveAt(values.Count - 1);
                        }
                    }
                    // An empty current text is also written, and LoadCache skips it when reading.
                    values.Insert(0, name);
                    // For example, the list [C, B, A] is written as A, B, C. LoadCache then
                    // inserts A, then B at the front, then C at the front, which gives [C, B, A]
                    // again.
                    for (int i = values.Count - 1; i >= 0; i--)
                    {
                        writer.WriteLine("EditNameValue.applicationPathComboBox.Text={0}", values[i]);
                    }

                    values.Clear();
                    // The same most-recent-first update is applied to the working-directory list.
                    name = workingDirectoryComboBox.Text.ToString();
                    for (int i = 0; i <= workingDirectoryComboBox.Items.Count - 1; i++)
                    {
                        values.Add(workingDirectoryComboBox.Items[i].ToString());

                    }

                    if (values.Contains(name))
                    {
                        values.Remove(name);
                    }
                    else
                    {
                        if (values.Count == CacheSize)
                        {
                            values.RemoveAt(values.Count - 1);
                        }
                    }
                    values.Insert(0, name);
                    for (int i = values.Count - 1; i >= 0; i--)
                    {
                        writer.WriteLine("EditNameValue.workingDirectoryComboBox.Text={0}", values[i]);
                    }

                    values.Clear();
                    // The same most-recent-first update is applied to the command-line list.
                    name = cmdLineArgComboBox.Text.ToString();
                    for (int i = 0; i <= cmdLineArgComboBox.Items.Count - 1; i++)
                    {
                        values.Add(cmdLineArgComboBox.Items[i].ToString());

                    }

                    if (values.Contains(name))
                    {
                        values.Remove(name);
                    }
                    else
                    {
                        if (values.Count == CacheSize)
                        {
                            values.RemoveAt(values.Count - 1);
                        }
                    }
                    values.Insert(0, name);
                    for (int i = values.Count - 1; i >= 0; i--)
                    {
                        writer.WriteLine("EditNameValue.cmdLineArgComboBox.Text={0}", values[i]);
                    }

                }
            }
            catch (System.Exception)
            {
                //Do Nothing
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Copies the chosen set into the controls. Assigning Text or Checked can fire the change
        /// handlers, which call UpdateDataChange, reveal the restore button and switch the captions
        /// to custom. The closing ChangeCaptions call and the Shown handler put the captions and
        /// the button back afterwards.
        /// </summary>
        void LoadUI(bool loadOriginal)
        {
            //load original/custom data
            ProfileSettingData pd = loadOriginal ? originalData : modifiedData;
            this.applicationPathComboBox.Text = pd.ApplicationPath;
            this.workingDirectoryComboBox.Text = pd.WorkingDirectory;
            this.cmdLineArgComboBox.Text = pd.CommandlineArgument;
            this.mergeEnvironmentCheckBox.Checked = pd.MergeEnvironment;

            ListViewItem item;
            string[] kpair;
            foreach (string kp in pd.EnvVariableList)
            {
                item = new ListViewItem();
                // The split is limited to two parts, so "PATH=C:\a=b" gives the name "PATH" and
                // the value "C:\a=b". An entry with no '=' yields one part and is skipped.
                kpair = kp.Split(new char[] { '=' }, 2);
                if (kpair.Length == 2)
                {
                    item.Text = kpair[0];
                    item.SubItems.Add(kpair[1]);
                    this.environmentVariableListView.Items.Add(item);
                }
            }

            ChangeCaptions(loadOriginal);
        }

        /// <summary>
        /// Every edit to a field or a variable goes through here. It reveals the restore button and
        /// sets the custom captions, and SaveProfilerSettingData later reads both of these.
        /// </summary>
        void UpdateDataChange()
        {
            this.restoreButton.Visible = true;
            ChangeCaptions(false); //switch to custom has data
        }

        #endregion Private Methods

        #region Event Handlers

        #region EnvironmentVariable ListView Events
        /// <summary>
        /// Clicking the current sort column again flips the direction. Clicking a different column
        /// records it and starts at Descending. The sorter is attached on the first click, so the
        /// list stays unsorted until then.
        /// </summary>
        private void EnvironmentVariableListView_OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.environmentVariableListView.ListViewItemSorter = listViewSorter;

            if (listViewSorter.LastSortedColumn == e.Column)
            {
                if (this.environmentVariableListView.Sorting == System.Windows.Forms.SortOrder.Ascending)
                    this.environmentVariableListView.Sorting = System.Windows.Forms.SortOrder.Descending;
                else
                    this.environmentVariableListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            }
            else
            {
                listViewSorter.LastSortedColumn = e.Column;
                this.environmentVariableListView.Sorting = System.Windows.Forms.SortOrder.Descending;
            }
            this.environmentVariableListView.Sort();
        }

        private void EnvironmentVariableListView_DoubleClick(object sender, EventArgs e)
        {
            ShowEditNameValue(false);
        }
        #endregion EnvironmentVariable ListView Events

        #region ApplicationPath and WorkingDirectory ComboBox Events
        /// <summary>
        /// Each dialog is created on first use and kept for the life of the form, so later opens
        /// reuse the same instance and its settings.
        /// </summary>
        OpenFileDialog openFileDlg = null;
        FolderBrowserDialog openFolderDlg = null;

        /// <summary>
        /// Limits the choice to .exe files by default, with an all-files option. Setting the combo
        /// box text on OK fires ApplicationPathComboBox_TextChanged. Errors from the dialog are
        /// ignored.
        /// </summary>
        private void SelectFile()
        {
            try
            {
                if (null == openFileDlg)
                {
                    //create it once
                    openFileDlg = new OpenFileDialog();
                    openFileDlg.Filter = "Executable Files (*.exe)|*.exe|" +
                                    "All files (*.*)|*.*";
                    openFileDlg.RestoreDirectory = true;
                }

                if (openFileDlg.ShowDialog() == DialogResult.OK)
                {
                    applicationPathComboBox.Text = openFileDlg.FileName.ToString();
                }
            }
            catch (System.Exception)
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Setting the text on OK fires WorkingDirectoryComboBox_TextChanged, which marks the data
        /// as changed.
        /// </summary>
        private void SelectDirectory()
        {
            try
            {
                if (null == openFolderDlg)
                {
                    //create it once
                    openFolderDlg = new FolderBrowserDialog();
                }

                if (openFolderDlg.ShowDialog() == DialogResult.OK)
                {
                    this.workingDirectoryComboBox.Text = openFolderDlg.SelectedPath.ToString();
                }
            }
            catch (System.Exception)
            {
                //Do Nothing
            }
        }

        private void ApplicationPathButton_Click(object sender, EventArgs e)
        {
            SelectFile();
            // This clears any earlier validation error, whether or not a file was chosen.
            this.errorProvider1.Clear();
        }

        private void WorkingDirectoryButton_Click(object sender, EventArgs e)
        {
            SelectDirectory();
            this.errorProvider1.Clear();
        }
        #endregion

        #region Profiler Settings Control Events
        private void ApplicationPathComboBox_TextChanged(Object sender, EventArgs e)
        {
            this.errorProvider1.Clear();
            UpdateDataChange();
        }

        private void WorkingDirectoryComboBox_TextChanged(Object sender, EventArgs e)
        {
            this.errorProvider1.Clear();
            UpdateDataChange();
        }

        /// <summary>
        /// The error provider is not cleared here directly, but UpdateDataChange reaches
        /// ChangeCaptions, which clears it.
        /// </summary>
        private void CmdLineArgComboBox_TextChanged(object sender, EventArgs e)
        {
            UpdateDataChange();
        }

        private void MergeEnvironmentCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDataChange();
        }
        #endregion ApplicationPath and WorkingDirectory ComboBox Events

        #region Other Control Events
        /// <summary>
        /// The caption tells this handler what is showing. A caption containing "Original" means
        /// custom settings are on screen, so it switches to originalData. Otherwise the original is
        /// on screen, and it switches to modifiedData if a saved entry exists, or reloads
        /// originalData if none does.
        /// </summary>
        private void RestoreButton_Click(object sender, EventArgs e)
        {
            // This local shadows the currentIsOriginal field, which is left unchanged.
            bool currentIsOriginal = (restoreButton.Text.Contains(ORIGINALSTR)) ? false : true;
            //switch to original
            ProfileSettingData pd = (currentIsOriginal  && customDataExist) ? modifiedData : originalData;
            this.applicationPathComboBox.Text = pd.ApplicationPath;
            this.workingDirectoryComboBox.Text = pd.WorkingDirectory;
            this.cmdLineArgComboBox.Text = pd.CommandlineArgument;
            this.mergeEnvironmentCheckBox.Checked = pd.MergeEnvironment;
            // The list is emptied before it is refilled, unlike in LoadUI, so switching back and
            // forth does not duplicate rows.
            this.environmentVariableListView.Items.Clear();

            ListViewItem item;
            string[] kpair;
            foreach (string kp in pd.EnvVariableList)
            {
                item = new ListViewItem();
                kpair = kp.Split(new char[] { '=' }, 2);
                if (kpair.Length == 2)
                {
                    item.Text = kpair[0];
                    item.SubItems.Add(kpair[1]);
                    this.environmentVariableListView.Items.Add(item);
                }
            }
            // For example, custom is shown and a saved entry exists: the local is false,
            // originalData is loaded, and ChangeCaptions(true) is called. With no saved entry it
            // is always ChangeCaptions(true), so edits made since the dialog opened are replaced
            // by the caller's settings.
            ChangeCaptions(!currentIsOriginal || !customDataExist );
            // With no saved entry, the button hides after restoring, and it shows again only on
            // the next edit.
            this.restoreButton.Visible = customDataExist;

        }


        /// <summary>
        /// Swaps one word in the restore button's caption. When the original is showing, "Original"
        /// becomes "Custom", so the button offers the custom set. When custom is showing, "Custom"
        /// becomes "Original". If the caption already holds the target word, the caption is left as
        /// it is. This relies on the caption containing one of the two words.
        /// </summary>
        private void ChangeCaptions(bool currentIsOriginal)
        {
            restoreButton.Text = restoreButton.Text.Replace(currentIsOriginal ? ORIGINALSTR : CUSTOMSTR, currentIsOriginal ? CUSTOMSTR : ORIGINALSTR);

            string fullCustomString = CUSTOMSETTINGFULLSTR;

            // The suffix is added only when a saved entry exists and its text fields and variables
            // equal the caller's.
            if (this.ModifiedIsOriginal())
            {
                //modified profile settings may be same as original profile settings
                fullCustomString = fullCustomString + SAMEASORIGINALSTR;
            }

            labelProfilesettingStatus.Text = currentIsOriginal ? ORIGINALSETTINGFULLSTR : fullCustomString;
            this.errorProvider1.Clear(); //clear the error (if set due to earlier error)
        }

        private void EnvironmentVariableListView_SizeChanged(object sender, EventArgs e)
        {
            // Makes the last column fill the width left by the first. For example, a 400-pixel
            // list with a 150-pixel first column gives a 250-pixel last column.
            this.environmentVariableListView.Columns[this.environmentVariableListView.Columns.Count - 1].Width =
                    this.environmentVariableListView.Width - this.environmentVariableListView.Columns[0].Width;
        }

        #endregion Other Control Events

        #region Dialog Main Button Events
        /// <summary>
        /// The OK button carries DialogResult.OK, so the form closes after this handler unless
        /// DialogResult is reset. Setting it to None keeps the dialog open after a failed
        /// validation. The dialog still closes with OK if the user declines the save prompt or the
        /// save fails.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (InputsAreValid())
            {
                SaveCache();
                SaveProfilerSettingData(); //if modified succeeded then update the file
            }
            else
            {
                DialogResult = DialogResult.None;
            }

        }
        #endregion Dialog Main Button Events




        #region ProfileSettingDataSave helper functions
        /// <summary>
        /// Sets the path of the project's profile settings data file
        /// </summary>
        private void UpdateProfSettingDataFile()
        {
            // For example, "C:\src\App\App.csproj" gives "C:\src\App\App.csproj.profsetdata.xml".
            // A blank name gives an empty path, so loading finds no file, and saving fails inside
            // its try block and shows the exception message.
            this.profileSettingDataFileXML = this.ProjFullName.Trim();
            if (!string.IsNullOrEmpty(this.profileSettingDataFileXML))
            {
                this.profileSettingDataFileXML += ProfileSettingDataFileExtn + ".xml";
            }
            else
            {
                //error .. project names are null.
                this.profileSettingDataFileXML = string.Empty;
            }
        }
        #endregion

        private void ProfileSetting_Shown(object sender, EventArgs e)
        {
            // Runs after the load-time change handlers have fired. It re-applies button visibility
            // and captions from the state LoadDialogData decided.
            this.restoreButton.Visible = customDataExist;
            ChangeCaptions(currentIsOriginal);
        }
        #endregion Event Handlers

        #region Environment List View button handlers
        private void NewButton_Click(object sender, EventArgs e)
        {
            ShowEditNameValue(true);
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            ShowEditNameValue(false);
        }

        /// <summary>
        /// Add mode opens an empty name/value dialog. Edit mode requires exactly one selected row
        /// and pre-fills the dialog from it. After OK, the returned name is looked up among the
        /// rows. A match has its value replaced, after confirmation in add mode. No match adds a
        /// row in add mode but changes nothing in edit mode.
        /// </summary>
        private void ShowEditNameValue(bool openInAddMode)
        {
            // This stays -1 unless a row was found or added, and it gates the scroll and change
            // marking at the end.
            int itemIndex = -1;//invalid index

            EditNameValue dlg = new EditNameValue();

            if (!openInAddMode)
            {


                // With nothing selected, the first row is selected for the user and the method
                // returns without opening the dialog, so a second click is needed.
                if (this.environmentVariableListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show("Select the item for edit", "APP Profiler");
                    if (this.environmentVariableListView.Items.Count > 0)
                        this.environmentVariableListView.Items[0].Selected = true;
                    return;
                }
                else if (this.environmentVariableListView.SelectedItems.Count > 1)
                {
                    MessageBox.Show("Select only 1 item for edit", "APP Profiler");
                    return;
                }
                //load the item 
                if (this.environmentVariableListView.SelectedItems.Count == 1)
                {
                    dlg.SetDataAndConfig(environmentVariableListView.SelectedItems[0].SubItems[0].Text,
                                   environmentVariableListView.SelectedItems[0].SubItems[1].Text, openInAddMode);
                }
            }



            DialogResult dr = dlg.ShowDialog();

            if (dr == DialogResult.OK)
            {
                string name;
                string value;
                dlg.GetNameValue(out name, out value);

                ListViewItem itemFound = null;

                if (this.environmentVariableListView.Items.Count > 0)
                {
                    // The search matches the name column's whole text (isPrefixSearch is false)
                    // and starts at row 0. It returns the first match.
                    itemFound = environmentVariableListView.FindItemWithText(name, false, 0, false);
                }

                if (null != itemFound)
                {
                    // An equal value needs no update. The row is still scrolled into view and
                    // marked as changed below.
                    if (itemFound.SubItems[1].Text != value)
                    {
                        DialogResult rslt = DialogResult.Yes;
                        if (openInAddMode)
                        {
                            //confirm the overwrite
                            string message;

                            message = "Envirnment Variable \"" + name + "\" already exists. Replace the existing value ";
                            message += "\"" + itemFound.SubItems[1].Text + "\""; 
                            message += " with new value ";
                            message += "\"" + value + "\"";
                            message += "?";

                            rslt = MessageBox.Show(message, "APP Profiler",
                                                   MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        }

                        // Edit mode overwrites without asking. Add mode overwrites only when the
                        // user answered Yes.
                        if (!openInAddMode || rslt == DialogResult.Yes)
                        {
                            //update the new value
                            itemFound.SubItems[1].Text = value;
                        }
                    }

                    itemIndex = this.environmentVariableListView.Items.IndexOf(itemFound);
                }
                else if (openInAddMode)
                {
                    //not found
                    //add to the end
                    ListViewItem item = new ListViewItem();
                    item.Text = name;
                    item.SubItems.Add(value);
                    this.environmentVariableListView.Items.Add(item);
                    itemIndex = this.environmentVariableListView.Items.IndexOf(item);
                }

                // Scrolls the touched row into view and records the change, which reveals the
                // restore button.
                if (-1 != itemIndex)
                {
                    this.environmentVariableListView.EnsureVisible(itemIndex);
                    this.UpdateDataChange();
                }

            }
            // The dialog is disposed here. The early returns above skip this line.
            dlg.Dispose();
        }

        /// <summary>
        /// Removes the single selected row and marks the data as changed. No selection selects the
        /// first row for the user, and more than one selection shows a message.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (this.environmentVariableListView.SelectedItems.Count == 1)
            {
                ListViewItem item = this.environmentVariableListView.SelectedItems[0];
                if (null != item)
                {
                    this.environmentVariableListView.Items.Remove(item);
                }
                this.UpdateDataChange();
            }
            else if (this.environmentVariableListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Select the item to delete", "APP Profiler");
                if (this.environmentVariableListView.Items.Count > 0)
                    this.environmentVariableListView.Items[0].Selected = true;
            }
            else if (this.environmentVariableListView.SelectedItems.Count > 1)
            {
                MessageBox.Show("Select only 1 item for delete", "APP Profiler");
            }
        }

        #endregion Environment List View button handlers
        /// <summary>
        /// checks the restore default input validation.
        /// </summary>
        /// <returns>if false the cancel close of the dialog by setting to dialog result to none</returns>
        private bool InputsAreValid()
        {
            // Checks, in order, that the application path is non-blank and exists as a file, then
            // that the working directory is non-blank and exists. The first failure puts an error
            // icon on the field, focuses its browse button and returns false. isValid is never
            // changed, so success returns true.
            bool isValid = true;

            if (string.IsNullOrEmpty(this.applicationPathComboBox.Text.ToString().Trim()))
            {
                DisplayMessageTip("Select the application to profile",
                                  this.applicationPathComboBox);

                this.applicationPathButton.Focus();

                return false;
            }
            else if (!File.Exists(this.applicationPathComboBox.Text.ToString().Trim()))
            {
                DisplayMessageTip("Application does not exist. Please enter a valid application name",
                                  this.applicationPathComboBox);
                this.applicationPathButton.Focus();
                return false;
            }


            // A blank working directory always fails. If the user answers Yes, the field is filled
            // with the application's folder, and pressing OK again validates it.
            if (string.IsNullOrEmpty(this.workingDirectoryComboBox.Text.ToString().Trim()))
            {
                DisplayMessageTip("Active project directory is not set.",
                                  this.workingDirectoryComboBox);

                string message = "Active project directory is not set.";
                message = message + Environment.NewLine + "Do you want to set it to the application's directory?";

                DialogResult rslt = MessageBox.Show(message,
                                                    "APP Profiler", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (DialogResult.Yes == rslt)
                {
                    // The directory comes from the untrimmed application path text.
                    this.workingDirectoryComboBox.Text = System.IO.Path.GetDirectoryName(
                                                        this.applicationPathComboBox.Text.ToString());
                }
                this.workingDirectoryButton.Focus();
                return false;
            }
            else if (!Directory.Exists(this.workingDirectoryComboBox.Text.ToString().Trim()))
            {
                DisplayMessageTip("Active project directory does not exist. Please enter a valid directory",
                                  this.workingDirectoryComboBox);
                this.workingDirectoryButton.Focus();
                return false;
            }

            return isValid;
        }






        /// <summary>
        /// Edit and Delete are enabled only when exactly one row is selected.
        /// </summary>
        private void ListView_SelectionChanged(object sender, EventArgs e)
        {
            if (this.environmentVariableListView.SelectedItems.Count == 1)
            {
                this.editButton.Enabled = true;
                this.deleteButton.Enabled = true;
            }
            else
            {
                this.editButton.Enabled = false;
                this.deleteButton.Enabled = false;
            }
        }



        /// <summary>
        /// Reads a root element whose ProfileSetting children carry ProjectFullName and
        /// PlatformConfig attributes. Each child holds ApplicationPath, ActiveProjectDirectory,
        /// CmdLineArg, MergeEnvironment, UseCustomSetting and EnvironmentVariables elements, with
        /// Variable elements that have a name attribute. The first exact match on both attributes
        /// fills modifiedData. Any exception, such as a malformed file or a missing element, clears
        /// the flags and returns false, and modifiedData may already be partly filled.
        /// </summary>
        private bool LoadProfilerSettingData(string projName, string platformConfig)
        {
            bool projPlatformConfigMatch = false;
            try
            {
                if (!File.Exists(this.profileSettingDataFileXML))
                {
                    //no saved setting to read.
                    this.UseCustomSetting = false;
                    customDataExist = false; //custom data not found
                    return projPlatformConfigMatch;
                }

                // read the setting from the data file
                XmlDocument profileSettingDoc = new XmlDocument();
                // A null resolver stops the loader from resolving external resources referenced by
                // the file.
                profileSettingDoc.XmlResolver = null;
                profileSettingDoc.Load(this.profileSettingDataFileXML);

                XmlElement root = profileSettingDoc.DocumentElement;

                // Elements are taken from the root's ChildNodes by position, using the count of
                // ProfileSetting descendants. This assumes those elements are the root's leading
                // child nodes, as the save code writes them.
                int numProfileSetting = root.GetElementsByTagName("ProfileSetting").Count;
                if (numProfileSetting > 0)
                {
                    for (int k = 0; k < numProfileSetting; k++)
                    {
                        XmlElement profileSettingElement = (XmlElement)root.ChildNodes[k];


                        string profileSettingProjName = profileSettingElement.Attributes[PROJFULLNAMESTR].Value;
                        string profileSettingPlatformConfig = profileSettingElement.Attributes[PLATFORMCONFIGSTR].Value;

                        if (projName == profileSettingProjName && platformConfig == profileSettingPlatformConfig)
                        {

                            this.modifiedData.ApplicationPath = profileSettingElement.GetElementsByTagName(APPPATHSTR)[0].InnerText;
                            this.modifiedData.WorkingDirectory = profileSettingElement.GetElementsByTagName(ACTPROJDIRSTR)[0].InnerText;
                            this.modifiedData.CommandlineArgument = profileSettingElement.GetElementsByTagName(CMDLINEARGSTR)[0].InnerText;
                            // Only the exact text "True", after trimming, gives true. Any other
                            // value gives false.
                            this.modifiedData.MergeEnvironment = (profileSettingElement.GetElementsByTagName(MERGEENVSTR)[0].InnerText.Trim() == "True") ? true : false;
                            this.UseCustomSetting = profileSettingElement.GetElementsByTagName(USECUSTOMSETSTR)[0].InnerText.Trim() == "True" ? true : false;


                            XmlElement envVarNode = (XmlElement)profileSettingElement.GetElementsByTagName(ENVVARSSTR)[0];
                            int numEnvVars = envVarNode.GetElementsByTagName(VARSTR).Count;
                            // Variable elements are taken by position from the
                            // EnvironmentVariables node's children in the same way, and appended
                            // as name=value to modifiedData's list without clearing it first.
                            for (int j = 0; j < numEnvVars; j++)
                            {
                                XmlElement varElement = (XmlElement)envVarNode.ChildNodes[j];

                                string varName = varElement.Attributes[NAMESTR].Value;

                                string varValue = varElement.InnerText;

                                string kpair = varName + "=" + varValue;
                                modifiedData.EnvVariableList.Add(kpair);
                            }

                            //analyze
                            customDataExist = true;
                            // A match always leaves all three flags true.
                            UseCustomSetting = true;
                            projPlatformConfigMatch = true;
                            
                            break; //found
                        }
                    } //end for
                }
            }
            catch (System.Exception )
            {
                projPlatformConfigMatch = false;
                customDataExist = false;
                UseCustomSetting = false;
            }
            return projPlatformConfigMatch;
        }


        /// <summary>
        /// Works out UseCustomSetting from the restore button. If it is hidden, nothing was edited
        /// and there is no saved entry. If its caption contains "Original", the custom set is on
        /// screen. For example, editing a field runs ChangeCaptions(false), turning "Custom" into
        /// "Original", so the save marks the setting as custom. It then skips the save when nothing
        /// changed, asks for confirmation where needed, and writes the entry.
        /// </summary>
        private bool SaveProfilerSettingData()
        {
            if (!restoreButton.Visible)
            {
                UseCustomSetting = false;
            }
            else if (restoreButton.Text.Contains(ORIGINALSTR))
            {
                UseCustomSetting = true; //custom shown and will be used
            }
            else
            {
                UseCustomSetting = false; //original shown and will be used
            }


            this.OriginalSelected = !UseCustomSetting;
 
            // ModifiedIsCurrent is false when there is no saved entry, so a first save always
            // continues past this point.
            if (ModifiedIsCurrent() == true)
            {
                //no need to save, setting are same
                return false;
            }

            string message = string.Empty;
            //if the modified is empty
            //if the saved setting is present
            if (!UseCustomSetting)
            {
                message = "This setting is unmodified (same as current Visual Studio setting).";
                message = message + Environment.NewLine + "Do you want to save it as a custom setting";

            }
            else if (SavedSettingExist)
            {
                message = "Do you want to save this setting as a custom setting";
            }

            if (!string.IsNullOrEmpty(message.Trim()))
            {
                // The replace warning is appended whenever a saved entry exists, whichever message
                // was chosen.
                if (SavedSettingExist)
                {
                    message = message + " and replace the existing saved setting";   
                }

                message = message + "?";
                DialogResult drslt = MessageBox.Show(message, "APP Profiler",
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (DialogResult.No == drslt)
                {
                    return false; // the message box says, "No"
                }
            }

            bool saved = false;
            //update the save

            string projName = this.ProjFullName.Trim();
            string pConfig = this.platformConfig;


            try
            {
                XmlDocument profileSettingDoc = new XmlDocument();
                profileSettingDoc.XmlResolver = null;

                if (File.Exists(this.profileSettingDataFileXML))
                {
                    profileSettingDoc.Load(this.profileSettingDataFileXML);

                    XmlElement root = profileSettingDoc.DocumentElement;

                    int numProfileSetting = root.GetElementsByTagName("ProfileSetting").Count;
                    if (numProfileSetting > 0)
                    {
                        for (int k = 0; k < numProfileSetting; k++)
                        {
                            XmlElement profileSettingElement = (XmlElement)root.ChildNodes[k];


                            string profileSettingProjName = profileSettingElement.Attributes[PROJFULLNAMESTR].Value;
                            string profileSettingPlatformConfig = profileSettingElement.Attributes[PLATFORMCONFIGSTR].Value;

                            // An existing entry is matched the same way as on load, using the
                            // trimmed project name and the exact platform string. Its contents are
                            // updated in place.
                            if (projName == profileSettingProjName && pConfig == profileSettingPlatformConfig)
                            {
                                //project found. Save the current settings to file

                                profileSettingElement.GetElementsByTagName(APPPATHSTR)[0].InnerText = 
                                                this.applicationPathComboBox.Text.Trim();

                                profileSettingElement.GetElementsByTagName(ACTPROJDIRSTR)[0].InnerText = 
                                                this.workingDirectoryComboBox.Text.Trim();

                                profileSettingElement.GetElementsByTagName(CMDLINEARGSTR)[0].InnerText = 
                                                this.cmdLineArgComboBox.Text.Trim();

                                profileSettingElement.GetElementsByTagName(MERGEENVSTR)[0].InnerText = 
                                                this.mergeEnvironmentCheckBox.Checked ? "True" : "False";

                                profileSettingElement.GetElementsByTagName(USECUSTOMSETSTR)[0].InnerText = this.UseCustomSetting ? "True" : "False";
                                

                                XmlNode profSetEnvVarNode = profileSettingElement.GetElementsByTagName(ENVVARSSTR)[0];

                                //clear the node
                                profSetEnvVarNode.RemoveAll();

                                //insert all custom variables

                                foreach (ListViewItem item in this.environmentVariableListView.Items)
                                {
                                    XmlNode varNode =
                                    profileSettingDoc.CreateNode(XmlNodeType.Element, VARSTR, null);
                                
                                    XmlAttribute nameAttrib = profileSettingDoc.CreateAttribute(NAMESTR);
                                    nameAttrib.Value = item.SubItems[0].Text.Trim();
                                    varNode.Attributes.Append(nameAttrib);
                                    varNode.InnerText = item.SubItems[1].Text.Trim();

                                    profSetEnvVarNode.AppendChild(varNode);
                                }

                                saved = true;

                                break; //found
                            }
                        } //end for
                    }
                }
                else
                {
                    //create new file
                    saved = false;
                    // With no file present, the code starts from an empty ProfileSettings root.
                    string basicConfigFileSnippet =
                    @"<?xml version='1.0' encoding='utf-8'?>
                     <ProfileSettings>
                     </ProfileSettings>";
                    profileSettingDoc = new XmlDocument();
                    profileSettingDoc.LoadXml(basicConfigFileSnippet);
                }


                // This path runs both for a new file and for an existing file with no matching
                // entry. It builds a full ProfileSetting element with the same structure the
                // loader expects.
                if (!saved)
                {
                    //update the new config to the end
                    XmlElement profileSettingElement = profileSettingDoc.CreateElement("ProfileSetting");


                    profileSettingElement.SetAttribute(PLATFORMCONFIGSTR, pConfig);
                    profileSettingElement.SetAttribute(PROJFULLNAMESTR,  this.ProjFullName.Trim());


                    XmlNode appPathNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, APPPATHSTR, null);
                    appPathNode.InnerText = this.applicationPathComboBox.Text.Trim();
                    profileSettingElement.AppendChild(appPathNode);

                    XmlNode workingDirNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, ACTPROJDIRSTR, null);
                    workingDirNode.InnerText = this.workingDirectoryComboBox.Text.Trim();
                    profileSettingElement.AppendChild(workingDirNode);

                    XmlNode cmdLineArgNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, CMDLINEARGSTR, null);
                    cmdLineArgNode.InnerText = this.cmdLineArgComboBox.Text.Trim();
                    profileSettingElement.AppendChild(cmdLineArgNode);

                    XmlNode mergeEnvNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, MERGEENVSTR, null);
                    mergeEnvNode.InnerText = this.mergeEnvironmentCheckBox.Checked ? "True" : "False";
                    profileSettingElement.AppendChild(mergeEnvNode);

                    XmlNode useCustomSettingNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, USECUSTOMSETSTR, null);
                    useCustomSettingNode.InnerText = this.UseCustomSetting? "True" : "False";
                    profileSettingElement.AppendChild(useCustomSettingNode);



                    XmlNode envVarsNode =
                                profileSettingDoc.CreateNode(XmlNodeType.Element, ENVVARSSTR, null);

                    foreach (ListViewItem item in this.environmentVariableListView.Items)
                    {
                        XmlNode varNode =
                        profileSettingDoc.CreateNode(XmlNodeType.Element, VARSTR, null);
                        
                        XmlAttribute nameAttrib = profileSettingDoc.CreateAttribute(NAMESTR);
                        nameAttrib.Value = item.SubItems[0].Text.Trim();
                        varNode.Attributes.Append(nameAttrib);

                        varNode.InnerText = item.SubItems[1].Text.Trim();
                        envVarsNode.AppendChild(varNode);
                    }
                    profileSettingElement.AppendChild(envVarsNode);
                    // The new entry is placed before all existing entries at the start of the
                    // root.
                    profileSettingDoc.DocumentElement.PrependChild(profileSettingElement);

                }

                // The whole document is written, replacing the file.
                profileSettingDoc.Save(this.profileSettingDataFileXML);
            }
            catch (System.Exception ex)
            {
                // Any failure while loading, editing or writing the XML is shown to the user as
                // the exception message.
                MessageBox.Show(ex.Message);
                saved = false;
            }
            return saved;
        }

        /// <summary>
        /// Check if the modified data is same as the original
        /// </summary>
        /// <returns>false, if modified is unknown or there is a mismatch, else returns true</returns>
        private bool ModifiedIsOriginal()
        {
            // Returns false when there is no saved entry. Otherwise it compares the caller's and
            // the saved settings. A null and an empty string count as equal, and non-empty strings
            // are compared after trimming. MergeEnvironment takes no part in the comparison.
            try
            {
                if (!SavedSettingExist) return false;

                bool sameAsOriginal = true;

                if (string.IsNullOrEmpty(originalData.ApplicationPath) !=
                    string.IsNullOrEmpty(modifiedData.ApplicationPath))
                    sameAsOriginal = false;
                else if (!string.IsNullOrEmpty(originalData.ApplicationPath) &&
                    (originalData.ApplicationPath.Trim() != modifiedData.ApplicationPath.Trim()))
                    sameAsOriginal = false;
                else if (string.IsNullOrEmpty(originalData.WorkingDirectory) !=
                    string.IsNullOrEmpty(modifiedData.WorkingDirectory))
                    sameAsOriginal = false;
                else if (!string.IsNullOrEmpty(originalData.WorkingDirectory) &&
                    (originalData.WorkingDirectory.Trim() != modifiedData.WorkingDirectory.Trim()))
                    sameAsOriginal = false;
                else if (string.IsNullOrEmpty(originalData.CommandlineArgument) !=
                    string.IsNullOrEmpty(modifiedData.CommandlineArgument))
                    sameAsOriginal = false;
                else if (!string.IsNullOrEmpty(originalData.CommandlineArgument) &&
                    (originalData.CommandlineArgument.Trim() != modifiedData.CommandlineArgument.Trim()))
                    sameAsOriginal = false;
                else if (modifiedData.EnvVariableList.Count != originalData.EnvVariableList.Count)
                    sameAsOriginal = false;
                //check environment variables
                else
                {
                    foreach (string pair in modifiedData.EnvVariableList)
                    {
                        if (-1 == originalData.EnvVariableList.IndexOf(pair))
                        {
                            sameAsOriginal = false;
                            break;
                        }
                    }
                }

                return sameAsOriginal;
            }
            catch (System.Exception)
            {
                //error accessing files
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no saved entry. Otherwise it compares the controls with the
        /// saved settings, using the same null-or-empty and trim rules as ModifiedIsOriginal. A
        /// true result makes the save a no-op. The merge checkbox is not compared.
        /// </summary>
        private bool ModifiedIsCurrent()
        {
            try
            {
                if (!SavedSettingExist) return false;

                bool sameAsExisting = true;

                if (string.IsNullOrEmpty(this.applicationPathComboBox.Text) !=
                    string.IsNullOrEmpty(modifiedData.ApplicationPath))
                    sameAsExisting = false;
                else if (!string.IsNullOrEmpty(modifiedData.ApplicationPath) &&
                    (this.applicationPathComboBox.Text.Trim() != modifiedData.ApplicationPath.Trim()))
                    sameAsExisting = false;

                else if (string.IsNullOrEmpty(this.workingDirectoryComboBox.Text) !=
                    string.IsNullOrEmpty(modifiedData.WorkingDirectory))
                    sameAsExisting = false;
                else if (!string.IsNullOrEmpty(this.workingDirectoryComboBox.Text) &&
                    (this.workingDirectoryComboBox.Text.Trim() != modifiedData.WorkingDirectory.Trim()))
                    sameAsExisting = false;
                else if (string.IsNullOrEmpty(this.cmdLineArgComboBox.Text) !=
                    string.IsNullOrEmpty(modifiedData.CommandlineArgument))
                    sameAsExisting = false;
                else if (!string.IsNullOrEmpty(this.cmdLineArgComboBox.Text) &&
                    (this.cmdLineArgComboBox.Text.Trim() != modifiedData.CommandlineArgument.Trim()))
                    sameAsExisting = false;

                // This check runs even after a string mismatch, but it can only clear the flag,
                // never set it again.
                if (modifiedData.EnvVariableList.Count != this.environmentVariableListView.Items.Count)
                    sameAsExisting = false;
                else
                {
                    string kpair;
                    foreach (ListViewItem item in this.environmentVariableListView.Items)
                    {
                        // Names and values are trimmed before the lookup, matching the trimmed
                        // form the save code writes.
                        kpair = item.SubItems[0].Text.Trim();
                        kpair += "=";
                        kpair += item.SubItems[1].Text.Trim();

                        if (-1 == modifiedData.EnvVariableList.IndexOf(kpair))
                        {
                            sameAsExisting = false;
                            break;
                        }
                    }
                }

                return sameAsExisting;

            }
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// The message appears as an error icon tooltip beside the field. The change handlers and
        /// ChangeCaptions clear it.
        /// </summary>
        private void DisplayMessageTip(string msg, Control field)
        {
            errorProvider1.SetError(field, msg);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The file and folder dialogs created on
            // demand are not added to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileSetting));
            this.restoreButton = new System.Windows.Forms.Button();
            this.okayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.envGroupBox = new System.Windows.Forms.GroupBox();
            this.newButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.mergeEnvironmentCheckBox = new System.Windows.Forms.CheckBox();
            this.environmentVariableListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.profilerSettingGroupBox = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmdLineArgComboBox = new System.Windows.Forms.ComboBox();
            this.workingDirectoryButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.workingDirectoryComboBox = new System.Windows.Forms.ComboBox();
            this.applicationPathButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.applicationPathComboBox = new System.Windows.Forms.ComboBox();
            this.labelProfilesettingStatus = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.envGroupBox.SuspendLayout();
            this.profilerSettingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // restoreButton
            // 
            resources.ApplyResources(this.restoreButton, "restoreButton");
            this.restoreButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.restoreButton.Name = "restoreButton";
            this.restoreButton.UseVisualStyleBackColor = true;
            this.restoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
            // 
            // okayButton
            // 
            resources.ApplyResources(this.okayButton, "okayButton");
            this.okayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okayButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.okayButton.Name = "okayButton";
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // envGroupBox
            // 
            resources.ApplyResources(this.envGroupBox, "envGroupBox");
            this.envGroupBox.Controls.Add(this.newButton);
            this.envGroupBox.Controls.Add(this.editButton);
            this.envGroupBox.Controls.Add(this.deleteButton);
            this.envGroupBox.Controls.Add(this.mergeEnvironmentCheckBox);
            this.envGroupBox.Controls.Add(this.environmentVariableListView);
            this.envGroupBox.Name = "envGroupBox";
            this.envGroupBox.TabStop = false;
            // 
            // newButton
            // 
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new System.EventHandler(this.NewButton_Click);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // mergeEnvironmentCheckBox
            // 
            resources.ApplyResources(this.mergeEnvironmentCheckBox, "mergeEnvironmentCheckBox");
            this.mergeEnvironmentCheckBox.Name = "mergeEnvironmentCheckBox";
            this.mergeEnvironmentCheckBox.UseVisualStyleBackColor = true;
            this.mergeEnvironmentCheckBox.CheckedChanged += new System.EventHandler(this.MergeEnvironmentCheckBox_CheckedChanged);
            // 
            // environmentVariableListView
            // 
            resources.ApplyResources(this.environmentVariableListView, "environmentVariableListView");
            this.environmentVariableListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.environmentVariableListView.FullRowSelect = true;
            this.environmentVariableListView.MultiSelect = false;
            this.environmentVariableListView.Name = "environmentVariableListView";
            this.environmentVariableListView.UseCompatibleStateImageBehavior = false;
            this.environmentVariableListView.View = System.Windows.Forms.View.Details;
            this.environmentVariableListView.SelectedIndexChanged += new System.EventHandler(this.ListView_SelectionChanged);
            this.environmentVariableListView.SizeChanged += new System.EventHandler(this.EnvironmentVariableListView_SizeChanged);
            this.environmentVariableListView.DoubleClick += new System.EventHandler(this.EnvironmentVariableListView_DoubleClick);
            this.environmentVariableListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.EnvironmentVariableListView_OnColumnClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // profilerSettingGroupBox
            // 
            resources.ApplyResources(this.profilerSettingGroupBox, "profilerSettingGroupBox");
            this.profilerSettingGroupBox.Controls.Add(this.label3);
            this.profilerSettingGroupBox.Controls.Add(this.cmdLineArgComboBox);
            this.profilerSettingGroupBox.Controls.Add(this.workingDirectoryButton);
            this.profilerSettingGroupBox.Controls.Add(this.label2);
            this.profilerSettingGroupBox.Controls.Add(this.workingDirectoryComboBox);
            this.profilerSettingGroupBox.Controls.Add(this.applicationPathButton);
            this.profilerSettingGroupBox.Controls.Add(this.label1);
            this.profilerSettingGroupBox.Controls.Add(this.applicationPathComboBox);
            this.profilerSettingGroupBox.Name = "profilerSettingGroupBox";
            this.profilerSettingGroupBox.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cmdLineArgComboBox
            // 
            resources.ApplyResources(this.cmdLineArgComboBox, "cmdLineArgComboBox");
            this.cmdLineArgComboBox.FormattingEnabled = true;
            this.cmdLineArgComboBox.Name = "cmdLineArgComboBox";
            this.cmdLineArgComboBox.TextChanged += new System.EventHandler(this.CmdLineArgComboBox_TextChanged);
            // 
            // workingDirectoryButton
            // 
            resources.ApplyResources(this.workingDirectoryButton, "workingDirectoryButton");
            this.workingDirectoryButton.Name = "workingDirectoryButton";
            this.workingDirectoryButton.UseVisualStyleBackColor = true;
            this.workingDirectoryButton.Click += new System.EventHandler(this.WorkingDirectoryButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // workingDirectoryComboBox
            // 
            resources.ApplyResources(this.workingDirectoryComboBox, "workingDirectoryComboBox");
            this.workingDirectoryComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.workingDirectoryComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.workingDirectoryComboBox.FormattingEnabled = true;
            this.workingDirectoryComboBox.Name = "workingDirectoryComboBox";
            this.workingDirectoryComboBox.TextChanged += new System.EventHandler(this.WorkingDirectoryComboBox_TextChanged);
            // 
            // applicationPathButton
            // 
            resources.ApplyResources(this.applicationPathButton, "applicationPathButton");
            this.applicationPathButton.Name = "applicationPathButton";
            this.applicationPathButton.UseVisualStyleBackColor = true;
            this.applicationPathButton.Click += new System.EventHandler(this.ApplicationPathButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // applicationPathComboBox
            // 
            resources.ApplyResources(this.applicationPathComboBox, "applicationPathComboBox");
            this.applicationPathComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.applicationPathComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
            this.applicationPathComboBox.FormattingEnabled = true;
            this.applicationPathComboBox.Name = "applicationPathComboBox";
            this.applicationPathComboBox.TextChanged += new System.EventHandler(this.ApplicationPathComboBox_TextChanged);
            // 
            // labelProfilesettingStatus
            // 
            resources.ApplyResources(this.labelProfilesettingStatus, "labelProfilesettingStatus");
            this.labelProfilesettingStatus.Name = "labelProfilesettingStatus";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            resources.ApplyResources(this.errorProvider1, "errorProvider1");
            // 
            // ProfileSetting
            // 
            this.AcceptButton = this.okayButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.labelProfilesettingStatus);
            this.Controls.Add(this.restoreButton);
            this.Controls.Add(this.okayButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.envGroupBox);
            this.Controls.Add(this.profilerSettingGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfileSetting";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ProfileSetting_Shown);
            this.envGroupBox.ResumeLayout(false);
            this.envGroupBox.PerformLayout();
            this.profilerSettingGroupBox.ResumeLayout(false);
            this.profilerSettingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
