///////////////////////////////////////////////////////////
//  CounterSelectionWindow.cs
//  The user interface component used in selecting hardware
//  performance counters
///////////////////////////////////////////////////////////

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// Dialog used to select the hardware performance counters to capture.
    /// </summary>
    public class CounterSelectionWindow : System.Windows.Forms.Form
    {
        // tree node image index
        private const int CHECKSTATEUNCHECKED = 0;
        /// <summary>
        /// These values are also indexes into treeControlImages, so they must follow the order in
        /// which InitializeTreeView adds the check box images: unchecked, then partial, then
        /// checked.
        /// </summary>
        private const int CHECKSTATEPARTIALCHECKED = 1;
        private const int CHECKSTATECHECKED = 2;

        private CHMHelp helpWindow;
        /// <summary>
        /// Number of counter leaf nodes currently shown as checked. It changes only through
        /// UpdateTotalCount, and only when a leaf's image index actually changes. It sets the label
        /// text and colour.
        /// </summary>
        private int numCounters;
        /// <summary>
        /// Holds the three check box images that InitializeTreeView adds, so that a node's image
        /// index doubles as its check state.
        /// </summary>
        private ImageList treeControlImages = new ImageList();
        /// <summary>
        /// The order of these calls matters. InitializeComponent creates the tree view and the
        /// label, which InitializeTreeView then fills and labels from CounterManager's current
        /// capture settings.
        /// </summary>
        public CounterSelectionWindow()
        {
            InitializeComponent();
            InitializeTreeView();
            InitializeToolTip();

            this.helpWindow = new CHMHelp(this, "CounterSelectionPage.html");
            // The window icon is read from a stream embedded in the executing assembly under this
            // manifest resource name.
            this.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.Configure.ico"));
        }

        #region Private methods

        /// <summary>
        /// Save current tree capture settings
        /// </summary>
        private void SaveCaptureSettings()
        {
            // Walks the fixed three-level tree (root, group, counter) and sends the checked state
            // of each counter leaf to CounterManager by node name. Root and group states are
            // derived from their leaves and are not stored.
            foreach (TreeNode root in this.counterSelectionTreeView.Nodes)
            {
                foreach (TreeNode node in root.Nodes)
                {
                    foreach (TreeNode counterNode in node.Nodes)
                    {
                        CounterManager.Instance.SetHWCounterCapture(counterNode.Name, IsNodeChecked(counterNode));
                    }
                }
            }

            // Saves the capture flags as the defaults once every counter has been set.
            CounterManager.Instance.SaveToDefault();
        }

        /// <summary>
        /// Initialize tree view control
        /// </summary>
        private void InitializeTreeView()
        {
            // BeginUpdate stops repainting while the tree is rebuilt and its check images are
            // applied; EndUpdate at the end repaints once.
            this.counterSelectionTreeView.BeginUpdate();
            this.counterSelectionTreeView.Nodes.Clear();
            // Every group goes under this single root, so Nodes[0] is the root everywhere else in
            // the class.
            AddNode(counterSelectionTreeView.Nodes, "All Counters"); // Root node

            // Read from counter manager
            int groupCount = CounterManager.Instance.GetHWCounterGroupCount();
            for (int groupIdx = 0; groupIdx < groupCount; groupIdx++)
            {
                string groupName;
                bool bRet = CounterManager.Instance.GetHWCounterGroupName(groupIdx, out groupName);
                if (bRet)
                {
                    // Group nodes are looked up again below by groupIdx, so a group's position
                    // under the root follows its index in CounterManager.
                    AddNode(counterSelectionTreeView.Nodes[0].Nodes, groupName);
                    int countInGroup = CounterManager.Instance.GetHWCounterCountInGroup(groupIdx);
                    for (int counterIdx = 0; counterIdx < countInGroup; counterIdx++)
                    {
                        string counterName;
                        bRet = CounterManager.Instance.GetHWCounterNameInGroup(groupIdx, counterIdx, out counterName);
                        if (bRet)
                        {
                            // Counter names become node names, which GetNodeByName and
                            // SaveCaptureSettings use to match nodes against CounterManager and
                            // selection files.
                            AddNode(counterSelectionTreeView.Nodes[0].Nodes[groupIdx].Nodes, counterName);
                        }
                    }
                }
            }

            // prepare images
            treeControlImages.Images.Add(Resources.CheckBoxUnchecked);
            treeControlImages.Images.Add(Resources.CheckBoxPartialChecked);
            treeControlImages.Images.Add(Resources.CheckBoxChecked);

            // Nodes default to the unchecked image both normally and when selected, so selecting a
            // node does not change its picture.
            this.counterSelectionTreeView.ImageList = treeControlImages;
            this.counterSelectionTreeView.ImageIndex = 0;
            this.counterSelectionTreeView.SelectedImageIndex = 0;

            // Applies the stored capture flags while updates are still suspended, which also sets
            // numCounters and the label.
            LoadCaptureSettings();

            this.counterSelectionTreeView.EndUpdate();
        }

        /// <summary>
        /// The tool tip shows the counter descriptions set in CounterSelectionTreeView_MouseMove.
        /// It stays up for 20 seconds, appears after 250 ms and reappears 50 ms after the pointer
        /// moves to another region.
        /// </summary>
        private void InitializeToolTip()
        {
            this.toolTip = new System.Windows.Forms.ToolTip();
            this.toolTip.AutoPopDelay = 20000;
            this.toolTip.InitialDelay = 250;
            this.toolTip.ReshowDelay = 50;
        }

        /// <summary>
        /// Load tree capture settings
        /// </summary>
        private void LoadCaptureSettings()
        {
            // reset check state
            SetCounterCheckState(this.counterSelectionTreeView.Nodes[0], CHECKSTATEUNCHECKED);
            // Counting restarts at zero, and each counter checked below adds one through
            // CheckChildrenRecursive.
            this.numCounters = 0;

            // set check state
            int CounterCount = CounterManager.Instance.GetHWCounterCount();
            for (int idx = 0; idx < CounterCount; idx++)
            {
                bool isCaptured = false;
                // Counters are walked by their flat index. A false return from either lookup skips
                // that counter and leaves its node unchecked.
                bool bRet = CounterManager.Instance.GetHWCounterCapture(idx, out isCaptured);
                if (bRet)
                {
                    string counterName;
                    bRet = CounterManager.Instance.GetHWCounterName(idx, out counterName);
                    if (bRet)
                    {
                        // Matching is by name, and a counter with no node in the tree is ignored.
                        TreeNode node = GetNodeByName(counterName);
                        if (node != null)
                        {
                            if (isCaptured == true)
                            {
                                SetCounterCheckState(node, CHECKSTATECHECKED);
                            }
                            else
                            {
                                SetCounterCheckState(node, CHECKSTATEUNCHECKED);
                            }
                        }
                    }
                }
            }

            UpdateLabel();
        }
        /// <summary>
        /// Update tree view counter label
        /// </summary>
        private void UpdateLabel()
        {
            // Red text marks a selection larger than CounterManager.MAXSELECTEDCOUNTERS; a count
            // exactly at the limit still shows in black.
            if (this.numCounters > CounterManager.MAXSELECTEDCOUNTERS)
            {
                this.counterSelectionLabel.ForeColor = Color.Red;
            }
            else
            {
                this.counterSelectionLabel.ForeColor = Color.Black;
            }

            // Singular wording only for exactly one; for example 0 gives "0 Selected Counters" and
            // 5 gives "5 Selected Counters".
            if (this.numCounters == 1)
            {
                this.counterSelectionLabel.Text = "1 Selected Counter";
            }
            else
            {
                this.counterSelectionLabel.Text = this.numCounters + " Selected Counters";
            }

			// Internal builds also show the limit after the count, for example "5 Selected
			// Counters (max allowed is …)".
			if (Util.IsInternalBuild())
			{
                this.counterSelectionLabel.Text += " (max allowed is " + CounterManager.MAXSELECTEDCOUNTERS + ")";
			}
        }

        /// <summary>
        /// Add node to tree control
        /// </summary>
        /// <param name="tnc"></param>
        /// <param name="strName"></param>
        private void AddNode(TreeNodeCollection tnc, string strName)
        {
            // New nodes start with the unchecked image both normally and when selected. Name is
            // set as well as Text because TreeNodeCollection.Find searches by Name.
            TreeNode tn = new TreeNode(strName, CHECKSTATEUNCHECKED, CHECKSTATEUNCHECKED);
            tn.Name = tn.Text = strName;

            tnc.Add(tn);
        }

        /// <summary>
        /// Get node by name
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        private TreeNode GetNodeByName(string strName)
        {
            // Searches the whole tree, including the root and group nodes, and returns the first
            // match in tree order.
            TreeNode[] foundNodes = this.counterSelectionTreeView.Nodes.Find(strName, true);
            if (foundNodes.Length > 0)
            {
                return foundNodes[0];
            }
            return null;
        }

        /// <summary>
        /// Update counter count
        /// </summary>
        /// <param name="isChecked"></param>
        private void UpdateTotalCount(bool isChecked)
        {
            // Called once for each leaf whose image changes: checking adds one and unchecking
            // subtracts one.
            if (isChecked)
            {
                this.numCounters++;
            }
            else
            {
                this.numCounters--;
            }
        }

        /// <summary>
        /// Set tree node check state
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkStateImageIndex"></param>
        private void SetCounterCheckState(TreeNode node, int checkStateImageIndex)
        {
            // Set children node check state
            CheckChildrenRecursive(node, checkStateImageIndex);

            // Set parent node check state
            CheckParentRecursive(node, checkStateImageIndex);
        }

        /// <summary>
        /// Check descendants node check state
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkStateImageIndex"></param>
        private void CheckChildrenRecursive(TreeNode node, int checkStateImageIndex)
        {
            // Only leaves are counted, and only when their image actually changes, so re-checking
            // a checked counter leaves numCounters alone. For example, checking a group of 3
            // counters of which 1 was already checked adds 2.
            if ((0 == node.Nodes.Count) && (node.ImageIndex != checkStateImageIndex))
            {
                UpdateTotalCount(checkStateImageIndex == CHECKSTATECHECKED);
            }

            // The image index is the check state itself; the node has no separate checked flag.
            node.ImageIndex = checkStateImageIndex;
            node.SelectedImageIndex = checkStateImageIndex;

            // The new state is pushed down to every descendant, so checking a group or the root
            // checks all the counters below it.
            foreach (TreeNode tn in node.Nodes)
            {
                CheckChildrenRecursive(tn, checkStateImageIndex);
            }
        }

        /// <summary>
        /// Check ascendants node index
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkStateImageIndex"></param>
        private void CheckParentRecursive(TreeNode node, int checkStateImageIndex)
        {
            // Walks up to the root. At each level the parent takes the new state only if all of
            // its children already have it; otherwise it becomes partially checked.
            if (node.Parent != null)
            {
                bool isAllChecked = true;
                foreach (TreeNode tn in node.Parent.Nodes)
                {
                    // A partially checked sibling matches neither target state, so it also makes
                    // the parent partial. For example, unchecking one of three checked counters
                    // leaves the group partial and the root partial.
                    if (tn.ImageIndex != checkStateImageIndex)
                    {
                        isAllChecked = false;
                        break;
                    }
                }

                if (!isAllChecked)
                {
                    node.Parent.ImageIndex = CHECKSTATEPARTIALCHECKED;
                    node.Parent.SelectedImageIndex = CHECKSTATEPARTIALCHECKED;
                }
                else
                {
                    node.Parent.ImageIndex = checkStateImageIndex;
                    node.Parent.SelectedImageIndex = checkStateImageIndex;
                }

                // The next level compares the parent's siblings against the same target state, so
                // once any level is partial, every level above it becomes partial too.
                CheckParentRecursive(node.Parent, checkStateImageIndex);
            }
        }

        /// <summary>
        /// Helper for determining if a node is checked.  Called from SaveCaptureSettings and SaveCounterFile.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool IsNodeChecked(TreeNode node)
        {
            // Only the full checked image counts, so a partially checked group is not treated as
            // checked.
            return node.ImageIndex == CHECKSTATECHECKED;
        }

        #region File I/O

        /// <summary>
        /// Load counter selection file
        /// </summary>
        /// <param name="strCounterFile"></param>
        /// <returns></returns>
        private bool LoadCounterFile(string strCounterFile)
        {
            try
            {
                using (TextReader tr = new StreamReader(strCounterFile))
                {
                    // The reset happens only after the file has opened, so a file that cannot be
                    // opened leaves the current selection unchanged. When the file does open, it
                    // replaces the selection rather than adding to it.
                    this.SetCounterCheckState(this.counterSelectionTreeView.Nodes[0], CHECKSTATEUNCHECKED);
                    numCounters = 0;

                    while (tr.Peek() >= 0)
                    {
                        string counterName = tr.ReadLine();
                        // Each line holds one counter name. Empty lines are skipped, names are
                        // trimmed of surrounding whitespace, and names with no matching node are
                        // ignored without error.
                        if (!String.IsNullOrEmpty(counterName))
                        {
                            TreeNode node = GetNodeByName(counterName.Trim());
                            if (node != null)
                            {
                                SetCounterCheckState(node, CHECKSTATECHECKED);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The label is refreshed on failure as well, because lines read before the error
                // have already changed the checks and the count.
                UpdateLabel();
                MessageBox.Show(string.Format("Unable to load the counter selection: {0}", exc.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            UpdateLabel();
            return true;
        }

        /// <summary>
        /// Save counter selection file
        /// </summary>
        /// <param name="strCounterFile"></param>
        /// <returns></returns>
        private bool SaveCounterFile(string strCounterFile)
        {
            try
            {
                // Writes the Text of each checked counter leaf, one per line in tree order, in the
                // format LoadCounterFile reads back. An existing file at that path is overwritten.
                using (TextWriter tw = new StreamWriter(strCounterFile))
                {
                    foreach (TreeNode tnGroup in this.counterSelectionTreeView.Nodes)
                    {
                        foreach (TreeNode tnCategory in tnGroup.Nodes)
                        {
                            foreach (TreeNode tnCounter in tnCategory.Nodes)
                            {
                                if (IsNodeChecked(tnCounter))
                                {
                                    tw.WriteLine(tnCounter.Text);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format("Unable to save the counter selection: {0}", exc.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        #endregion // File I/O

        #endregion // Private methods

        #region System Generated Events

        private void okayButton_Click(object sender, System.EventArgs e)
        {
            // The dialog is hidden rather than closed, so the same instance and its tree can be
            // shown again. The tree's check states are then copied into CounterManager and saved.
            this.Hide();
            SaveCaptureSettings();
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Reloading from CounterManager discards check changes made since the last save, so
            // the next showing starts from the stored settings.
            this.Hide();
            LoadCaptureSettings();
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            // The help topic was fixed in the constructor as CounterSelectionPage.html.
            this.helpWindow.ShowHelp();
        }

        private void loadSelectionButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog opFileDlg = new OpenFileDialog();
            opFileDlg.Filter = "Counter Selection File (*.csl)|*.csl";
            if (opFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!opFileDlg.CheckFileExists)
                {
                    return;
                }

                // The result is not checked here because LoadCounterFile shows its own error
                // message box.
                this.LoadCounterFile(opFileDlg.FileName);
            }
        }

        private void saveSelectionButton_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saFileDlg = new SaveFileDialog();
            saFileDlg.Filter = "Counter Selection Files (*.csl)|*.csl";
            if (saFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // As with loading, SaveCounterFile reports its own errors.
                this.SaveCounterFile(saFileDlg.FileName);
            }
        }

        private void CounterSelectionTreeView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            TreeViewHitTestInfo info = this.counterSelectionTreeView.HitTest(e.Location);
            // Only a click on a node's image toggles it; a click on the label just selects the
            // node. A checked node becomes unchecked, while unchecked and partial nodes become
            // checked, so clicking a partial group checks all of its counters.
            if (info.Location == TreeViewHitTestLocations.Image) // if check image has been clicked
            {
                if ((info.Node.ImageIndex == CHECKSTATEUNCHECKED) ||
                    (info.Node.ImageIndex == CHECKSTATEPARTIALCHECKED))
                {
                    SetCounterCheckState(info.Node, CHECKSTATECHECKED);
                }
                else
                {
                    SetCounterCheckState(info.Node, CHECKSTATEUNCHECKED);
                }

                // Refresh repaints the changed images at once, and UpdateLabel shows the new
                // count.
                this.counterSelectionTreeView.Refresh();
                this.UpdateLabel();
            }
        }

        /// <summary>
        /// Last pointer position over the tree. BeforeExpand and BeforeCollapse use it because
        /// their event arguments carry no mouse location.
        /// </summary>
        Point movedMousePosition = new Point();
        private void CounterSelectionTreeView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            movedMousePosition = e.Location;
            TreeViewHitTestInfo info = this.counterSelectionTreeView.HitTest(e.Location);

            // Descriptions are shown only over the label of a leaf counter node; anywhere else the
            // tool tip is cleared.
            if ((info.Location == TreeViewHitTestLocations.Label) && (info.Node.Nodes.Count == 0))
            {
                string strTooltip = CounterManager.Instance.GetCounterDesc(info.Node.Text);
                // Comparing with lastToolTipDesc means SetToolTip is called only when the
                // description changes, not on every mouse move.
                if (strTooltip != lastToolTipDesc)
                {
                    this.toolTip.SetToolTip(this.counterSelectionTreeView, strTooltip);
                    lastToolTipDesc = strTooltip;
                }
            }
            else
            {
                this.toolTip.SetToolTip(this.counterSelectionTreeView, String.Empty);
                lastToolTipDesc = String.Empty;
            }
        }

        private void CounterSelectionTreeView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            // Expanding is cancelled while the pointer is on a check image, so clicks there change
            // only the check state and do not unfold the branch.
            TreeViewHitTestInfo info = this.counterSelectionTreeView.HitTest(movedMousePosition);
            if (info.Location == TreeViewHitTestLocations.Image)
            {
                e.Cancel = true;
            }
        }

        private void CounterSelectionTreeView_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            // Same test as in BeforeExpand, applied to collapsing.
            TreeViewHitTestInfo info = this.counterSelectionTreeView.HitTest(movedMousePosition);
            if (info.Location == TreeViewHitTestLocations.Image)
            {
                e.Cancel = true;
            }
        }
   
        private void CounterSelectionWindow_Shown(object sender, EventArgs e)
        {
            // Internal builds open only the root so the groups are listed; other builds expand
            // every group so all counters are visible.
            if (Util.IsInternalBuild())
            {
                this.counterSelectionTreeView.Nodes[0].Expand();
            }
            else
            {
                this.counterSelectionTreeView.ExpandAll();
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.Hide();
        }

        /// <summary>
        /// Builds the layout from the form's resources: the tree sits in a group box above the
        /// count label, with the buttons below. AcceptButton and CancelButton map Enter and Escape
        /// to the OK and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CounterSelectionWindow));
            this.mainTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.loadSelectionButton = new System.Windows.Forms.Button();
            this.saveSelectionButton = new System.Windows.Forms.Button();
            this.okayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.counterSelectionGroupBox = new System.Windows.Forms.GroupBox();
            this.counterSelectionTreeView = new System.Windows.Forms.TreeView();
            this.counterSelectionLabel = new System.Windows.Forms.Label();
            this.mainTablePanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.counterSelectionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTablePanel
            // 
            resources.ApplyResources(this.mainTablePanel, "mainTablePanel");
            this.mainTablePanel.Controls.Add(this.buttonPanel, 0, 2);
            this.mainTablePanel.Controls.Add(this.counterSelectionGroupBox, 0, 0);
            this.mainTablePanel.Controls.Add(this.counterSelectionLabel, 0, 1);
            this.mainTablePanel.Name = "mainTablePanel";
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.loadSelectionButton);
            this.buttonPanel.Controls.Add(this.saveSelectionButton);
            this.buttonPanel.Controls.Add(this.okayButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Controls.Add(this.helpButton);
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Name = "buttonPanel";
            // 
            // loadSelectionButton
            // 
            resources.ApplyResources(this.loadSelectionButton, "loadSelectionButton");
            this.loadSelectionButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.loadSelectionButton.Name = "loadSelectionButton";
            this.loadSelectionButton.UseVisualStyleBackColor = true;
            this.loadSelectionButton.Click += new System.EventHandler(this.loadSelectionButton_Click);
            // 
            // saveSelectionButton
            // 
            resources.ApplyResources(this.saveSelectionButton, "saveSelectionButton");
            this.saveSelectionButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.saveSelectionButton.Name = "saveSelectionButton";
            this.saveSelectionButton.UseVisualStyleBackColor = true;
            this.saveSelectionButton.Click += new System.EventHandler(this.saveSelectionButton_Click);
            // 
            // okayButton
            // 
            resources.ApplyResources(this.okayButton, "okayButton");
            this.okayButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.okayButton.Name = "okayButton";
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.okayButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.MaximumSize = new System.Drawing.Size(120, 30);
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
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
            this.counterSelectionTreeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CounterSelectionTreeView_MouseClick);
            this.counterSelectionTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.CounterSelectionTreeView_BeforeExpand);
            this.counterSelectionTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.CounterSelectionTreeView_BeforeCollapse);
            this.counterSelectionTreeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CounterSelectionTreeView_MouseMove);
            // 
            // counterSelectionLabel
            // 
            resources.ApplyResources(this.counterSelectionLabel, "counterSelectionLabel");
            this.counterSelectionLabel.Name = "counterSelectionLabel";
            // 
            // CounterSelectionWindow
            // 
            this.AcceptButton = this.okayButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.mainTablePanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CounterSelectionWindow";
            this.Shown += new System.EventHandler(this.CounterSelectionWindow_Shown);
            this.mainTablePanel.ResumeLayout(false);
            this.mainTablePanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.counterSelectionGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion // System Generated Events
        #region Controls
        /// <summary>
        /// Created in InitializeToolTip rather than InitializeComponent; only the tree view is
        /// given tool tip text.
        /// </summary>
        private ToolTip toolTip;
        /// <summary>
        /// Tool tip text last set on the tree view. It starts as null, so the first non-null
        /// description is applied.
        /// </summary>
        private string lastToolTipDesc;

        private System.Windows.Forms.TableLayoutPanel mainTablePanel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button okayButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.GroupBox counterSelectionGroupBox;
        private System.Windows.Forms.TreeView counterSelectionTreeView;
        private System.Windows.Forms.Label counterSelectionLabel;
        private System.Windows.Forms.Button loadSelectionButton;
        private System.Windows.Forms.Button saveSelectionButton;
        #endregion // Controls
    }
}
