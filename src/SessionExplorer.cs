/*
 * A TreeView that shows profiling sessions as children of top-level group nodes, one group per
 * session GroupName, with an icon chosen by the session's profile type. groupNameNodeMap lets
 * sessions with the same group share one node. RemoveNode drops a group node and its map entry
 * once its last session is removed. Right-clicking a session node opens a Rename/Delete/Open
 * Folder menu, and F2 and Delete do the same rename and delete. A confirmed delete raises
 * SessionNodeRemoved. AddSessionNodeAsync moves its work onto the UI thread before adding a node,
 * then raises SessionNodeAddedAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LorbeVan.CLProfiler
{
    public class SessionExplorer : TreeView
    {
        /// <summary>
        /// These indices must match the order in which the constructor adds the icons: project icon
        /// 0, counter icon 1, trace icon 2.
        /// </summary>
        private const int APITRACEIMAGEINDEX = 2;
        private const int PCIMAGEINDEX = 1;
        private const int GROUPIMAGEINDEX = 0;
        /// <summary>
        /// Entries are added only by AddGroup and removed only by RemoveNode and Clear, so the map
        /// tracks exactly the top-level group nodes.
        /// </summary>
        private Dictionary<string, TreeNode> groupNameNodeMap = new Dictionary<string, TreeNode>();
        private ContextMenu myMenu;

        public SessionExplorer()
        {
            ImageList = new ImageList();

            Bitmap projectIcon = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.ProjectIcon.ico"));
            Bitmap perfcounterIcon = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.PCounter.ico"));
            Bitmap apiTraceIcon = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.APITrace.ico"));

            // Adding order sets the image indices used by the constants above.
            ImageList.Images.Add(projectIcon);
            ImageList.Images.Add(perfcounterIcon);            
            ImageList.Images.Add(apiTraceIcon);

            MenuItem renameSessionMenu = new MenuItem("Rename Session", MenuItemClick_RenameSessionNode);
            MenuItem deleteSessionMenu = new MenuItem("Delete Session", MenuItemClick_DeleteSessionNode);
            MenuItem openFolderMenu = new MenuItem("Open Containing Folder", MenuItemClick_OpenFolder);
            myMenu = new System.Windows.Forms.ContextMenu(new MenuItem[] { renameSessionMenu, deleteSessionMenu, openFolderMenu });
            // The menu is shown from MouseUp, not through the ContextMenu property, so it appears
            // only over session nodes.
            this.MouseUp += new MouseEventHandler(this.SessionExplorer_MouseUp);
            this.KeyDown += new KeyEventHandler(this.SessionExplorer_KeyDown);
        }

        public event OnSessionNodeRemoved SessionNodeRemoved;

        public event OnSessionNodeAddedAsync SessionNodeAddedAsync;

        public bool IsSessionNode(TreeNode node)
        {
            return node is SessionTreeNode;
        }

        public void Clear()
        {
            this.Nodes.Clear();
            this.groupNameNodeMap.Clear();
        }

        /// <summary>
        /// Finds the node by rebuilding its label from Name plus a profile suffix, e.g. "Run1" with
        /// ptAPITrace gives "Run1 - Application Trace". Any other profile type adds no suffix. If
        /// several children share that label, the last one is removed. Unlike a delete from the UI,
        /// SessionNodeRemoved is not raised.
        /// </summary>
        public bool RemoveSession(Session session)
        {
            string groupName = session.GroupName;

            if (this.groupNameNodeMap.ContainsKey(groupName))
            {
                TreeNode groupNode = this.groupNameNodeMap[groupName];

                string profileString = string.Empty;

                if (session.ProfileType == ProfileType.ptAPITrace)
                {
                    profileString = " - Application Trace";
                }                
                else if (session.ProfileType == ProfileType.ptPerformance)
                {
                    profileString = " - GPU Performance Counters";
                }

                string nodeName = session.Name + profileString;
                TreeNode sessionNode = null;

                foreach (TreeNode node in groupNode.Nodes)
                {
                    if (node.Text == nodeName)
                    {
                        sessionNode = node;
                    }
                }

                if (sessionNode == null)
                {
                    return false;
                }
                else
                {
                    RemoveNode(sessionNode);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the node on the calling thread, returns it and raises no event, unlike
        /// AddSessionNodeAsync.
        /// </summary>
        public SessionTreeNode AddSessionNode(Session session)
        {
            TreeNode groupNode = null;

            if (this.groupNameNodeMap.ContainsKey(session.GroupName))
            {
                groupNode = this.groupNameNodeMap[session.GroupName];
            }
            else
            {
                groupNode = AddGroup(session.GroupName);
            }

            SessionTreeNode sessionNode = new SessionTreeNode(session);
            // ptAPITrace sessions get the trace icon, and every other type gets the counter icon.
            sessionNode.ImageIndex = sessionNode.SelectedImageIndex = GetImageIndex(session.ProfileType);
            groupNode.Nodes.Add(sessionNode);

            return sessionNode;
        }

        public void AddSessionNodeAsync(Session session)
        {
            // When called from another thread, the method posts itself to the UI thread with
            // BeginInvoke and returns at once. The node is added later, and the event is raised
            // then.
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate()
                {
                    this.AddSessionNodeAsync(session);
                };
                this.BeginInvoke(method);
                return;
            }

            TreeNode groupNode = null;

            if (this.groupNameNodeMap.ContainsKey(session.GroupName))
            {
                groupNode = this.groupNameNodeMap[session.GroupName];
            }
            else
            {
                groupNode = AddGroup(session.GroupName);
            }

            SessionTreeNode sessionNode = new SessionTreeNode(session);
            sessionNode.ImageIndex = sessionNode.SelectedImageIndex = GetImageIndex(session.ProfileType);
            groupNode.Nodes.Add(sessionNode);

            // The method returns nothing, so handlers of this event are the only place the new
            // node can be obtained.
            if (null != SessionNodeAddedAsync)
            {
                SessionNodeAddedAsync(sessionNode);
            }
        }

        /// <summary>
        /// Only session nodes may be edited. The text offered for editing is the session's
        /// DisplayName.
        /// </summary>
        public bool CanEditNodeLabel(TreeNode node, out string nodeText)
        {
            if (node is SessionTreeNode)
            {
                SessionTreeNode sessionNode = node as SessionTreeNode;
                nodeText = sessionNode.Session.DisplayName;
                return true;
            }
            else
            {
                nodeText = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Rejects non-session nodes and empty names. Otherwise it sets DisplayName and saves it
        /// through UpdatePropertiesSection, which supplies errorMessage on failure.
        /// </summary>
        public bool RenameNode(TreeNode node, string nodeText, ref string errorMessage)
        {
            if (!(node is SessionTreeNode))
            {
                errorMessage = "Node cannot be renamed";
                return false;
            }

            if (string.IsNullOrEmpty(nodeText))
            {
                errorMessage = "Session name cannot be blank";
                return false;
            }
            else
            {
                SessionTreeNode sessionNode = node as SessionTreeNode;
                string oldName = sessionNode.Session.DisplayName;
                sessionNode.Session.DisplayName = nodeText;

                bool result = sessionNode.Session.UpdatePropertiesSection(ref errorMessage);

                if (result)
                {
                    sessionNode.Update();
                }
                else
                {
                    // If the save fails, the old name is restored so the session matches what was
                    // last saved.
                    sessionNode.Session.DisplayName = oldName;
                }

                return result;
            }
        }

        private void MenuItemClick_DeleteSessionNode(object sender, EventArgs e)
        {
            this.DeleteSelectedSession();
        }

        private void MenuItemClick_RenameSessionNode(object sender, EventArgs e)
        {
            this.RenameSelectedSession();
        }

        private void MenuItemClick_OpenFolder(object sender, EventArgs e)
        {
            if (this.SelectedNode == null || ((this.SelectedNode is SessionTreeNode) == false))
            {
                return;
            }

            SessionTreeNode sessionNode = (SessionTreeNode)this.SelectedNode;

            // Backslashes become forward slashes so one LastIndexOf finds the last separator; e.g.
            // "C:\out\run1.csv" gives "C:/out/".
            string sessionFile = sessionNode.Session.OutputFileName.Replace('\\', '/');

            int slashIndex = sessionFile.LastIndexOf('/');

            // With no separator the whole file name is kept, and the folder opens only if
            // Directory.Exists accepts that path.
            if (slashIndex >= 0)
            {
                sessionFile = sessionFile.Substring(0, slashIndex+1);                
            }

            if (Directory.Exists(sessionFile))
            {
                Process.Start(sessionFile);
            }
        }

        void SessionExplorer_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Point clickedPoint = new Point(e.X, e.Y);
                // Mouse event coordinates are client coordinates, which GetNodeAt expects.
                TreeNode selectedNode = this.GetNodeAt(clickedPoint);

                if (selectedNode != null && this.IsSessionNode(selectedNode) == true)
                {
                    // The clicked node is selected first because every menu handler acts on
                    // SelectedNode.
                    this.SelectedNode = selectedNode;
                    myMenu.Show(this, clickedPoint);
                }
            }
        }

        private void RemoveNode(TreeNode node)
        {
            TreeNode parentNode = node.Parent;
            node.Remove();

            // An emptied group is removed along with its map entry. The lookup works because
            // AddGroup gives the node its group name as text.
            if (parentNode!=null && parentNode.Nodes.Count == 0)
            {
                parentNode.Remove();
                this.groupNameNodeMap.Remove(parentNode.Text);
            }
        }

        private int GetImageIndex(ProfileType type)
        {
            if (type == ProfileType.ptAPITrace)
            {
                return SessionExplorer.APITRACEIMAGEINDEX;
            }
            else
            {
                return SessionExplorer.PCIMAGEINDEX;
            }
        }

        private TreeNode AddGroup(string groupName)
        {
            // The same image is used whether or not the group is selected.
            TreeNode groupNode = new TreeNode(groupName, SessionExplorer.GROUPIMAGEINDEX, SessionExplorer.GROUPIMAGEINDEX);

            this.Nodes.Add(groupNode);

            // Dictionary.Add throws on a duplicate name, so both callers first check ContainsKey.
            this.groupNameNodeMap.Add(groupName, groupNode);

            return groupNode;
        }

        private void DeleteSelectedSession()
        {
            if (this.SelectedNode == null || ((this.SelectedNode is SessionTreeNode) == false))
            {
                return;
            }

            SessionTreeNode sessionNode = (SessionTreeNode)this.SelectedNode;
            // The node is removed and the event raised only when the user answers Yes. Handlers
            // receive the node after it has left the tree.
            if (DialogResult.Yes == MessageBox.Show(string.Format("Are you sure you want to delete {0}?", sessionNode.Name), "Delete session", MessageBoxButtons.YesNo))
            {
                RemoveNode(sessionNode);

                if (null != this.SessionNodeRemoved)
                {
                    this.SessionNodeRemoved(this, sessionNode);
                }
            }
        }

        private void RenameSelectedSession()
        {
            if (this.SelectedNode == null || ((this.SelectedNode is SessionTreeNode) == false))
            {
                return;
            }

            this.SelectedNode.BeginEdit();
        }
        
        private void SessionExplorer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.DeleteSelectedSession();
                // Marking the key handled keeps the TreeView from processing Delete or F2 any
                // further.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F2)
            {
                this.RenameSelectedSession();
                e.Handled = true;
            }
        }
    }
}
