/*
 * Builds a settings dialog that reads the current trace, counter, updater and general options from
 * the GlobalSettings and CounterManager singletons into its controls, lets the user edit them, and
 * writes them back when OK is pressed. The constructor builds three checkable trees once: hardware
 * counters (root, group, counter), trace rules (root, rule type, rule) and OpenCL APIs for
 * filtering (root, group, API). The Shown handler sets the check states and other controls from
 * the stored settings. OKButton_Click reads every control back, saves GlobalSettings, then saves
 * the counter captures through CounterManager. While shown, the form listens to the updater's
 * schedule event and drops that subscription on close; each manual update check adds a one-shot
 * UpdateEvent subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// The Options Dialog window (Counter and Trace option settings).
    /// </summary>
    public class OptionsWindow : Form
    {
        /**************************************************************************************
         * Constructor and initialization
         *************************************************************************************/
        /**
         * @brief Constructor
         */
        public OptionsWindow()
        {
            // All controls are created here, so this call must come before any line below that
            // sets ranges or fills the trees.
            InitializeComponent();

            //initialize the min and max values of controls (to avoid displaying 0,0 when window is first loaded)
            intervalUpDown.Minimum = GlobalSettings.APITraceOptions.MinTimeoutInterval;
            // NumericUpDown rejects a Value outside Minimum..Maximum, so these bounds must be in
            // place before OptionsWindow_Shown assigns the stored interval.
            intervalUpDown.Maximum = GlobalSettings.APITraceOptions.MaxTimeoutInterval;

            // API count min and max values
            maxAPIsUpDown.Minimum = 0;
            // This range, 0 to uint.MaxValue, is what lets OKButton_Click convert the value with
            // Convert.ToUInt32 without it falling outside the uint range.
            maxAPIsUpDown.Maximum = uint.MaxValue;

            // nodeMap and ruleMap are inverse lookups between rule tree nodes and rule objects;
            // InitializeRulesTreeView fills them, so they must exist before it runs.
            this.nodeMap = new Dictionary<TreeNode, GlobalSettings.CLAPIRule>();
            this.ruleMap = new Dictionary<GlobalSettings.CLAPIRule, TreeNode>();

            //initialize values of counter tree
            InitializeCounterTreeView();

            // Fills nodeMap and ruleMap, which LoadRulesSettings and SaveRulesSettings depend on
            // later.
            InitializeRulesTreeView();

            InitializeAPIFilterTreeView();

            // The help window opens the settings page topic when HelpButton_Click calls ShowHelp.
            helpWindow = new CHMHelp(this, "CLSettingsPage.html");

            // The icon is read from an embedded resource stream, so this name must match the
            // embedded resource's full manifest name.
            this.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.Configure.ico"));
        }
        /**
         * @brief ShowDetailDeletion flag    
         */
        bool showDetailDeletion = false;
        /**
         * @brief Backup ShowDetailDeletion value   
         */
        bool oldValueShowDetailDeletion = false;
        /**
         * @brief Image list for the tree controls.   
         */
        private ImageList treeControlImages = new ImageList();

        /**
         * @brief Help window
         */
        private CHMHelp helpWindow;

        /**
         * @brief Map from rule tree nodes to rules
         */
        private Dictionary<TreeNode, GlobalSettings.CLAPIRule> nodeMap;

        /**
         * @brief Map from rules to rule tree nodes
         */
        private Dictionary<GlobalSettings.CLAPIRule, TreeNode> ruleMap;

        /**
         * @brief SaveCaptureSettings 
         */
        private void SaveCaptureSettings()
        {
            // Walks the three levels built by InitializeCounterTreeView (root, group, counter) and
            // passes only the third-level counter nodes, keyed by node Name, with their check
            // state.
            foreach (TreeNode node in counterSelectionTreeView.Nodes)
            {
                foreach (TreeNode group in node.Nodes)
                {
                    foreach (TreeNode c in group.Nodes)
                    {
                        CounterManager.Instance.SetHWCounterCapture(c.Name, SelectableTreeView.IsNodeChecked(c));
                    }
                }
            }

            // Persists only after every counter's capture flag has been updated in the loop above.
            CounterManager.Instance.SaveToDefault();
        }

        /**
         * @brief SaveRulesSettings  
         */
        private void SaveRulesSettings(TreeNode node)
        {
            // Only rule leaves are keys in nodeMap, so the root and rule-type nodes are visited
            // without changing any rule.
            if (this.nodeMap.ContainsKey(node))
            {
                this.nodeMap[node].Enabled = SelectableTreeView.IsNodeChecked(node);
            }

            // Recurses into every child, so one call on the root reaches all rules whatever the
            // depth.
            foreach (TreeNode tn in node.Nodes)
            {
                SaveRulesSettings(tn);
            }
        }

        /**
         * @brief SaveAPIFilterSetting   
         */
        private void SaveAPIFilterSetting()
        {
            // With an empty tree the method returns before clearing, so the existing filter list
            // is left as it was.
            TreeNode filterList = treeView_APIFilter.Nodes.Count > 0 ? treeView_APIFilter.Nodes[0] : null;
            if (filterList == null)
                return;

            // reconfigure the filters
            GlobalSettings.Instance.TraceOptions.FilterManager.Clear();
            // The filter list is rebuilt from scratch: each unchecked API is added, so the filter
            // holds exactly the APIs the user turned off.
            foreach (TreeNode group in filterList.Nodes)
            {
                foreach (TreeNode api in group.Nodes)
                {
                    if (SelectableTreeView.IsNodeChecked(api) == false)
                    {
                        string apiName = api.Text;
                        CL_FUNC_TYPE apiType = CLAPIDefs.Instance.ToCLAPIType(apiName);
                        // Names that don't resolve to a known API type are skipped and never enter
                        // the filter.
                        if (apiType != CL_FUNC_TYPE.Unknown)
                        {
                            GlobalSettings.Instance.TraceOptions.FilterManager.AddAPI(apiType);
                        }
                    }
                }
            }
        }

        /**
         * @brief Load the Rules settings from global settings   
         */
        private void LoadRulesSettings()
        {
            // Each stored rule that has a node in ruleMap gets its node's check state from
            // rule.Enabled; a rule with no node is skipped.
            foreach (GlobalSettings.CLAPIRule rule in GlobalSettings.Instance.TraceOptions.Rules)
            {
                if (this.ruleMap.ContainsKey(rule))
                {
                    traceAPIRuleTV.SetCheckState(this.ruleMap[rule], rule.Enabled);
                }
            }
        }   

        /// <summary>
        /// load the API filter settings
        /// </summary>
        private void LoadAPIFilterSetting()
        {
            TreeNode filterList = treeView_APIFilter.Nodes.Count > 0 ? treeView_APIFilter.Nodes[0] : null;
            if (filterList == null)
                return;

            foreach (TreeNode group in filterList.Nodes)
            {
                foreach (TreeNode api in group.Nodes)
                {
                    string apiName = api.Text;
                    CL_FUNC_TYPE apiType = CLAPIDefs.Instance.ToCLAPIType(apiName);
                    if (apiType != CL_FUNC_TYPE.Unknown)
                    {
                        // The check state is the inverse of filter membership: an API in the
                        // filter list shows unchecked, any other shows checked.
                        treeView_APIFilter.SetCheckState(api,
                            !(GlobalSettings.Instance.TraceOptions.FilterManager.IsInFilterList(apiType)));
                    }
                }
            }

            // if summary page option is checked, disable the API filter selections
            if (this.traceSumRB.Checked)
            {
                // Applies for the loaded state the same rule TraceSumRB_CheckedChanged applies on
                // later changes: summary mode uses the rules tree instead of the API filter.
                treeView_APIFilter.Enabled = false;
            }
        }

        /**
         * @brief Create the list of all OpenCL API. These can be included or excluded by applying the filter.
         */
        private void InitializeAPIFilterTreeView()
        {
            // BeginUpdate suppresses redrawing until EndUpdate below, while all nodes are added.
            treeView_APIFilter.BeginUpdate();

            treeView_APIFilter.Nodes.Clear();
            TreeNode all = treeView_APIFilter.Nodes.Add("All");

            Dictionary<string, TreeNode> groupList = new Dictionary<string, TreeNode>();
            // groupList caches each group node by name, so each group is created once, in the
            // order its first API appears, and later APIs of that group are appended under it.
            foreach (string apiName in CLAPIDefs.OpenCLAPIString)
            {
                CL_FUNC_TYPE type = CLAPIDefs.Instance.ToCLAPIType(apiName);
                List<CLAPIGroup> apiGroups = CLAPIDefs.Instance.GetCLAPIGroup(type);

                // An API with no group gets no node, so it is never shown, never checked and never
                // added to the filter by SaveAPIFilterSetting.
                if (apiGroups.Count > 0)
                {
                    // Only the first group is used; an API listed in several groups appears once,
                    // under the first.
                    string groupName = apiGroups[0].ToString();
                    TreeNode node = null;
                    if (groupList.ContainsKey(groupName))
                    {
                        node = groupList[groupName];
                    }
                    else
                    {
                        node = treeView_APIFilter.AddNode(all, groupName);
                        groupList.Add(groupName, node);
                    }

                    treeView_APIFilter.AddNode(node, apiName);
                }
            }

            treeView_APIFilter.ExpandAll();
            treeView_APIFilter.EndUpdate();
        }    //InitializeAPIFilterTreeView

        private void InitializeCounterTreeView()
        {
            counterSelectionTreeView.BeginUpdate();
            this.counterSelectionTreeView.Nodes.Clear();
            // The single root node is the one LoadCaptureSettings and LoadCounterFile reset
            // through Nodes[0].
            TreeNode allCounters = counterSelectionTreeView.AddNode("All Counters");

            for (int i = 0; i < CounterManager.Instance.GetHWCounterGroupCount(); i++)
            {
                string groupName;
                // A group whose name can't be read is skipped along with all its counters.
                if (CounterManager.Instance.GetHWCounterGroupName(i, out groupName))
                {
                    TreeNode group = counterSelectionTreeView.AddNode(allCounters, groupName);

                    for (int j = 0; j < CounterManager.Instance.GetHWCounterCountInGroup(i); j++)
                    {
                        string strName;
                        if (CounterManager.Instance.GetHWCounterNameInGroup(i, j, out strName))
                        {
                            // The counter's description is passed to AddNode alongside its name.
                            string desc = CounterManager.Instance.GetCounterDesc(strName);

                            counterSelectionTreeView.AddNode(group, strName, desc);
                        }
                    }
                }
            }
            counterSelectionTreeView.EndUpdate();
        }

        /**
         * @brief Create all the rules that can be used to filter API calls in the API summary view.
         */
        private void InitializeRulesTreeView()
        {
            traceAPIRuleTV.BeginUpdate();

            traceAPIRuleTV.Nodes.Clear();
            // The maps are cleared together with the tree so no entry points at a node from an
            // earlier build.
            this.nodeMap.Clear();
            this.ruleMap.Clear();

            TreeNode allRules = traceAPIRuleTV.Nodes.Add("All Rules");

            // typeMap groups rules under one node per rule-type string, created when a type is
            // first met.
            Dictionary<string, TreeNode> typeMap = new Dictionary<string, TreeNode>();
            foreach (GlobalSettings.CLAPIRule rule in GlobalSettings.Instance.TraceOptions.Rules)
            {
                string type = GlobalSettings.CLAPIRule.GetRuleTypeString(rule.Type);
                TreeNode typeNode = null;
                TreeNode ruleNode = null;

                if (typeMap.ContainsKey(type))
                {
                    typeNode = typeMap[type];
                }
                else
                {
                    typeNode = traceAPIRuleTV.AddNode(allRules, type);
                    typeMap.Add(type, typeNode);
                }

                ruleNode = traceAPIRuleTV.AddNode(typeNode, rule.DisplayName, rule.Description);
                // Dictionary.Add throws on a duplicate key, so each rule may appear only once in
                // the Rules collection.
                this.nodeMap.Add(ruleNode, rule);
                this.ruleMap.Add(rule, ruleNode);
            }
            traceAPIRuleTV.ExpandAll();

            traceAPIRuleTV.EndUpdate();
        }

        /// <summary>
        /// Wired to the counter tree in InitializeComponent, so the count label is refreshed on
        /// every check change.
        /// </summary>
        void CounterSelectionTreeView_SelectionChangedEvent(TreeNode node)
        {
            UpdateLabel();
        }

        /**************************************************************************************
         * Handling the load/save capture settings
         *************************************************************************************/ 
        bool loadingCounters = false;

        private void LoadCaptureSettings()
        {
            // While loadingCounters is set, UpdateLabel does nothing, so the many check changes
            // below don't each redraw the label.
            loadingCounters = true;

            try
            {
                // Resets the root to unchecked before applying each counter's own stored capture
                // state.
                counterSelectionTreeView.SetCheckState(counterSelectionTreeView.Nodes[0], false);

                // Counters are indexed flat across all groups here; each index is mapped to a node
                // by its name.
                for (int i = 0; i < CounterManager.Instance.GetHWCounterCount(); i++)
                {
                    bool captured = false;
                    string strName;

                    if (CounterManager.Instance.GetHWCounterCapture(i, out captured) &&
                        CounterManager.Instance.GetHWCounterName(i, out strName))
                    {
                        TreeNode node = counterSelectionTreeView.GetNodeByName(strName);

                        // A counter whose name has no node in the tree is skipped.
                        if (node != null)
                        {
                            counterSelectionTreeView.SetCheckState(node, captured);
                        }
                    }
                }
            }
            finally
            {
                // The finally block clears the flag and refreshes the label once, even if a
                // CounterManager call throws.
                loadingCounters = false;

                UpdateLabel();
            }
        }

        private void UpdateLabel()
        {
            if (!loadingCounters)
            {
                // Turns the label red when more counters are checked than
                // CounterManager.MAXSELECTEDCOUNTERS allows, and back to black otherwise.
                if (counterSelectionTreeView.NumSelected > CounterManager.MAXSELECTEDCOUNTERS)
                {
                    counterSelectionLabel.ForeColor = Color.Red;
                }
                else
                {
                    counterSelectionLabel.ForeColor = Color.Black;
                }

                // Picks singular or plural: 1 gives "1 Selected Counter", while 0 gives "0
                // Selected Counters" and 3 gives "3 Selected Counters".
                if (counterSelectionTreeView.NumSelected == 1)
                {
                    counterSelectionLabel.Text = "1 Selected Counter";
                }
                else
                {
                    counterSelectionLabel.Text = $"{counterSelectionTreeView.NumSelected} Selected Counters";
                }
                
                // Internal builds also show the limit in the label.
                if (Util.IsInternalBuild())
                {
                    counterSelectionLabel.Text += $" (max allowed is {CounterManager.MAXSELECTEDCOUNTERS})";
                }
            }
        }

        private bool LoadCounterFile(string strCounterFile)
        {
            try
            {
                using (TextReader reader = new StreamReader(strCounterFile))
                {
                    // The selection is cleared first, so afterwards only counters listed in the
                    // file are checked.
                    counterSelectionTreeView.SetCheckState(counterSelectionTreeView.Nodes[0], false);

                    // Peek returns -1 at end of stream, which ends the loop.
                    while (reader.Peek() >= 0)
                    {
                        string strCounter = reader.ReadLine();

                        // Blank lines are skipped and names are trimmed, so a file with lines "A",
                        // "" and " B " checks A and B; names not in the tree are ignored.
                        if(!string.IsNullOrEmpty(strCounter))
                        {
                            TreeNode counterNode = counterSelectionTreeView.GetNodeByName(strCounter.Trim());
                        
                            if (counterNode != null)
                            {
                                counterSelectionTreeView.SetCheckState(counterNode, true);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                // Any exception, such as a missing file or a read error, is reported and false
                // returned; the tree may already have been cleared or partly checked.
                Console.Error.WriteLine(exc.StackTrace);
                MessageBox.Show(string.Format("Unable to load the counter selection: {0}", exc.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        private bool SaveCounterFile(string strCounterFile)
        {
            TextWriter writer;
            try
            {
                using (writer = new StreamWriter(strCounterFile))
                {
                    // Writes the Text of each checked counter node, one per line, the format
                    // LoadCounterFile reads back.
                    foreach (TreeNode node in counterSelectionTreeView.Nodes)
                    {
                        foreach (TreeNode group in node.Nodes)
                        {
                            foreach (TreeNode counter in group.Nodes)
                            {
                                 if (SelectableTreeView.IsNodeChecked(counter))
                                 {
                                     writer.WriteLine(counter.Text);
                                 }
                             }
                        }
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                // Write failures are reported in a message box and give false.
                Console.Error.WriteLine(exc.StackTrace);
                MessageBox.Show(string.Format("Unable to save the counter selection: {0}", exc.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Save the settings on OK button
        /// </summary>
        private void OKButton_Click(object sender, System.EventArgs e)
        {
            // Rules are saved by recursing from the root node, if the tree has one.
            TreeNode rootNode = this.traceAPIRuleTV.Nodes.Count > 0 ? this.traceAPIRuleTV.Nodes[0] : null;
            if (rootNode != null)
                this.SaveRulesSettings(rootNode);

            // The filter list is rebuilt from the API tree's check states.
            this.SaveAPIFilterSetting();

            // Only two modes are stored: TimeOut when that radio button is checked, Normal in
            // every other case.
            GlobalSettings.Instance.TraceOptions.Mode = traceModeTimeoutRadioButton.Checked ? GlobalSettings.APITraceOptions.APITraceMode.TimeOut : GlobalSettings.APITraceOptions.APITraceMode.Normal;

            GlobalSettings.Instance.TraceOptions.TimeoutInterval = Convert.ToUInt32(this.intervalUpDown.Value);

            // The bounds set in the constructor keep this decimal inside the uint range.
            GlobalSettings.Instance.TraceOptions.MaxAPICalls = Convert.ToUInt32(this.maxAPIsUpDown.Value);

            GlobalSettings.Instance.TraceOptions.QueryRetStat = this.traceQueryRetCB.Checked;

            GlobalSettings.Instance.TraceOptions.GenerateSymInfo = this.traceStackCB.Checked;

            GlobalSettings.Instance.TraceOptions.CollapseClGetEventInfo = this.traceCollapseGetEventInfo.Checked;

            GlobalSettings.Instance.TraceOptions.UseVisualEffects = this.useVisualEffectsCB.Checked;

            GlobalSettings.Instance.TraceOptions.PivotMouseTracking = this.pivotMouseTrackingCB.Checked;

            GlobalSettings.Instance.TraceOptions.GenerateSummaryPage = this.traceSumRB.Checked;

            GlobalSettings.Instance.Updater.EnableCheck = this.autoUpdateCB.Checked;

            // Maps the frequency radio buttons to days: every startup 0, 7 days 7, 30 days 30, and
            // once a day or none checked 1; OptionsWindow_Shown and RefreshUpdateLabels use the
            // same mapping.
            int scheduleDay = 1;
            if (this.everyStartupRadioButton.Checked)
            {
                scheduleDay = 0;
            }
            else if (this.every7DaysRadioButton.Checked)
            {
                scheduleDay = 7;
            }
            else if (this.every30DaysRadioButton.Checked)
            {
                scheduleDay = 30;
            }

            GlobalSettings.Instance.Updater.NextCheckScheduleInDay = scheduleDay;

            //Default setting is to prompting before deleting the session files (unless deleted in sequence)
            GlobalSettings.Instance.GeneralOpt.DelOption = GlobalSettings.GeneralOptions.DeleteSessionFileOption.Ask;
            // DelOption starts as Ask, and is changed only when Always or Never is checked.
            if (alwaysDelSessionRadioButton.Checked)
            {
                GlobalSettings.Instance.GeneralOpt.DelOption = GlobalSettings.GeneralOptions.DeleteSessionFileOption.Always;
            }
            else if (neverDelSessionRadioButton.Checked)
            {
                GlobalSettings.Instance.GeneralOpt.DelOption = GlobalSettings.GeneralOptions.DeleteSessionFileOption.Never;
            }
            GlobalSettings.Instance.GeneralOpt.ShowDetailDeletion = showDetailDeletionCB.Checked;

            GlobalSettings.Instance.GeneralOpt.ShowProfileSetting = showProfileSettingCheckBox.Checked;

            GlobalSettings.Instance.GeneralOpt.GenerateOccupancy = generateOccupancyCheckBox.Checked;

            // GlobalSettings is saved before the counter captures, which CounterManager saves on
            // its own.
            GlobalSettings.Instance.Save();

            SaveCaptureSettings();
        }

        /// <summary>
        /// open help on click of help button
        /// </summary>
        private void HelpButton_Click(object sender, System.EventArgs e)
        {
            helpWindow.ShowHelp();
        }

        /// <summary>
        /// Load the counter selection when Load button is pressed
        /// </summary>
        private void LoadSelectionButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Limits the dialog to counter selection files with the .csl extension.
            dlg.Filter = "Counter Selection File (*.csl)|*.csl";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (dlg.CheckFileExists)
                {
                    LoadCounterFile(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Save the counter selection when Save button is pressed
        /// </summary>
        private void SaveSelectionButton_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Counter Selection Files (*.csl)|*.csl";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Errors are shown inside SaveCounterFile, so its result is not needed here.
                SaveCounterFile(dlg.FileName);
            }
        }

        /// <summary>
        /// Refresh the window controls when the form is shown
        /// </summary>
        private void OptionsWindow_Shown(object sender, System.EventArgs e)
        {
            // Fills every control from the stored settings when the Shown event fires, using the
            // trees the constructor built.
            updateStatusLabel.Text = string.Empty;

            //Load Trace Option settings

            //Trace mode setting
            traceModeNormalRadioButton.Checked = GlobalSettings.Instance.TraceOptions.Mode == GlobalSettings.APITraceOptions.APITraceMode.Normal;
            // Both buttons are set from the stored mode, so a mode that is neither Normal nor
            // TimeOut leaves both unchecked.
            traceModeTimeoutRadioButton.Checked = GlobalSettings.Instance.TraceOptions.Mode == GlobalSettings.APITraceOptions.APITraceMode.TimeOut;

            //Timeout interval setting
            intervalUpDown.Value = GlobalSettings.Instance.TraceOptions.TimeoutInterval;

            // Max APIs setting
            maxAPIsUpDown.Value = GlobalSettings.Instance.TraceOptions.MaxAPICalls;

            //Query Return setting
            traceQueryRetCB.Checked = GlobalSettings.Instance.TraceOptions.QueryRetStat;

            //collapse cl Get Event Info
            traceCollapseGetEventInfo.Checked = GlobalSettings.Instance.TraceOptions.CollapseClGetEventInfo;

            //Use visual effect
            useVisualEffectsCB.Checked = GlobalSettings.Instance.TraceOptions.UseVisualEffects;

            //Pivot with mouse
            pivotMouseTrackingCB.Checked = GlobalSettings.Instance.TraceOptions.PivotMouseTracking;

            //Summary setting
            traceSumRB.Checked = GlobalSettings.Instance.TraceOptions.GenerateSummaryPage;
            // Keeps the summary and API filter modes mutually exclusive.
            this.apiFilterRB.Checked = !this.traceSumRB.Checked;
        
            //Generate symbol info
            traceStackCB.Checked = GlobalSettings.Instance.TraceOptions.GenerateSymInfo;

            
            //Load update settings
            autoUpdateCB.Checked = GlobalSettings.Instance.Updater.EnableCheck;

            // Reverses the day mapping used in OKButton_Click; any value other than 0, 7 or 30
            // selects once a day, which OK then saves back as 1.
            switch (GlobalSettings.Instance.Updater.NextCheckScheduleInDay)
            {
                case 0:
                    everyStartupRadioButton.Checked = true;
                    break;
                case 7:
                    every7DaysRadioButton.Checked = true;
                    break;
                case 30:
                    every30DaysRadioButton.Checked = true;
                    break;
                default:
                    onceADayRadioButton.Checked = true;
                    break;
            }

            // Each radio change above also triggers FrequencyRadioButton_CheckedChanged, but this
            // call refreshes the labels even when no button changed.
            RefreshUpdateLabels();

            // Sets the enabled states for the loaded values, since the CheckedChanged handlers run
            // only on an actual change.
            traceAPIRuleTV.Enabled = this.traceSumRB.Checked;
            rulesLabel.Enabled = this.traceSumRB.Checked;
            frequencyGroupBox.Enabled = autoUpdateCB.Checked;

            //load counter selection settings
            LoadCaptureSettings();

            // load rules settings
            LoadRulesSettings();

            // load API filter settings
            LoadAPIFilterSetting();

            // load general settings
            //Default setting is to prompting before deleting the session files (unless deleted in sequence)
            switch (GlobalSettings.Instance.GeneralOpt.DelOption)
            {
                // The delete-option radio buttons are set before the detail checkbox below, so
                // their CheckedChanged handlers have already run when the checkbox value is
                // assigned.
                case GlobalSettings.GeneralOptions.DeleteSessionFileOption.Always:
                    alwaysDelSessionRadioButton.Checked = true;
                    break;
                case GlobalSettings.GeneralOptions.DeleteSessionFileOption.Never:
                    neverDelSessionRadioButton.Checked = true;
                    break;
                default:
                    promptDelSessionRadioButton.Checked = true;
                    break;
            }
            showDetailDeletionCB.Checked = GlobalSettings.Instance.GeneralOpt.ShowDetailDeletion;

            showProfileSettingCheckBox.Checked = GlobalSettings.Instance.GeneralOpt.ShowProfileSetting;

            generateOccupancyCheckBox.Checked = GlobalSettings.Instance.GeneralOpt.GenerateOccupancy;
            
            updateStatusLabel.Text = string.Empty;

            // Internal builds expand only the root of the counter tree; other builds expand all
            // groups.
            if(Util.IsInternalBuild())
            {
                counterSelectionTreeView.Nodes[0].Expand();
            }
            else
            {
                counterSelectionTreeView.ExpandAll();
            }
            traceAPIRuleTV.ExpandAll();
            this.treeView_APIFilter.ExpandAll();
            
            //Show first nodes in tree view
            if (traceAPIRuleTV.Nodes.Count > 0)
            {
                traceAPIRuleTV.Nodes[0].EnsureVisible();
            }
            if (this.treeView_APIFilter.Nodes.Count > 0)
            {
                this.treeView_APIFilter.Nodes[0].EnsureVisible();
            }
            if (counterSelectionTreeView.Nodes.Count > 0)
            {
                counterSelectionTreeView.Nodes[0].EnsureVisible();
            }
       
            // Syncs the interval control with the loaded trace mode.
            UpdateIntervalUI();

            // Subscribes to schedule changes made elsewhere; OptionsWindow_FormClosed removes this
            // handler.
            GlobalSettings.Instance.Updater.ScheduleChangedEvent += new EventHandler(Updater_ScheduleChangedEvent);
        }// OptionsWindow_Shown

        /// <summary>
        /// Summary mode enables the rule tree and its label and disables the API filter tree; the
        /// filter mode does the opposite.
        /// </summary>
        private void TraceSumRB_CheckedChanged(object sender, EventArgs e)
        {
            traceAPIRuleTV.Enabled = this.traceSumRB.Checked;
            rulesLabel.Enabled = this.traceSumRB.Checked;
            this.treeView_APIFilter.Enabled = !this.traceSumRB.Checked;
        }

        private void RefreshUpdateLabels()
        {
            // Uses the same radio-to-day mapping as OKButton_Click, so the labels preview the
            // unsaved choice.
            int scheduleDay = 1;
            if (this.everyStartupRadioButton.Checked)
            {
                scheduleDay = 0;
            }
            else if (this.every7DaysRadioButton.Checked)
            {
                scheduleDay = 7;
            }
            else if (this.every30DaysRadioButton.Checked)
            {
                scheduleDay = 30;
            }

            DateTime lastCheckDate = GlobalSettings.Instance.Updater.LastCheckDate;
            // DateTime.MinValue means no check has run yet: the label says "Never" and today
            // becomes the base for the next date.
            if (lastCheckDate == DateTime.MinValue)
            {
                lastUpdateLabel.Text = "Never";
                lastCheckDate = DateTime.Today;
            }
            else
            {
                lastUpdateLabel.Text = lastCheckDate.ToShortDateString();
            }

            if (this.autoUpdateCB.Checked)
            {
                if (scheduleDay == 0)
                {
                    nextUpdateLabel.Text = "Next startup";
                }
                else
                {
                    // The next date is the last check plus the schedule: a 7-day schedule last
                    // checked 10 days ago falls before today and shows "Next startup", while one
                    // checked yesterday shows a date six days ahead.
                    DateTime nextUpdateDate = lastCheckDate.AddDays(scheduleDay);
                    if (nextUpdateDate.Date <= DateTime.Today)
                    {
                        nextUpdateLabel.Text = "Next startup";
                    }
                    else
                    {
                        nextUpdateLabel.Text = nextUpdateDate.ToShortDateString();
                    }
                }
            }
            else
            {
                nextUpdateLabel.Text = "Never";
            }

            int build = GlobalSettings.Instance.Updater.SkippedBuild;
            // A skipped build is shown only when its number is positive and SkipThisBuild is set.
            if (build > 0 && GlobalSettings.Instance.Updater.SkipThisBuild)
            {
                skippedBuildLabel.Text = string.Format("You have chosen to skip build {0}", build);
            }
            else
            {
                skippedBuildLabel.Text = string.Empty;
            }
        }

        private void UpdateEvent(bool updateNeeded, AMDUpdater amdUpdater)
        {
            // Unsubscribes at once, so each ForceCheckUpdate call is handled by one UpdateEvent
            // call.
            GlobalSettings.Instance.Updater.UpdateEvent -= this.UpdateEvent;

            // If the event comes from another thread, the call is posted to the label's UI thread
            // and handled there; the repeated unsubscribe in that call removes nothing.
            if (updateStatusLabel.InvokeRequired)
            {
                updateStatusLabel.BeginInvoke(new MethodInvoker(() => { this.UpdateEvent(updateNeeded, amdUpdater); }));
                return;
            }

            if (updateNeeded)
            {
                updateStatusLabel.Text = "An update is available. Please check the notification in the system tray";
            }
            else
            {
                updateStatusLabel.Text = "No update is available at this time";
            }

            RefreshUpdateLabels();
        }

        private void Updater_ScheduleChangedEvent(object sender, EventArgs e)
        {
            // Applies a schedule changed elsewhere, using the same day mapping as
            // OptionsWindow_Shown.
            switch (GlobalSettings.Instance.Updater.NextCheckScheduleInDay)
            {
                case 0:
                    everyStartupRadioButton.Checked = true;
                    break;
                case 7:
                    every7DaysRadioButton.Checked = true;
                    break;
                case 30:
                    every30DaysRadioButton.Checked = true;
                    break;
                default:
                    onceADayRadioButton.Checked = true;
                    break;
            }

            RefreshUpdateLabels();
        }

        private void CheckForUpdatesButton_Click(object sender, EventArgs e)
        {
            // Subscribes before starting the check, so a result raised during ForceCheckUpdate is
            // still handled.
            GlobalSettings.Instance.Updater.UpdateEvent += this.UpdateEvent;

            GlobalSettings.Instance.Updater.ForceCheckUpdate();
        }

        private void UpdateIntervalUI()
        {
            // The interval only applies in timeout mode, so it and its label are enabled only
            // then.
            this.intervalUpDown.Enabled = traceModeTimeoutRadioButton.Checked;
            this.intervalLabel.Enabled = traceModeTimeoutRadioButton.Checked;
        }

        private void TraceModeTimeoutRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both trace mode radio buttons are wired to this handler.
            UpdateIntervalUI();
        }

        private void FrequencyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RefreshUpdateLabels();
        }

        private void AutoUpdateCB_CheckedChanged(object sender, EventArgs e)
        {
            // The frequency choices only matter when automatic checks are on.
            frequencyGroupBox.Enabled = autoUpdateCB.Checked;

            RefreshUpdateLabels();
        }

        private void OptionsWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Removes the handler added in OptionsWindow_Shown, so the singleton updater no longer
            // calls into this form.
            GlobalSettings.Instance.Updater.ScheduleChangedEvent -= this.Updater_ScheduleChangedEvent;
        }

        private void PromptDelSessionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Re-enables the detail checkbox and restores the value saved when Never was chosen;
            // the Enabled test means moving between Prompt and Always changes nothing.
            if (promptDelSessionRadioButton.Checked & showDetailDeletionCB.Enabled == false)
            {

                showDetailDeletionCB.Enabled = true;
                showDetailDeletionCB.Checked = oldValueShowDetailDeletion;
            }
        }

        private void ShowDetailDeletionCB_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the showDetailDeletion field in step with the checkbox.
            showDetailDeletion = showDetailDeletionCB.Checked;
        }

        private void NeverDelSessionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (neverDelSessionRadioButton.Checked)
            {
                // The current value is saved before the checkbox is forced off and disabled, so
                // Prompt or Always can restore it.
                oldValueShowDetailDeletion = showDetailDeletionCB.Checked;
                showDetailDeletionCB.Enabled = false;
                showDetailDeletionCB.Checked = false;
            }

        }

        private void AlwaysDelSessionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Same restore as for Prompt: only when coming from Never, which disabled the
            // checkbox.
            if (alwaysDelSessionRadioButton.Checked & showDetailDeletionCB.Enabled == false)
            {

                showDetailDeletionCB.Enabled = true;
                showDetailDeletionCB.Checked = oldValueShowDetailDeletion;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose only hides the window and does not call base.Dispose, so the form and its
            // controls stay alive.
            this.Hide();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates all controls, nests them in panels, group boxes and tab pages, applies layout
        /// and text from the form's resources, and wires the event handlers used above; the Minimum
        /// and Maximum values set here for both NumericUpDown controls are replaced in the
        /// constructor right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsWindow));
            this.mainTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.counterSelectionGroupBox = new System.Windows.Forms.GroupBox();
            this.counterSelectionTreeView = new SelectableTreeView();
            this.counterSelectionLabel = new System.Windows.Forms.Label();
            this.counterButtonPanel = new System.Windows.Forms.Panel();
            this.loadSelectionButton = new System.Windows.Forms.Button();
            this.saveSelectionButton = new System.Windows.Forms.Button();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.okayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.tabCtrl = new System.Windows.Forms.TabControl();
            this.generalPage = new System.Windows.Forms.TabPage();
            this.generalGroupBox = new System.Windows.Forms.GroupBox();
            this.generateOccupancyCheckBox = new System.Windows.Forms.CheckBox();
            this.showProfileSettingCheckBox = new System.Windows.Forms.CheckBox();
            this.deleteSessionGroupBox = new System.Windows.Forms.GroupBox();
            this.showDetailDeletionCB = new System.Windows.Forms.CheckBox();
            this.promptDelSessionRadioButton = new System.Windows.Forms.RadioButton();
            this.neverDelSessionRadioButton = new System.Windows.Forms.RadioButton();
            this.alwaysDelSessionRadioButton = new System.Windows.Forms.RadioButton();
            this.counterPage = new System.Windows.Forms.TabPage();
            this.tracePage = new System.Windows.Forms.TabPage();
            this.tabControl_traceOption = new System.Windows.Forms.TabControl();
            this.tabPage_traceOption = new System.Windows.Forms.TabPage();
            this.traceOptionsGroup = new System.Windows.Forms.GroupBox();
            this.traceTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.traceAPIRuleTV = new SelectableTreeView();
            this.rulesLabel = new System.Windows.Forms.Label();
            this.traceSumRB = new System.Windows.Forms.RadioButton();
            this.traceStackCB = new System.Windows.Forms.CheckBox();
            this.traceCollapseGetEventInfo = new System.Windows.Forms.CheckBox();
            this.traceQueryRetCB = new System.Windows.Forms.CheckBox();
            this.treeView_APIFilter = new SelectableTreeView();
            this.apiFilterRB = new System.Windows.Forms.RadioButton();
            this.maxAPIsPanel = new System.Windows.Forms.Panel();
            this.maxAPIsUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxAPIsLabel = new System.Windows.Forms.Label();
            this.tabPage_outputDisplayOptions = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.displayOptionsGroup = new System.Windows.Forms.GroupBox();
            this.pivotMouseTrackingCB = new System.Windows.Forms.CheckBox();
            this.useVisualEffectsCB = new System.Windows.Forms.CheckBox();
            this.outputOptionsGroup = new System.Windows.Forms.GroupBox();
            this.intervalUpDown = new System.Windows.Forms.NumericUpDown();
            this.intervalLabel = new System.Windows.Forms.Label();
            this.traceModeTimeoutRadioButton = new System.Windows.Forms.RadioButton();
            this.traceModeNormalRadioButton = new System.Windows.Forms.RadioButton();
            this.updaterPage = new System.Windows.Forms.TabPage();
            this.updateGroupBox = new System.Windows.Forms.GroupBox();
            this.skippedBuildLabel = new System.Windows.Forms.Label();
            this.nextUpdateLabel = new System.Windows.Forms.Label();
            this.lastUpdateLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.frequencyGroupBox = new System.Windows.Forms.GroupBox();
            this.every30DaysRadioButton = new System.Windows.Forms.RadioButton();
            this.every7DaysRadioButton = new System.Windows.Forms.RadioButton();
            this.onceADayRadioButton = new System.Windows.Forms.RadioButton();
            this.everyStartupRadioButton = new System.Windows.Forms.RadioButton();
            this.updateStatusLabel = new System.Windows.Forms.Label();
            this.checkForUpdatesButton = new System.Windows.Forms.Button();
            this.autoUpdateCB = new System.Windows.Forms.CheckBox();
            this.groupBox_apiFilter = new System.Windows.Forms.GroupBox();
            this.mainTablePanel.SuspendLayout();
            this.counterSelectionGroupBox.SuspendLayout();
            this.counterButtonPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.tabCtrl.SuspendLayout();
            this.generalPage.SuspendLayout();
            this.generalGroupBox.SuspendLayout();
            this.deleteSessionGroupBox.SuspendLayout();
            this.counterPage.SuspendLayout();
            this.tracePage.SuspendLayout();
            this.tabControl_traceOption.SuspendLayout();
            this.tabPage_traceOption.SuspendLayout();
            this.traceOptionsGroup.SuspendLayout();
            this.traceTablePanel.SuspendLayout();
            this.maxAPIsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxAPIsUpDown)).BeginInit();
            this.tabPage_outputDisplayOptions.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.displayOptionsGroup.SuspendLayout();
            this.outputOptionsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).BeginInit();
            this.updaterPage.SuspendLayout();
            this.updateGroupBox.SuspendLayout();
            this.frequencyGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTablePanel
            // 
            resources.ApplyResources(this.mainTablePanel, "mainTablePanel");
            this.mainTablePanel.Controls.Add(this.counterSelectionGroupBox, 0, 0);
            this.mainTablePanel.Controls.Add(this.counterSelectionLabel, 0, 1);
            this.mainTablePanel.Controls.Add(this.counterButtonPanel, 0, 2);
            this.mainTablePanel.Name = "mainTablePanel";
            // 
            // counterSelectionGroupBox
            // 
            this.counterSelectionGroupBox.Controls.Add(this.counterSelectionTreeView);
            resources.ApplyResources(this.counterSelectionGroupBox, "counterSelectionGroupBox");
            this.counterSelectionGroupBox.Name = "counterSelectionGroupBox";
            this.counterSelectionGroupBox.TabStop = false;
            // 
            // counterSelectionTreeView
            // 
            resources.ApplyResources(this.counterSelectionTreeView, "counterSelectionTreeView");
            this.counterSelectionTreeView.FullRowSelect = true;
            this.counterSelectionTreeView.Name = "counterSelectionTreeView";
            this.counterSelectionTreeView.SelectionChangedEvent += new OnSelectionChanged(this.CounterSelectionTreeView_SelectionChangedEvent);
            // 
            // counterSelectionLabel
            // 
            resources.ApplyResources(this.counterSelectionLabel, "counterSelectionLabel");
            this.counterSelectionLabel.Name = "counterSelectionLabel";
            // 
            // counterButtonPanel
            // 
            this.counterButtonPanel.Controls.Add(this.loadSelectionButton);
            this.counterButtonPanel.Controls.Add(this.saveSelectionButton);
            resources.ApplyResources(this.counterButtonPanel, "counterButtonPanel");
            this.counterButtonPanel.Name = "counterButtonPanel";
            // 
            // loadSelectionButton
            // 
            resources.ApplyResources(this.loadSelectionButton, "loadSelectionButton");
            this.loadSelectionButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.loadSelectionButton.Name = "loadSelectionButton";
            this.loadSelectionButton.UseVisualStyleBackColor = true;
            this.loadSelectionButton.Click += new System.EventHandler(this.LoadSelectionButton_Click);
            // 
            // saveSelectionButton
            // 
            resources.ApplyResources(this.saveSelectionButton, "saveSelectionButton");
            this.saveSelectionButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.saveSelectionButton.Name = "saveSelectionButton";
            this.saveSelectionButton.UseVisualStyleBackColor = true;
            this.saveSelectionButton.Click += new System.EventHandler(this.SaveSelectionButton_Click);
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.okayButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Controls.Add(this.helpButton);
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Name = "buttonPanel";
            // 
            // okayButton
            // 
            resources.ApplyResources(this.okayButton, "okayButton");
            this.okayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okayButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.okayButton.Name = "okayButton";
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // tabCtrl
            // 
            this.tabCtrl.Controls.Add(this.generalPage);
            this.tabCtrl.Controls.Add(this.counterPage);
            this.tabCtrl.Controls.Add(this.tracePage);
            this.tabCtrl.Controls.Add(this.updaterPage);
            resources.ApplyResources(this.tabCtrl, "tabCtrl");
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            // 
            // generalPage
            // 
            this.generalPage.Controls.Add(this.generalGroupBox);
            this.generalPage.Controls.Add(this.deleteSessionGroupBox);
            resources.ApplyResources(this.generalPage, "generalPage");
            this.generalPage.Name = "generalPage";
            this.generalPage.UseVisualStyleBackColor = true;
            // 
            // generalGroupBox
            // 
            resources.ApplyResources(this.generalGroupBox, "generalGroupBox");
            this.generalGroupBox.Controls.Add(this.generateOccupancyCheckBox);
            this.generalGroupBox.Controls.Add(this.showProfileSettingCheckBox);
            this.generalGroupBox.Name = "generalGroupBox";
            this.generalGroupBox.TabStop = false;
            // 
            // generateOccupancyCheckBox
            // 
            resources.ApplyResources(this.generateOccupancyCheckBox, "generateOccupancyCheckBox");
            this.generateOccupancyCheckBox.Name = "generateOccupancyCheckBox";
            this.generateOccupancyCheckBox.UseVisualStyleBackColor = true;
            // 
            // showProfileSettingCheckBox
            // 
            resources.ApplyResources(this.showProfileSettingCheckBox, "showProfileSettingCheckBox");
            this.showProfileSettingCheckBox.Name = "showProfileSettingCheckBox";
            this.showProfileSettingCheckBox.UseVisualStyleBackColor = true;
            // 
            // deleteSessionGroupBox
            // 
            resources.ApplyResources(this.deleteSessionGroupBox, "deleteSessionGroupBox");
            this.deleteSessionGroupBox.Controls.Add(this.showDetailDeletionCB);
            this.deleteSessionGroupBox.Controls.Add(this.promptDelSessionRadioButton);
            this.deleteSessionGroupBox.Controls.Add(this.neverDelSessionRadioButton);
            this.deleteSessionGroupBox.Controls.Add(this.alwaysDelSessionRadioButton);
            this.deleteSessionGroupBox.Name = "deleteSessionGroupBox";
            this.deleteSessionGroupBox.TabStop = false;
            // 
            // showDetailDeletionCB
            // 
            resources.ApplyResources(this.showDetailDeletionCB, "showDetailDeletionCB");
            this.showDetailDeletionCB.Name = "showDetailDeletionCB";
            this.showDetailDeletionCB.UseVisualStyleBackColor = true;
            this.showDetailDeletionCB.CheckedChanged += new System.EventHandler(this.ShowDetailDeletionCB_CheckedChanged);
            // 
            // promptDelSessionRadioButton
            // 
            resources.ApplyResources(this.promptDelSessionRadioButton, "promptDelSessionRadioButton");
            this.promptDelSessionRadioButton.Name = "promptDelSessionRadioButton";
            this.promptDelSessionRadioButton.TabStop = true;
            this.promptDelSessionRadioButton.UseVisualStyleBackColor = true;
            this.promptDelSessionRadioButton.CheckedChanged += new System.EventHandler(this.PromptDelSessionRadioButton_CheckedChanged);
            // 
            // neverDelSessionRadioButton
            // 
            resources.ApplyResources(this.neverDelSessionRadioButton, "neverDelSessionRadioButton");
            this.neverDelSessionRadioButton.Name = "neverDelSessionRadioButton";
            this.neverDelSessionRadioButton.TabStop = true;
            this.neverDelSessionRadioButton.UseVisualStyleBackColor = true;
            this.neverDelSessionRadioButton.CheckedChanged += new System.EventHandler(this.NeverDelSessionRadioButton_CheckedChanged);
            // 
            // alwaysDelSessionRadioButton
            // 
            resources.ApplyResources(this.alwaysDelSessionRadioButton, "alwaysDelSessionRadioButton");
            this.alwaysDelSessionRadioButton.Name = "alwaysDelSessionRadioButton";
            this.alwaysDelSessionRadioButton.TabStop = true;
            this.alwaysDelSessionRadioButton.UseVisualStyleBackColor = true;
            this.alwaysDelSessionRadioButton.CheckedChanged += new System.EventHandler(this.AlwaysDelSessionRadioButton_CheckedChanged);
            // 
            // counterPage
            // 
            this.counterPage.Controls.Add(this.mainTablePanel);
            resources.ApplyResources(this.counterPage, "counterPage");
            this.counterPage.Name = "counterPage";
            this.counterPage.UseVisualStyleBackColor = true;
            // 
            // tracePage
            // 
            this.tracePage.Controls.Add(this.tabControl_traceOption);
            resources.ApplyResources(this.tracePage, "tracePage");
            this.tracePage.Name = "tracePage";
            this.tracePage.UseVisualStyleBackColor = true;
            // 
            // tabControl_traceOption
            // 
            this.tabControl_traceOption.Controls.Add(this.tabPage_traceOption);
            this.tabControl_traceOption.Controls.Add(this.tabPage_outputDisplayOptions);
            resources.ApplyResources(this.tabControl_traceOption, "tabControl_traceOption");
            this.tabControl_traceOption.Name = "tabControl_traceOption";
            this.tabControl_traceOption.SelectedIndex = 0;
            // 
            // tabPage_traceOption
            // 
            this.tabPage_traceOption.Controls.Add(this.traceOptionsGroup);
            resources.ApplyResources(this.tabPage_traceOption, "tabPage_traceOption");
            this.tabPage_traceOption.Name = "tabPage_traceOption";
            this.tabPage_traceOption.UseVisualStyleBackColor = true;
            // 
            // traceOptionsGroup
            // 
            this.traceOptionsGroup.Controls.Add(this.traceTablePanel);
            resources.ApplyResources(this.traceOptionsGroup, "traceOptionsGroup");
            this.traceOptionsGroup.Name = "traceOptionsGroup";
            this.traceOptionsGroup.TabStop = false;
            // 
            // traceTablePanel
            // 
            this.traceTablePanel.Controls.Add(this.traceAPIRuleTV, 0, 6);
            this.traceTablePanel.Controls.Add(this.rulesLabel, 0, 5);
            this.traceTablePanel.Controls.Add(this.traceSumRB, 0, 4);
            this.traceTablePanel.Controls.Add(this.traceStackCB, 0, 2);
            this.traceTablePanel.Controls.Add(this.traceCollapseGetEventInfo, 0, 1);
            this.traceTablePanel.Controls.Add(this.traceQueryRetCB, 0, 0);
            this.traceTablePanel.Controls.Add(this.treeView_APIFilter, 0, 8);
            this.traceTablePanel.Controls.Add(this.apiFilterRB, 0, 7);
            this.traceTablePanel.Controls.Add(this.maxAPIsPanel, 0, 3);
            resources.ApplyResources(this.traceTablePanel, "traceTablePanel");
            this.traceTablePanel.Name = "traceTablePanel";
            // 
            // traceAPIRuleTV
            // 
            resources.ApplyResources(this.traceAPIRuleTV, "traceAPIRuleTV");
            this.traceAPIRuleTV.FullRowSelect = true;
            this.traceAPIRuleTV.Name = "traceAPIRuleTV";
            // 
            // rulesLabel
            // 
            resources.ApplyResources(this.rulesLabel, "rulesLabel");
            this.rulesLabel.Name = "rulesLabel";
            // 
            // traceSumRB
            // 
            resources.ApplyResources(this.traceSumRB, "traceSumRB");
            this.traceSumRB.Name = "traceSumRB";
            this.traceSumRB.CheckedChanged += new System.EventHandler(this.TraceSumRB_CheckedChanged);
            // 
            // traceStackCB
            // 
            resources.ApplyResources(this.traceStackCB, "traceStackCB");
            this.traceStackCB.Name = "traceStackCB";
            // 
            // traceCollapseGetEventInfo
            // 
            resources.ApplyResources(this.traceCollapseGetEventInfo, "traceCollapseGetEventInfo");
            this.traceCollapseGetEventInfo.Name = "traceCollapseGetEventInfo";
            // 
            // traceQueryRetCB
            // 
            resources.ApplyResources(this.traceQueryRetCB, "traceQueryRetCB");
            this.traceQueryRetCB.Name = "traceQueryRetCB";
            // 
            // treeView_APIFilter
            // 
            resources.ApplyResources(this.treeView_APIFilter, "treeView_APIFilter");
            this.treeView_APIFilter.Name = "treeView_APIFilter";
            // 
            // apiFilterRB
            // 
            resources.ApplyResources(this.apiFilterRB, "apiFilterRB");
            this.apiFilterRB.Name = "apiFilterRB";
            this.apiFilterRB.TabStop = true;
            this.apiFilterRB.UseVisualStyleBackColor = true;
            // 
            // maxAPIsPanel
            // 
            this.maxAPIsPanel.Controls.Add(this.maxAPIsUpDown);
            this.maxAPIsPanel.Controls.Add(this.maxAPIsLabel);
            resources.ApplyResources(this.maxAPIsPanel, "maxAPIsPanel");
            this.maxAPIsPanel.Name = "maxAPIsPanel";
            // 
            // maxAPIsUpDown
            // 
            resources.ApplyResources(this.maxAPIsUpDown, "maxAPIsUpDown");
            this.maxAPIsUpDown.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxAPIsUpDown.Name = "maxAPIsUpDown";
            // 
            // maxAPIsLabel
            // 
            resources.ApplyResources(this.maxAPIsLabel, "maxAPIsLabel");
            this.maxAPIsLabel.Name = "maxAPIsLabel";
            // 
            // tabPage_outputDisplayOptions
            // 
            this.tabPage_outputDisplayOptions.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPage_outputDisplayOptions, "tabPage_outputDisplayOptions");
            this.tabPage_outputDisplayOptions.Name = "tabPage_outputDisplayOptions";
            this.tabPage_outputDisplayOptions.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.displayOptionsGroup, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.outputOptionsGroup, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // displayOptionsGroup
            // 
            this.displayOptionsGroup.Controls.Add(this.pivotMouseTrackingCB);
            this.displayOptionsGroup.Controls.Add(this.useVisualEffectsCB);
            resources.ApplyResources(this.displayOptionsGroup, "displayOptionsGroup");
            this.displayOptionsGroup.Name = "displayOptionsGroup";
            this.displayOptionsGroup.TabStop = false;
            // 
            // pivotMouseTrackingCB
            // 
            resources.ApplyResources(this.pivotMouseTrackingCB, "pivotMouseTrackingCB");
            this.pivotMouseTrackingCB.Name = "pivotMouseTrackingCB";
            this.pivotMouseTrackingCB.UseVisualStyleBackColor = true;
            // 
            // useVisualEffectsCB
            // 
            resources.ApplyResources(this.useVisualEffectsCB, "useVisualEffectsCB");
            this.useVisualEffectsCB.Name = "useVisualEffectsCB";
            this.useVisualEffectsCB.UseVisualStyleBackColor = true;
            // 
            // outputOptionsGroup
            // 
            this.outputOptionsGroup.Controls.Add(this.intervalUpDown);
            this.outputOptionsGroup.Controls.Add(this.intervalLabel);
            this.outputOptionsGroup.Controls.Add(this.traceModeTimeoutRadioButton);
            this.outputOptionsGroup.Controls.Add(this.traceModeNormalRadioButton);
            resources.ApplyResources(this.outputOptionsGroup, "outputOptionsGroup");
            this.outputOptionsGroup.Name = "outputOptionsGroup";
            this.outputOptionsGroup.TabStop = false;
            // 
            // intervalUpDown
            // 
            resources.ApplyResources(this.intervalUpDown, "intervalUpDown");
            this.intervalUpDown.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.intervalUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.intervalUpDown.Name = "intervalUpDown";
            this.intervalUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // intervalLabel
            // 
            resources.ApplyResources(this.intervalLabel, "intervalLabel");
            this.intervalLabel.Name = "intervalLabel";
            // 
            // traceModeTimeoutRadioButton
            // 
            resources.ApplyResources(this.traceModeTimeoutRadioButton, "traceModeTimeoutRadioButton");
            this.traceModeTimeoutRadioButton.Name = "traceModeTimeoutRadioButton";
            this.traceModeTimeoutRadioButton.CheckedChanged += new System.EventHandler(this.TraceModeTimeoutRadioButton_CheckedChanged);
            // 
            // traceModeNormalRadioButton
            // 
            resources.ApplyResources(this.traceModeNormalRadioButton, "traceModeNormalRadioButton");
            this.traceModeNormalRadioButton.Name = "traceModeNormalRadioButton";
            this.traceModeNormalRadioButton.CheckedChanged += new System.EventHandler(this.TraceModeTimeoutRadioButton_CheckedChanged);
            // 
            // updaterPage
            // 
            this.updaterPage.Controls.Add(this.updateGroupBox);
            resources.ApplyResources(this.updaterPage, "updaterPage");
            this.updaterPage.Name = "updaterPage";
            this.updaterPage.UseVisualStyleBackColor = true;
            // 
            // updateGroupBox
            // 
            this.updateGroupBox.Controls.Add(this.skippedBuildLabel);
            this.updateGroupBox.Controls.Add(this.nextUpdateLabel);
            this.updateGroupBox.Controls.Add(this.lastUpdateLabel);
            this.updateGroupBox.Controls.Add(this.label2);
            this.updateGroupBox.Controls.Add(this.label1);
            this.updateGroupBox.Controls.Add(this.frequencyGroupBox);
            this.updateGroupBox.Controls.Add(this.updateStatusLabel);
            this.updateGroupBox.Controls.Add(this.checkForUpdatesButton);
            this.updateGroupBox.Controls.Add(this.autoUpdateCB);
            resources.ApplyResources(this.updateGroupBox, "updateGroupBox");
            this.updateGroupBox.Name = "updateGroupBox";
            this.updateGroupBox.TabStop = false;
            // 
            // skippedBuildLabel
            // 
            resources.ApplyResources(this.skippedBuildLabel, "skippedBuildLabel");
            this.skippedBuildLabel.Name = "skippedBuildLabel";
            // 
            // nextUpdateLabel
            // 
            resources.ApplyResources(this.nextUpdateLabel, "nextUpdateLabel");
            this.nextUpdateLabel.Name = "nextUpdateLabel";
            // 
            // lastUpdateLabel
            // 
            resources.ApplyResources(this.lastUpdateLabel, "lastUpdateLabel");
            this.lastUpdateLabel.Name = "lastUpdateLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // frequencyGroupBox
            // 
            resources.ApplyResources(this.frequencyGroupBox, "frequencyGroupBox");
            this.frequencyGroupBox.Controls.Add(this.every30DaysRadioButton);
            this.frequencyGroupBox.Controls.Add(this.every7DaysRadioButton);
            this.frequencyGroupBox.Controls.Add(this.onceADayRadioButton);
            this.frequencyGroupBox.Controls.Add(this.everyStartupRadioButton);
            this.frequencyGroupBox.Name = "frequencyGroupBox";
            this.frequencyGroupBox.TabStop = false;
            // 
            // every30DaysRadioButton
            // 
            resources.ApplyResources(this.every30DaysRadioButton, "every30DaysRadioButton");
            this.every30DaysRadioButton.Name = "every30DaysRadioButton";
            this.every30DaysRadioButton.TabStop = true;
            this.every30DaysRadioButton.UseVisualStyleBackColor = true;
            this.every30DaysRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // every7DaysRadioButton
            // 
            resources.ApplyResources(this.every7DaysRadioButton, "every7DaysRadioButton");
            this.every7DaysRadioButton.Name = "every7DaysRadioButton";
            this.every7DaysRadioButton.TabStop = true;
            this.every7DaysRadioButton.UseVisualStyleBackColor = true;
            this.every7DaysRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // onceADayRadioButton
            // 
            resources.ApplyResources(this.onceADayRadioButton, "onceADayRadioButton");
            this.onceADayRadioButton.Name = "onceADayRadioButton";
            this.onceADayRadioButton.TabStop = true;
            this.onceADayRadioButton.UseVisualStyleBackColor = true;
            this.onceADayRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // everyStartupRadioButton
            // 
            resources.ApplyResources(this.everyStartupRadioButton, "everyStartupRadioButton");
            this.everyStartupRadioButton.Name = "everyStartupRadioButton";
            this.everyStartupRadioButton.TabStop = true;
            this.everyStartupRadioButton.UseVisualStyleBackColor = true;
            this.everyStartupRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // updateStatusLabel
            // 
            resources.ApplyResources(this.updateStatusLabel, "updateStatusLabel");
            this.updateStatusLabel.Name = "updateStatusLabel";
            // 
            // checkForUpdatesButton
            // 
            resources.ApplyResources(this.checkForUpdatesButton, "checkForUpdatesButton");
            this.checkForUpdatesButton.Name = "checkForUpdatesButton";
            this.checkForUpdatesButton.UseVisualStyleBackColor = true;
            this.checkForUpdatesButton.Click += new System.EventHandler(this.CheckForUpdatesButton_Click);
            // 
            // autoUpdateCB
            // 
            resources.ApplyResources(this.autoUpdateCB, "autoUpdateCB");
            this.autoUpdateCB.Name = "autoUpdateCB";
            this.autoUpdateCB.CheckedChanged += new System.EventHandler(this.AutoUpdateCB_CheckedChanged);
            // 
            // groupBox_apiFilter
            // 
            resources.ApplyResources(this.groupBox_apiFilter, "groupBox_apiFilter");
            this.groupBox_apiFilter.Name = "groupBox_apiFilter";
            this.groupBox_apiFilter.TabStop = false;
            // 
            // OptionsWindow
            // 
            this.AcceptButton = this.okayButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabCtrl);
            this.Controls.Add(this.buttonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsWindow";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.OptionsWindow_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OptionsWindow_FormClosed);
            this.mainTablePanel.ResumeLayout(false);
            this.mainTablePanel.PerformLayout();
            this.counterSelectionGroupBox.ResumeLayout(false);
            this.counterButtonPanel.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.tabCtrl.ResumeLayout(false);
            this.generalPage.ResumeLayout(false);
            this.generalGroupBox.ResumeLayout(false);
            this.generalGroupBox.PerformLayout();
            this.deleteSessionGroupBox.ResumeLayout(false);
            this.deleteSessionGroupBox.PerformLayout();
            this.counterPage.ResumeLayout(false);
            this.tracePage.ResumeLayout(false);
            this.tabControl_traceOption.ResumeLayout(false);
            this.tabPage_traceOption.ResumeLayout(false);
            this.traceOptionsGroup.ResumeLayout(false);
            this.traceTablePanel.ResumeLayout(false);
            this.traceTablePanel.PerformLayout();
            this.maxAPIsPanel.ResumeLayout(false);
            this.maxAPIsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxAPIsUpDown)).EndInit();
            this.tabPage_outputDisplayOptions.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.displayOptionsGroup.ResumeLayout(false);
            this.displayOptionsGroup.PerformLayout();
            this.outputOptionsGroup.ResumeLayout(false);
            this.outputOptionsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).EndInit();
            this.updaterPage.ResumeLayout(false);
            this.updateGroupBox.ResumeLayout(false);
            this.updateGroupBox.PerformLayout();
            this.frequencyGroupBox.ResumeLayout(false);
            this.frequencyGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Container created first in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabCtrl;
        private System.Windows.Forms.TabPage counterPage;
        private System.Windows.Forms.TabPage tracePage;
        private System.Windows.Forms.TabPage updaterPage;
        private System.Windows.Forms.TabPage generalPage;
        private System.Windows.Forms.CheckBox autoUpdateCB;
        private System.Windows.Forms.TableLayoutPanel mainTablePanel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button okayButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.GroupBox counterSelectionGroupBox;
        /// <summary>
        /// Checkable counter tree, three levels deep, read and written by the capture and
        /// counter-file methods.
        /// </summary>
        private SelectableTreeView counterSelectionTreeView;
        private System.Windows.Forms.Label counterSelectionLabel;
        private System.Windows.Forms.Panel counterButtonPanel;
        private System.Windows.Forms.Button loadSelectionButton;
        private System.Windows.Forms.Button saveSelectionButton;
        private System.Windows.Forms.GroupBox updateGroupBox;
        private System.Windows.Forms.Button checkForUpdatesButton;
        private System.Windows.Forms.Label updateStatusLabel;
        private System.Windows.Forms.GroupBox frequencyGroupBox;
        private System.Windows.Forms.Label nextUpdateLabel;
        private System.Windows.Forms.Label lastUpdateLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton everyStartupRadioButton;
        private System.Windows.Forms.RadioButton every30DaysRadioButton;
        private System.Windows.Forms.RadioButton every7DaysRadioButton;
        private System.Windows.Forms.RadioButton onceADayRadioButton;
        private System.Windows.Forms.Label skippedBuildLabel;
        private System.Windows.Forms.TabControl tabControl_traceOption;
        private System.Windows.Forms.TabPage tabPage_traceOption;
        private System.Windows.Forms.TableLayoutPanel traceTablePanel;
        private System.Windows.Forms.GroupBox traceOptionsGroup;
        /// <summary>
        /// Selects summary mode; its CheckedChanged handler switches between the rule tree and the
        /// API filter tree.
        /// </summary>
        private System.Windows.Forms.RadioButton traceSumRB;
        private System.Windows.Forms.CheckBox traceCollapseGetEventInfo;
        private System.Windows.Forms.Label rulesLabel;
        /// <summary>
        /// Rule tree whose rule leaves are linked to rule objects through nodeMap and ruleMap.
        /// </summary>
        private SelectableTreeView traceAPIRuleTV;
        private System.Windows.Forms.CheckBox traceQueryRetCB;
        private System.Windows.Forms.CheckBox traceStackCB;
        private System.Windows.Forms.TabPage tabPage_outputDisplayOptions;
        private System.Windows.Forms.GroupBox groupBox_apiFilter;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox displayOptionsGroup;
        private System.Windows.Forms.CheckBox pivotMouseTrackingCB;
        private System.Windows.Forms.CheckBox useVisualEffectsCB;
        private System.Windows.Forms.GroupBox outputOptionsGroup;
        /// <summary>
        /// Bounds come from APITraceOptions in the constructor; enabled only in timeout mode.
        /// </summary>
        private System.Windows.Forms.NumericUpDown intervalUpDown;
        private System.Windows.Forms.Label intervalLabel;
        private System.Windows.Forms.RadioButton traceModeTimeoutRadioButton;
        private System.Windows.Forms.RadioButton traceModeNormalRadioButton;
        /// <summary>
        /// API filter tree whose unchecked leaves become the filter list.
        /// </summary>
        private SelectableTreeView treeView_APIFilter;
        private System.Windows.Forms.RadioButton apiFilterRB;
        private System.Windows.Forms.GroupBox generalGroupBox;
        private System.Windows.Forms.CheckBox generateOccupancyCheckBox;
        private System.Windows.Forms.CheckBox showProfileSettingCheckBox;
        private System.Windows.Forms.GroupBox deleteSessionGroupBox;
        /// <summary>
        /// Disabled while Never is selected; its earlier value is kept in
        /// oldValueShowDetailDeletion.
        /// </summary>
        private System.Windows.Forms.CheckBox showDetailDeletionCB;
        private System.Windows.Forms.RadioButton promptDelSessionRadioButton;
        private System.Windows.Forms.RadioButton neverDelSessionRadioButton;
        private System.Windows.Forms.RadioButton alwaysDelSessionRadioButton;
        private System.Windows.Forms.Panel maxAPIsPanel;
        /// <summary>
        /// Bounded from 0 to uint.MaxValue by the constructor, matching the uint MaxAPICalls
        /// setting.
        /// </summary>
        private System.Windows.Forms.NumericUpDown maxAPIsUpDown;
        private System.Windows.Forms.Label maxAPIsLabel;
    }
}
