/*
 * Implements a TreeView that draws its own three-state check boxes as node images and keeps a
 * count of checked leaf nodes. Each node's image index is its check state. A click on a check
 * image goes through SetCheckState, which pushes the new state down to every descendant,
 * recomputes each ancestor from its children, then raises SelectionChangedEvent. A name-to-node
 * map is filled by every AddNode overload and emptied by Clear. Mouse moves drive a single
 * control-wide tooltip and record the position that the expand and collapse handlers test.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System;


namespace LorbeVan.CLProfiler
{
   public class SelectableTreeView : TreeView
   {
      /// <summary>
      /// These values are positions in treeControlImages, so they must follow the order of the
      /// three Images.Add calls in the constructor.
      /// </summary>
      const int CHECKSTATEUNCHECKED = 0;          // index for the unchecked image
      const int CHECKSTATEPARTIALCHECKED = 1;     // index for the partially checked image
      const int CHECKSTATECHECKED = 2;            // index for the checked image
      private string lastToolTipDesc;             // last description of tooltip shown
      private ToolTip toolTip;                    // tooltip for nodes
      public event OnSelectionChanged SelectionChangedEvent;   // event to call if selection in the tree changes
      ImageList treeControlImages = new ImageList();     // the images of the various states in the tree
      /// <summary>
      /// Saved on every mouse move because the BeforeExpand and BeforeCollapse arguments carry no
      /// mouse location; those handlers hit-test this point instead.
      /// </summary>
      Point movedMousePosition = new Point();            // the last position of the mouse
      Dictionary<string, TreeNode> treeNodeMap = new Dictionary<string, TreeNode>();         // map of names to nodes

      /// <summary>
      /// Counts checked leaf nodes only; parents are never counted. After construction it changes
      /// only in PropagateDown and Clear. Example: checking a parent with three unchecked leaves
      /// raises it by 3.
      /// </summary>
      public int NumSelected { get; private set; }             // number of nodes selected

      //--------------------------------------------------------------------------
      // constructor
      //--------------------------------------------------------------------------
      public SelectableTreeView()
         : base()
      {
         // The delays are in milliseconds: a tooltip stays up to 20 seconds, appears after a
         // quarter second, and the next one appears 50 ms after the mouse moves to it.
         toolTip = new ToolTip();
         toolTip.AutoPopDelay = 20000;
         toolTip.InitialDelay = 250;
         toolTip.ReshowDelay = 50;
         NumSelected = 0;
         treeControlImages.Images.Add(Resources.CheckBoxUnchecked);
         treeControlImages.Images.Add(Resources.CheckBoxPartialChecked);
         treeControlImages.Images.Add(Resources.CheckBoxChecked);
         ImageList = treeControlImages;
         ImageIndex = CHECKSTATEUNCHECKED;
         SelectedImageIndex = CHECKSTATEUNCHECKED;
         BeforeExpand += SelectableTreeView_BeforeExpand;
         BeforeCollapse += SelectableTreeView_BeforeCollapse;
         MouseMove += SelectableTreeView_MouseMove;
         MouseClick += SelectableTreeView_MouseClick;
         SelectionChangedEvent = null;
      }

      //--------------------------------------------------------------------------
      // returns true if a node is checked
      //--------------------------------------------------------------------------
      public static bool IsNodeChecked(TreeNode node)
      {
         // Only the fully checked state counts; a partially checked parent returns false.
         return node.ImageIndex == CHECKSTATECHECKED;
      }

      //--------------------------------------------------------------------------
      // add a node to the list
      //--------------------------------------------------------------------------
      public TreeNode AddNode(string strName, string strDesc)
      {
         // The name serves as Name, Text and map key. Dictionary.Add throws ArgumentException for
         // a name already in treeNodeMap anywhere in the tree, so names must be unique across the
         // whole tree, not just among siblings.
         TreeNode newNode = new TreeNode(strName, CHECKSTATEUNCHECKED, CHECKSTATEUNCHECKED);
         newNode.Name = newNode.Text = strName;
         newNode.ToolTipText = strDesc;
         Nodes.Add(newNode);
         treeNodeMap.Add(strName, newNode);
         return newNode;
      }

      //--------------------------------------------------------------------------
      // add a node to the list
      //--------------------------------------------------------------------------
      public TreeNode AddNode(string strName)
      {
         TreeNode newNode = new TreeNode(strName, CHECKSTATEUNCHECKED, CHECKSTATEUNCHECKED);
         newNode.Name = newNode.Text = strName;
         Nodes.Add(newNode);
         treeNodeMap.Add(strName, newNode);
         return newNode;
      }

      //--------------------------------------------------------------------------
      // add a node to the list
      //--------------------------------------------------------------------------
      public TreeNode AddNode(TreeNode parent, string strName)
      {
         TreeNode newNode = new TreeNode(strName, CHECKSTATEUNCHECKED, CHECKSTATEUNCHECKED);
         newNode.Name = newNode.Text = strName;
         parent.Nodes.Add(newNode);
         treeNodeMap.Add(strName, newNode);
         return newNode;
      }

      //--------------------------------------------------------------------------
      // add a node to the list
      //--------------------------------------------------------------------------
      public TreeNode AddNode(TreeNode parent, string strName, string strDesc)
      {
         TreeNode newNode = new TreeNode(strName, CHECKSTATEUNCHECKED, CHECKSTATEUNCHECKED);
         newNode.Name = newNode.Text = strName;
         newNode.ToolTipText = strDesc;
         parent.Nodes.Add(newNode);
         treeNodeMap.Add(strName, newNode);
         return newNode;
      }

      //--------------------------------------------------------------------------
      // set the check state
      //--------------------------------------------------------------------------
      public void SetCheckState(TreeNode node, bool isChecked)
      {
         // The downward pass runs first so that, when PropagateUp compares node with its siblings,
         // node already carries its new image. The event fires only after both passes, so handlers
         // see the final states and NumSelected.
         PropagateDown(node, isChecked ? CHECKSTATECHECKED : CHECKSTATEUNCHECKED);
         PropagateUp(node, isChecked ? CHECKSTATECHECKED : CHECKSTATEUNCHECKED);
         if (null != SelectionChangedEvent)
            SelectionChangedEvent(node);
      }

      //--------------------------------------------------------------------------
      // get a node with a given name, null if no such node
      //--------------------------------------------------------------------------
      public TreeNode GetNodeByName(string strName)
      {
         if (treeNodeMap.ContainsKey(strName))
            return treeNodeMap[strName];
         else
            return null;
      }

      //--------------------------------------------------------------------------
      // clear all nodes
      //--------------------------------------------------------------------------
      public void Clear()
      {
         // Both collections and the counter are reset together; clearing only the nodes would
         // leave stale names that make later AddNode calls with those names throw.
         Nodes.Clear();
         treeNodeMap.Clear();
         NumSelected = 0;
      }

      //--------------------------------------------------------------------------
      // propagate a node's state to its children
      //--------------------------------------------------------------------------
      private void PropagateDown(TreeNode node, int checkStateImageIndex)
      {
         // Only leaves whose image actually changes adjust the count, so checking an already
         // checked branch leaves NumSelected unchanged. Example: checking a parent whose leaves
         // are A checked and B, C unchecked adds 2.
         if (0 == node.Nodes.Count && node.ImageIndex != checkStateImageIndex)
         {
            if (CHECKSTATECHECKED == checkStateImageIndex)
               ++NumSelected;
            else
               --NumSelected;
         }
         // Every node on the way down, leaf or not, gets the same index, including the starting
         // node. The partial state is never sent down, because SetCheckState passes only 0 or 2.
         node.ImageIndex = checkStateImageIndex;
         node.SelectedImageIndex = checkStateImageIndex;
         foreach (TreeNode child in node.Nodes)
         {
            PropagateDown(child, checkStateImageIndex);
         }
      }

      //--------------------------------------------------------------------------
      // propagate a node's state to its parent
      //--------------------------------------------------------------------------
      private void PropagateUp(TreeNode node, int checkStateImageIndex)
      {
         if (null != node.Parent)
         {
            // Compares every child of the parent, node included, with the new state. Example:
            // checking leaf A while its siblings B and C are unchecked gives the parent 1;
            // checking B and C as well gives it 2.
            bool allMatch = true;
            foreach (TreeNode child in node.Parent.Nodes)
            {
               if (child.ImageIndex != checkStateImageIndex)
               {
                  allMatch = false;
                  break;
               }
            }
            if (false == allMatch)
            {
               node.Parent.ImageIndex = CHECKSTATEPARTIALCHECKED;
               node.Parent.SelectedImageIndex = CHECKSTATEPARTIALCHECKED;
            }
            else
            {
               node.Parent.ImageIndex = checkStateImageIndex;
               node.Parent.SelectedImageIndex = checkStateImageIndex;
            }
            // Recurses with the original target state, so each grandparent is judged against that
            // same state. A partial parent never equals 0 or 2, which makes every ancestor above
            // it partial too.
            PropagateUp(node.Parent, checkStateImageIndex);
         }
      }

      //--------------------------------------------------------------------------
      // callback for handling node mouse over events
      //--------------------------------------------------------------------------
      private void SelectableTreeView_MouseMove(object sender, MouseEventArgs e)
      {
         movedMousePosition = e.Location;
         TreeViewHitTestInfo info = this.HitTest(e.Location);
         // The tooltip shows only over the label of a leaf; over a parent, an image or empty space
         // it is cleared.
         if (info.Location == TreeViewHitTestLocations.Label &&
             0 == info.Node.Nodes.Count)
         {
            string desc = info.Node.ToolTipText;
            // Setting the tooltip only when the text changes keeps repeated moves over one label
            // from re-setting it on each event.
            if (desc != lastToolTipDesc)
            {
               toolTip.SetToolTip(this, desc);
               lastToolTipDesc = desc;
            }
         }
         else
         {
            toolTip.SetToolTip(this, string.Empty);
            lastToolTipDesc = string.Empty;
         }
      }

      //--------------------------------------------------------------------------
      // prevent a node from collapsing if the mouse is over the checkbox
      //--------------------------------------------------------------------------
      private void SelectableTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
      {
         TreeViewHitTestInfo info = this.HitTest(movedMousePosition);
         // If the last recorded mouse position lies on a check image, the collapse is cancelled so
         // clicking the check box does not fold the node; BeforeExpand does the same for
         // expansion.
         if (info.Location == TreeViewHitTestLocations.Image)
         {
            e.Cancel = true;
         }
      }

      //--------------------------------------------------------------------------
      // prevent a node from expanding if the mouse is over the checkbox
      //--------------------------------------------------------------------------
      private void SelectableTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
      {
         TreeViewHitTestInfo info = this.HitTest(movedMousePosition);
         if (info.Location == TreeViewHitTestLocations.Image)
         {
            e.Cancel = true;
         }
      }

      //--------------------------------------------------------------------------
      // callback to handle mouse click on node
      //--------------------------------------------------------------------------
      private void SelectableTreeView_MouseClick(object sender, MouseEventArgs e)
      {
         TreeViewHitTestInfo info = this.HitTest(e.Location);
         if (info.Location == TreeViewHitTestLocations.Image)
         {
            // A partially checked node becomes fully checked on click, so a click never produces
            // the partial state directly; that state comes only from PropagateUp.
            if (info.Node.ImageIndex == CHECKSTATEUNCHECKED ||
                info.Node.ImageIndex == CHECKSTATEPARTIALCHECKED)
            {
               SetCheckState(info.Node, true);
            }
            else
            {
               SetCheckState(info.Node, false);
            }
            // Repaints the control, since the node, its descendants and its ancestors may all have
            // new images.
            this.Refresh();
         }
      }
   }
}
