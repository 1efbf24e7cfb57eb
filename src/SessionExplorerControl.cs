/*
 * Hosts a SessionExplorer tree that fills the control and runs its label editing in two passes.
 * The first BeforeLabelEdit is cancelled while CanEditNodeLabel supplies the text to edit. A 10 ms
 * timer then swaps that text into the node and starts the real edit. AfterLabelEdit hands the
 * trimmed label to RenameNode and restores the displayed text on failure or cancel. The timerEdit
 * flag and savedNodeText field carry state between these three handlers.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace LorbeVan.CLProfiler
{
    public class SessionExplorerControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private SessionExplorer sessionExplorer;
        private Timer editTimer;
        /// <summary>
        /// Set only by EditTimer_Tick so that the next BeforeLabelEdit lets the edit through; that
        /// handler clears it again.
        /// </summary>
        private bool timerEdit;
        /// <summary>
        /// Holds the text to edit from the first BeforeLabelEdit until the tick, and after the tick
        /// holds the node's displayed text for restoring.
        /// </summary>
        private string savedNodeText;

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
            this.sessionExplorer = new SessionExplorer();
            this.editTimer = new Timer(this.components);
            this.SuspendLayout();

            // 
            // sessionExplorer
            // 
            this.sessionExplorer.Dock = DockStyle.Fill;
            this.sessionExplorer.ImageIndex = 0;
            this.sessionExplorer.SelectedImageIndex = 0;
            this.sessionExplorer.LabelEdit = true;
            this.sessionExplorer.Location = new System.Drawing.Point(0, 0);
            this.sessionExplorer.Name = "sessionExplorer";
            this.sessionExplorer.AfterLabelEdit += SessionExplorer_AfterLabelEdit;
            this.sessionExplorer.BeforeLabelEdit += SessionExplorer_BeforeLabelEdit;
            this.sessionExplorer.Size = new System.Drawing.Size(150, 150);
            this.sessionExplorer.TabIndex = 0;
            // 
            // editTimer
            // 
            this.editTimer.Interval = 10;
            this.editTimer.Tick += EditTimer_Tick;
            // 
            // SessionExplorerControl
            // 
            this.Controls.Add(this.sessionExplorer);
            this.Name = "SessionExplorerControl";
            
            this.ResumeLayout(false);
        }

        #endregion

        public SessionExplorerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the session explorer
        /// </summary>
        public SessionExplorer SessionExplorer
        {
            get
            {
                return this.sessionExplorer;
            }
        }

        protected override bool CanEnableIme
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clear all the sessions and reset session manager
        /// </summary>
        /// <param name="strError">out {string} error message</param>
        /// <returns>out {bool} returns true if all sessions are closed sucessfully</returns>
        public bool ClearSessionExplorer(out string strError)
        {
            // The tree is emptied before the sessions are removed, and the returned result
            // reflects only RemoveAllSessions.
            this.sessionExplorer.Clear();
            return SessionManager.Instance.RemoveAllSessions(out strError);
        }

        public SessionTreeNode AddSession(Session session)
        {
            SessionTreeNode sessionNode = this.sessionExplorer.AddSessionNode(session);
            this.sessionExplorer.SelectedNode = sessionNode;
            return sessionNode;
        }

        [System.Security.Permissions.UIPermission(System.Security.Permissions.SecurityAction.LinkDemand, Window = System.Security.Permissions.UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogChar(char charCode)
        {
            // Space always goes to the base handling; any other character counts as handled when
            // ProcessMnemonic accepts it.
            if (charCode == ' ' || !this.ProcessMnemonic(charCode))
            {
                return base.ProcessDialogChar(charCode);
            }
            return true;
        }

        private void SessionExplorer_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (!this.timerEdit)
            {
                // The first request is always cancelled; editing restarts from the timer only if
                // CanEditNodeLabel allows it.
                e.CancelEdit = true;
                if (this.sessionExplorer.CanEditNodeLabel(e.Node, out this.savedNodeText))
                {
                    this.editTimer.Start();
                }
            }
            else
            {
                this.timerEdit = false;
            }
        }

        private void SessionExplorer_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            //Cancel the edit if the label is invalid...also this function will be called again with null
            if (e.Label != null)
            {
                string strError = string.Empty;

                // Cancelling keeps the tree from applying the typed label, so renaming is left to
                // RenameNode.
                e.CancelEdit = true;
                if (!this.sessionExplorer.RenameNode(e.Node, e.Label.Trim(), ref strError))
                {
                    MessageBox.Show(string.Format("Unable to rename session: {0}", strError), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Node.Text = this.savedNodeText;
                    // Restarting the edit passes through BeforeLabelEdit again with timerEdit
                    // clear, so the whole deferred cycle repeats.
                    e.Node.BeginEdit();
                }
            }
            else
            {
                // A null label means no new text was committed, so the displayed text swapped out
                // by the tick is put back.
                e.Node.Text = this.savedNodeText;
            }
        }

        /// <summary>
        /// EditTimer_Tick to enable the edit mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditTimer_Tick(object sender, EventArgs e)
        {
            this.editTimer.Stop();
            this.timerEdit = true;
            string textToEdit = this.savedNodeText;
            // Swaps the texts so the node shows the editable text and savedNodeText keeps the
            // displayed one for AfterLabelEdit to restore.
            this.savedNodeText = this.sessionExplorer.SelectedNode.Text;
            this.sessionExplorer.SelectedNode.Text = textToEdit;
            this.sessionExplorer.SelectedNode.BeginEdit();
        }
    }
}
