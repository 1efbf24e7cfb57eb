#region File Description
/*
* Encapsulates the bulk of the code viewer panel
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    //! @brief Encapsulates most of what's needed for the code viewer
    public class CodeViewerControl : System.Windows.Forms.UserControl
    {
        #region Member Variables

        //! @brief Required designer variable.
        private System.ComponentModel.IContainer components;

        //! @brief TableLayoutPanel
        private System.Windows.Forms.TableLayoutPanel codeViewerTableLayoutPanel;

        //! @brief Code Text Box
        private System.Windows.Forms.RichTextBox codeViewerTextBox;

        //! @brief Code Viewer ComboBox
        private System.Windows.Forms.ComboBox codeViewerComboBox;

        //! @brief Saved code data
        private string strISAData = string.Empty;

        //! @brief Saved code data
        private string strILData = string.Empty;

        //! @brief Saved code data
        private string strCLData = string.Empty;

        //! @brief Saved code data
        private string strASMData = string.Empty;

        //! @brief Last Loaded ISA File
        private string strLastISAFile = string.Empty;

        //! @brief Last Loaded IL File
        private string strLastILFile = string.Empty;

        //! @brief Last Loaded CL File
        private string strLastCLFile = string.Empty;

        //! @brief Last Loaded ASM file
        private string strLastASMFile = string.Empty;

        //! @brief Right-click context menu and its items
        private ContextMenu cm;
        private MenuItem copyMenuItem;
        private MenuItem selectAllMenuItem;

        #endregion Member Variables

        //! @brief default constructor
        public CodeViewerControl()
        {
            InitializeComponent();
        }

        //! @brief load assembly kernel
        //! @see SessionKernelASMIL
        //!
        //! @param strProjectDirectory directory of project, without "//"
        //! @param strKernelName name of this kernel, without extension
        //!
        //! @return did load load
        public bool LoadASMFile(string strProjectDirectory, string strKernelName)
        {
            string strKernelFileName = strProjectDirectory + strKernelName + ".asm";
            return LoadCode(strKernelFileName, ref strASMData, ref strLastASMFile, "DXASM");
        }

        //! @brief load ISA kernel
        //! @see SessionKernelISA
        //!
        //! @param strProjectDirectory directory of project, without "//"
        //! @param strKernelName name of this kernel, without extension
        //!
        //! @return did load load
        public bool LoadISAFile(string strProjectDirectory, string strKernelName)
        {
            string strKernelFileName = strProjectDirectory + strKernelName + ".isa";
            return LoadCode(strKernelFileName, ref strISAData, ref strLastISAFile, "ISA");
        }

        //! @brief load ILkernel
        //! @see SessionKernelIL
        //!
        //! @param strProjectDirectory directory of project, without "//"
        //! @param strKernelName name of this kernel, without extension
        //!
        //! @return did the load
        public bool LoadILFile(string strProjectDirectory, string strKernelName)
        {
            string strKernelFileName = strProjectDirectory + strKernelName + ".il";
            return LoadCode(strKernelFileName, ref strILData, ref strLastILFile, "IL");
        }

        //! @brief load CL kernel source
        //! @see SessionKernelCL
        //!
        //! @param strProjectDirectory directory of project, without "//"
        //! @param strKernelName name of this kernel, without extension
        //!
        //! @return did the load
        public bool LoadCLFile(string strProjectDirectory, string strKernelName)
        {
            string strKernelFileName = strProjectDirectory + strKernelName + ".cl";
            return LoadCode(strKernelFileName, ref strCLData, ref strLastCLFile, "CL");
        }

        //! @brief clear the code viewer of all loaded data
        public void Clear()
        {
            // disable our combo box
            codeViewerComboBox.Enabled = false;

            // clear selection text
            codeViewerComboBox.Text = string.Empty;

            // remove all text
            codeViewerComboBox.Items.Clear();

            // clear our text box
            codeViewerTextBox.Clear();

            // we couldn't find any previously written kernel files
            codeViewerTextBox.AppendText("Unable to load any kernel files");
        }

        #region Private Member Function

        //! @brief use this loader to do the heavy lifting for each kernel file
        //!
        //! @param strKernelFileName the kernel file to load
        //! @param strFileData where to copy the data into
        //! @param strCachedFileName 
        //! @param strFileTypeIdent
        //!
        //! @return did the file get loaded
        private bool LoadCode(string strKernelFileName, ref string strFileData, ref string strCachedFileName, string strFileTypeIdent)
        {
            // first, check if there's such a file
            if (!File.Exists(strKernelFileName))
            {
                strCachedFileName = string.Empty;
                strFileData = string.Empty;

                // turn off the respective combo box item
                if (codeViewerComboBox.Items.Contains(strFileTypeIdent))
                {
                    // remove this item
                    codeViewerComboBox.Items.Remove(strFileTypeIdent);

                    // there must be at least one item in combo box, 
                    // otherwise we need clear this code viewer.
                    if (codeViewerComboBox.Items.Count == 0)
                    {
                        Clear();
                    }
                }
                return false;
            }

            // first see if the combo box has our item
            if (false == codeViewerComboBox.Items.Contains(strFileTypeIdent))
            {
                // otherwise enable the code viewer
                codeViewerComboBox.Enabled = true;

                // add this kernel file type to the combo box
                codeViewerComboBox.Items.Add(strFileTypeIdent);
            }

            // do a file end query to check our cache
            if (HasFileBeenLoaded(strKernelFileName))
            {
                // return now
                return true;
            }

            using (System.IO.StreamReader theFile = new System.IO.StreamReader(strKernelFileName))
            {
                strFileData = theFile.ReadToEnd();
            }

            // show the bits we loaded
            ShowCode(strFileData);

            // see if the file has some content
            if (false == string.IsNullOrEmpty(strFileData))
            {
                // select this type by default
                codeViewerComboBox.SelectedIndex = codeViewerComboBox.Items.IndexOf(strFileTypeIdent);
                strCachedFileName = strKernelFileName;
                return true;
            }

            return false;
        }

        //! @brief check to see if this file has been loaded yet
        //!
        //! @param strFile the file to test
        //!
        //! @return was the file loaded
        private bool HasFileBeenLoaded(string strFile)
        {
            // not currently used
            return false;
        }

        //! @brief show the code to the view to the user
        //!
        //! @param strFileData the data to use
        private void ShowCode(string strFileData)
        {
            // clear the text box first
            codeViewerTextBox.Clear();

            // check to see if we have any data saved
            if (false == string.IsNullOrEmpty(strFileData))
            {
                // now add the data to our text editing box
                codeViewerTextBox.AppendText(strFileData);
            }

            // move back to the top
            codeViewerTextBox.SelectionStart = 0;

            // scroll to the caret
            codeViewerTextBox.ScrollToCaret();

            codeViewerTextBox.Refresh();
        }

        #region Event Handlers

        //! @brief Message Handler for the combo box
        //!
        //! @param sender ignored
        //! @param e ignored
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (codeViewerComboBox.SelectedItem == null)
            {
                return;
            }

            string strKernelType = codeViewerComboBox.SelectedItem.ToString();
            if ("ISA" == strKernelType)
            {
                ShowCode(strISAData);
            }
            else if ("IL" == strKernelType)
            {
                ShowCode(strILData);
            }
            else if ("CL" == strKernelType)
            {
                ShowCode(strCLData);
            }
            else if ("DXASM" == strKernelType)
            {
                ShowCode(strASMData);
            }
        }

        private void TextBox_MenuRightClickCopy(object sender, EventArgs e)
        {
            codeViewerTextBox.Copy();
        }

        private void TextBox_MenuRightClickSelectAll(object sender, EventArgs e)
        {
            codeViewerTextBox.SelectAll();
        }
        #endregion Event Handlers
        #endregion Private Member Functions

        #region Dispose Implementation

        //! @brief Clean up any resources being used.
        //!
        //! @param disposing
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion Dispose Implementation

        #region Windows Form Designer Generated Code

        //! @brief Required method for Designer support 
        //!
        //! @warning Do not modify the contents of this method with the
        //! code editor.
        private void InitializeComponent()
        {
            this.codeViewerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.codeViewerTextBox = new System.Windows.Forms.RichTextBox();
            this.cm = new System.Windows.Forms.ContextMenu();
            this.copyMenuItem = new System.Windows.Forms.MenuItem();
            this.selectAllMenuItem = new System.Windows.Forms.MenuItem();
            this.codeViewerComboBox = new System.Windows.Forms.ComboBox();
            this.codeViewerTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // codeViewerTableLayoutPanel
            // 
            this.codeViewerTableLayoutPanel.ColumnCount = 1;
            this.codeViewerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.codeViewerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.codeViewerTableLayoutPanel.Controls.Add(this.codeViewerTextBox, 0, 1);
            this.codeViewerTableLayoutPanel.Controls.Add(this.codeViewerComboBox, 0, 0);
            this.codeViewerTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.codeViewerTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.codeViewerTableLayoutPanel.Name = "codeViewerTableLayoutPanel";
            this.codeViewerTableLayoutPanel.RowCount = 2;
            this.codeViewerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.codeViewerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.codeViewerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.codeViewerTableLayoutPanel.Size = new System.Drawing.Size(150, 170);
            this.codeViewerTableLayoutPanel.TabIndex = 0;
            // 
            // codeViewerTextBox
            // 
            this.codeViewerTextBox.BackColor = System.Drawing.Color.White;
            this.codeViewerTextBox.ContextMenu = this.cm;
            this.codeViewerTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.codeViewerTextBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.codeViewerTextBox.Location = new System.Drawing.Point(3, 28);
            this.codeViewerTextBox.Name = "codeViewerTextBox";
            this.codeViewerTextBox.ReadOnly = true;
            this.codeViewerTextBox.Size = new System.Drawing.Size(144, 139);
            this.codeViewerTextBox.TabIndex = 0;
            this.codeViewerTextBox.Text = "";
            // 
            // cm
            // 
            this.cm.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.copyMenuItem,
            this.selectAllMenuItem});
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Index = 0;
            this.copyMenuItem.Text = "Copy        Ctrl+C";
            this.copyMenuItem.Click += new System.EventHandler(this.TextBox_MenuRightClickCopy);
            // 
            // selectAllMenuItem
            // 
            this.selectAllMenuItem.Index = 1;
            this.selectAllMenuItem.Text = "Select All  Ctrl+A";
            this.selectAllMenuItem.Click += new System.EventHandler(this.TextBox_MenuRightClickSelectAll);
            // 
            // codeViewerComboBox
            // 
            this.codeViewerComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.codeViewerComboBox.FormattingEnabled = true;
            this.codeViewerComboBox.Location = new System.Drawing.Point(3, 3);
            this.codeViewerComboBox.Name = "codeViewerComboBox";
            this.codeViewerComboBox.Size = new System.Drawing.Size(144, 21);
            this.codeViewerComboBox.TabIndex = 1;
            this.codeViewerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.codeViewerComboBox.SelectedIndexChanged += new System.EventHandler(this.ComboBox_SelectedIndexChanged);
            // 
            // CodeViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.codeViewerTableLayoutPanel);
            this.Name = "CodeViewerControl";
            this.Size = new System.Drawing.Size(150, 170);
            this.codeViewerTableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
