/*
 * Shows a list of strings supplied by the caller, with an OK button and a checkbox for whether to
 * show this summary again. The caller fills the dialog with SetDataAndConfig before showing it. OK
 * writes the checkbox state to GlobalSettings and saves it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

namespace LorbeVan.CLProfiler
{
    public partial class ListViewDialog : Form
    {
        public ListViewDialog()
        {
            this.InitializeComponent();
            this.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.Configure.ico"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listSelectionGroupBox = new System.Windows.Forms.GroupBox();
            this.itemListBox = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.showDeleteSummaryCheckBox = new System.Windows.Forms.CheckBox();
            this.okayButton = new System.Windows.Forms.Button();
            this.listSelectionGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listSelectionGroupBox
            // 
            this.listSelectionGroupBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)); this.listSelectionGroupBox.Controls.Add(this.itemListBox);
            this.listSelectionGroupBox.Location = new System.Drawing.Point(3, 0);
            this.listSelectionGroupBox.Name = "listSelectionGroupBox";
            this.listSelectionGroupBox.Size = new System.Drawing.Size(590, 252);
            this.listSelectionGroupBox.TabIndex = 4;
            this.listSelectionGroupBox.TabStop = false;
            // 
            // itemListBox
            // 
            this.itemListBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)); this.itemListBox.FormattingEnabled = true;
            this.itemListBox.HorizontalScrollbar = true;
            this.itemListBox.Location = new System.Drawing.Point(8, 16);
            this.itemListBox.Name = "itemListBox";
            this.itemListBox.Size = new System.Drawing.Size(572, 225);
            this.itemListBox.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.showDeleteSummaryCheckBox);
            this.panel1.Controls.Add(this.okayButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 252);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(596, 34);
            this.panel1.TabIndex = 5;
            // 
            // showDeleteSummaryCheckBox
            // 
            this.showDeleteSummaryCheckBox.AutoSize = true;
            this.showDeleteSummaryCheckBox.Location = new System.Drawing.Point(11, 7);
            this.showDeleteSummaryCheckBox.Name = "showDeleteSummaryCheckBox";
            this.showDeleteSummaryCheckBox.Size = new System.Drawing.Size(157, 17);
            this.showDeleteSummaryCheckBox.TabIndex = 5;
            this.showDeleteSummaryCheckBox.Text = "Show this summary in future";
            this.showDeleteSummaryCheckBox.UseVisualStyleBackColor = true;
            // 
            // okayButton
            // 
            this.okayButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.okayButton.AutoSize = true;
            this.okayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okayButton.Location = new System.Drawing.Point(500, 5);
            this.okayButton.Name = "okayButton";
            this.okayButton.Size = new System.Drawing.Size(83, 23);
            this.okayButton.TabIndex = 0;
            this.okayButton.Text = "OK";
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.OkayButton_Click);
            // 
            // ListViewDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.okayButton;
            this.ClientSize = new System.Drawing.Size(596, 286);
            this.Controls.Add(this.listSelectionGroupBox);
            this.Controls.Add(this.panel1);
            this.Name = "ListViewDialog";
            this.Text = "listSelectionDialog";
            this.Shown += new System.EventHandler(this.ListViewDialog_Shown);
            this.listSelectionGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox listSelectionGroupBox;
        private System.Windows.Forms.ListBox itemListBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox showDeleteSummaryCheckBox;
        private System.Windows.Forms.Button okayButton;

        private IContainer components = null;

        #region Public methods
        /// <summary>
        /// Appends rather than replaces, so call it once per dialog. Entries that are empty or only
        /// whitespace are skipped, and a null entry throws at Trim.
        /// </summary>
        public void SetDataAndConfig(string dlgHeading, string itemDescription,
                                     string[] items, bool showDetailDeletion)
        {
            this.Text = dlgHeading;
            this.listSelectionGroupBox.Text = itemDescription;

            foreach (string item in items)
            {
                if (item.Trim().Length > 0)
                {
                    this.itemListBox.BeginUpdate();
                    this.itemListBox.Items.Add(item);
                    this.itemListBox.EndUpdate();
                }
            }

            this.showDeleteSummaryCheckBox.Checked = showDetailDeletion;
        }

        #endregion Public methods

        #region event callback
        /// <summary>
        /// okayButton is also the CancelButton, so pressing Esc runs this too and saves the
        /// preference. Closing from the title bar does not save it.
        /// </summary>
        private void OkayButton_Click(object sender, EventArgs e)
        {
            // Save preference
            GlobalSettings.Instance.GeneralOpt.ShowDetailDeletion = this.showDeleteSummaryCheckBox.Checked;
            GlobalSettings.Instance.Save();
        }

        /// <summary>
        /// With OK focused when the dialog appears, Enter confirms it.
        /// </summary>
        private void ListViewDialog_Shown(object sender, EventArgs e)
        {
            // Default set the OK button as active
            this.okayButton.Select();
        }
        #endregion event callback
    }
}
