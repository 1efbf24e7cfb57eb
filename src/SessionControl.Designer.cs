namespace LorbeVan.CLProfiler
{
    partial class SessionControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.sessionDataGrid = new System.Windows.Forms.DataGridView();
            this.mainTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttonFlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.excelButton = new System.Windows.Forms.Button();
            this.viewGroupBox = new System.Windows.Forms.GroupBox();
            this.showKernelDispatchCB = new System.Windows.Forms.CheckBox();
            this.showDataTransferCB = new System.Windows.Forms.CheckBox();
            this.showZeroColumnCB = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sessionDataGrid)).BeginInit();
            this.mainTablePanel.SuspendLayout();
            this.buttonFlowPanel.SuspendLayout();
            this.viewGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // sessionDataGrid
            // 
            this.sessionDataGrid.AllowUserToAddRows = false;
            this.sessionDataGrid.AllowUserToDeleteRows = false;
            this.sessionDataGrid.AllowUserToOrderColumns = true;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightBlue;
            this.sessionDataGrid.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.sessionDataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sessionDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.sessionDataGrid.Location = new System.Drawing.Point(3, 63);
            this.sessionDataGrid.Name = "sessionDataGrid";
            this.sessionDataGrid.ReadOnly = true;
            this.sessionDataGrid.RowHeadersWidth = 50;
            this.sessionDataGrid.ShowEditingIcon = false;
            this.sessionDataGrid.Size = new System.Drawing.Size(542, 291);
            this.sessionDataGrid.TabIndex = 0;
            this.sessionDataGrid.Sorted += new System.EventHandler(this.SessionDataGrid_Sorted);
            // 
            // mainTablePanel
            // 
            this.mainTablePanel.ColumnCount = 1;
            this.mainTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainTablePanel.Controls.Add(this.sessionDataGrid, 0, 1);
            this.mainTablePanel.Controls.Add(this.buttonFlowPanel, 0, 0);
            this.mainTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTablePanel.Location = new System.Drawing.Point(0, 0);
            this.mainTablePanel.Name = "mainTablePanel";
            this.mainTablePanel.RowCount = 2;
            this.mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainTablePanel.Size = new System.Drawing.Size(548, 357);
            this.mainTablePanel.TabIndex = 1;
            // 
            // buttonFlowPanel
            // 
            this.buttonFlowPanel.Controls.Add(this.excelButton);
            this.buttonFlowPanel.Controls.Add(this.viewGroupBox);
            this.buttonFlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlowPanel.Location = new System.Drawing.Point(3, 3);
            this.buttonFlowPanel.Name = "buttonFlowPanel";
            this.buttonFlowPanel.Size = new System.Drawing.Size(542, 54);
            this.buttonFlowPanel.TabIndex = 1;
            // 
            // excelButton
            // 
            this.excelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.excelButton.Enabled = false;
            this.excelButton.Location = new System.Drawing.Point(3, 3);
            this.excelButton.MaximumSize = new System.Drawing.Size(150, 50);
            this.excelButton.MinimumSize = new System.Drawing.Size(100, 23);
            this.excelButton.Name = "excelButton";
            this.excelButton.Size = new System.Drawing.Size(100, 50);
            this.excelButton.TabIndex = 0;
            this.excelButton.Text = "Launch CSV";
            this.excelButton.UseVisualStyleBackColor = true;
            // 
            // viewGroupBox
            // 
            this.viewGroupBox.AutoSize = true;
            this.viewGroupBox.Controls.Add(this.showKernelDispatchCB);
            this.viewGroupBox.Controls.Add(this.showDataTransferCB);
            this.viewGroupBox.Controls.Add(this.showZeroColumnCB);
            this.viewGroupBox.Location = new System.Drawing.Point(109, 3);
            this.viewGroupBox.Name = "viewGroupBox";
            this.viewGroupBox.Size = new System.Drawing.Size(422, 53);
            this.viewGroupBox.TabIndex = 3;
            this.viewGroupBox.TabStop = false;
            this.viewGroupBox.Text = "View Options";
            // 
            // showKernelDispatchCB
            // 
            this.showKernelDispatchCB.AutoSize = true;
            this.showKernelDispatchCB.Checked = true;
            this.showKernelDispatchCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showKernelDispatchCB.Location = new System.Drawing.Point(285, 17);
            this.showKernelDispatchCB.Name = "showKernelDispatchCB";
            this.showKernelDispatchCB.Size = new System.Drawing.Size(131, 17);
            this.showKernelDispatchCB.TabIndex = 2;
            this.showKernelDispatchCB.Text = "Show Kernel Dispatch";
            this.showKernelDispatchCB.UseVisualStyleBackColor = true;
            this.showKernelDispatchCB.CheckedChanged += new System.EventHandler(this.ShowKernelDispatchCB_CheckedChanged);
            // 
            // showDataTransferCB
            // 
            this.showDataTransferCB.AutoSize = true;
            this.showDataTransferCB.Checked = true;
            this.showDataTransferCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showDataTransferCB.Location = new System.Drawing.Point(144, 17);
            this.showDataTransferCB.Name = "showDataTransferCB";
            this.showDataTransferCB.Size = new System.Drawing.Size(121, 17);
            this.showDataTransferCB.TabIndex = 1;
            this.showDataTransferCB.Text = "Show Data Transfer";
            this.showDataTransferCB.UseVisualStyleBackColor = true;
            this.showDataTransferCB.CheckedChanged += new System.EventHandler(this.ShowDataTransferCB_CheckedChanged);
            // 
            // showZeroColumnCB
            // 
            this.showZeroColumnCB.AutoSize = true;
            this.showZeroColumnCB.Checked = true;
            this.showZeroColumnCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showZeroColumnCB.Location = new System.Drawing.Point(7, 17);
            this.showZeroColumnCB.Name = "showZeroColumnCB";
            this.showZeroColumnCB.Size = new System.Drawing.Size(116, 17);
            this.showZeroColumnCB.TabIndex = 0;
            this.showZeroColumnCB.Text = "Show Zero Column";
            this.showZeroColumnCB.UseVisualStyleBackColor = true;
            this.showZeroColumnCB.CheckedChanged += new System.EventHandler(this.ShowZeroColumnCB_CheckedChanged);
            // 
            // SessionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainTablePanel);
            this.MinimumSize = new System.Drawing.Size(510, 0);
            this.Name = "SessionControl";
            this.Size = new System.Drawing.Size(548, 357);
            ((System.ComponentModel.ISupportInitialize)(this.sessionDataGrid)).EndInit();
            this.mainTablePanel.ResumeLayout(false);
            this.buttonFlowPanel.ResumeLayout(false);
            this.buttonFlowPanel.PerformLayout();
            this.viewGroupBox.ResumeLayout(false);
            this.viewGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView sessionDataGrid;
        private System.Windows.Forms.Button excelButton;
        private System.Windows.Forms.TableLayoutPanel mainTablePanel;
        private System.Windows.Forms.FlowLayoutPanel buttonFlowPanel;
        private System.Windows.Forms.GroupBox viewGroupBox;
        private System.Windows.Forms.CheckBox showDataTransferCB;
        private System.Windows.Forms.CheckBox showZeroColumnCB;
        private System.Windows.Forms.CheckBox showKernelDispatchCB;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
