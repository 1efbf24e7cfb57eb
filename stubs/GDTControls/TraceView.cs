/*
 * Stand-in, written from the project's callers, for the outside control library that can't be had
 * here: the trace view (timeline above, API trace grids and other pages in tabs below).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using AMD.GDTControls.Timeline;

namespace AMD.GDTControls.TraceView
{
    /// <summary>Whether selections follow each other between the timeline and the API trace grids; the package uses None.</summary>
    public enum TimelineAutoSyncMode
    {
        None
    }

    /// <summary>Marks a public property of an API trace row type as a grid column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TraceViewColumnAttribute : Attribute
    {
        public TraceViewColumnAttribute()
        {
            ColumnFillWeight = 100;
        }

        /// <summary>Relative width of the column.</summary>
        public int ColumnFillWeight { get; set; }

        /// <summary>Cells are links that raise TraceView.CellLinkClicked.</summary>
        public bool IsLinkColumn { get; set; }

        /// <summary>Header text; the property name when null.</summary>
        public string ColumnName { get; set; }

        /// <summary>Cells ask TraceView.GetCellValue for their value.</summary>
        public bool CallbackForValue { get; set; }
    }

    public class TraceViewGetAPIColorEventArgs : EventArgs
    {
        public TraceViewGetAPIColorEventArgs(object obj, System.Drawing.Color defaultColor)
        {
            Object = obj;
            DefaultColor = defaultColor;
            APIColor = defaultColor;
        }

        /// <summary>The row object.</summary>
        public object Object { get; private set; }

        public System.Drawing.Color DefaultColor { get; private set; }

        /// <summary>The colour of the row's text.</summary>
        public System.Drawing.Color APIColor { get; set; }
    }

    public class TraceViewSelectedCellEventArgs : EventArgs
    {
        public TraceViewSelectedCellEventArgs(int traceIndex, int selectedAPIIndex, int columnIndex)
        {
            TraceIndex = traceIndex;
            SelectedAPIIndex = selectedAPIIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>Index of the trace tab among the API trace tabs, in the order they were added.</summary>
        public int TraceIndex { get; private set; }

        /// <summary>Row index (0-based) in that trace.</summary>
        public int SelectedAPIIndex { get; private set; }

        public int ColumnIndex { get; private set; }
    }

    public class TraceViewGetCellValueEventArgs : EventArgs
    {
        public TraceViewGetCellValueEventArgs(int traceIndex, int selectedAPIIndex, int columnIndex, object value)
        {
            TraceIndex = traceIndex;
            SelectedAPIIndex = selectedAPIIndex;
            ColumnIndex = columnIndex;
            Value = value;
        }

        public int TraceIndex { get; private set; }

        public int SelectedAPIIndex { get; private set; }

        public int ColumnIndex { get; private set; }

        /// <summary>The value shown; the property's value unless a handler sets it.</summary>
        public object Value { get; set; }
    }

    /// <summary>A timeline item for one API call, APIIndex being its call index.</summary>
    public class APITimelineItem : TimelineItem
    {
        public APITimelineItem(TimelineBranch parent, int apiIndex, ulong startTime, ulong endTime)
            : base(parent, startTime, endTime)
        {
            APIIndex = apiIndex;
        }

        public int APIIndex { get; private set; }

        public override void GetToolTipItems(TimelineItemToolTip tooltip)
        {
            base.GetToolTipItems(tooltip);
            tooltip.Add("Call Index", APIIndex.ToString());
        }
    }

    /// <summary>The timeline (Panel1) above a tab control (Panel2) of API trace grids and other pages.</summary>
    public class TraceView : SplitContainer
    {
        private readonly TabControl tabs;
        private readonly List<TraceTab> traceTabs = new List<TraceTab>();

        public TraceView()
        {
            Timeline = new TimelineControl();
            Timeline.Dock = DockStyle.Fill;
            Panel1.Controls.Add(Timeline);
            tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            Panel2.Controls.Add(tabs);
        }

        public delegate void OnCellLinkClicked(object sender, TraceViewSelectedCellEventArgs e);

        public delegate void OnGetAPIColor(object sender, TraceViewGetAPIColorEventArgs e);

        public delegate void OnGetCellValue(object sender, TraceViewGetCellValueEventArgs e);

        /// <summary>A link cell of an API trace grid was clicked.</summary>
        public event OnCellLinkClicked CellLinkClicked;

        /// <summary>Asks the text colour of an API trace row.</summary>
        public event OnGetAPIColor GetAPIColor;

        /// <summary>Asks the value of a cell whose column has CallbackForValue.</summary>
        public event OnGetCellValue GetCellValue;

        public TimelineControl Timeline { get; private set; }

        public TimelineAutoSyncMode AutoSyncTimeline { get; set; }

        /// <summary>Shown on right-click of an API trace row, after the row is selected.</summary>
        public ContextMenu ApiTraceItemContextMenu { get; set; }

        /// <summary>The row object selected in the current API trace tab, or null.</summary>
        public object SelectedAPITraceObject
        {
            get
            {
                TraceTab trace = tabs.SelectedTab != null ? tabs.SelectedTab.Tag as TraceTab : null;
                if (trace == null)
                {
                    return null;
                }

                int row = -1;
                if (trace.Grid.SelectedRows.Count > 0)
                {
                    row = trace.Grid.SelectedRows[0].Index;
                }
                else if (trace.Grid.CurrentCell != null)
                {
                    row = trace.Grid.CurrentCell.RowIndex;
                }

                return row >= 0 && row < trace.Rows.Count ? trace.Rows[row] : null;
            }
        }

        public string SelectedTabText
        {
            get
            {
                return tabs.SelectedTab != null ? tabs.SelectedTab.Text : string.Empty;
            }
        }

        /// <summary>Removes every tab (pages added with AddTabPage are handed back, not disposed) and every timeline branch.</summary>
        public void Clear()
        {
            foreach (TabPage page in tabs.TabPages)
            {
                if (!(page.Tag is TraceTab))
                {
                    page.Controls.Clear();
                }
            }

            List<TabPage> pages = new List<TabPage>();
            foreach (TabPage page in tabs.TabPages)
            {
                pages.Add(page);
            }

            tabs.TabPages.Clear();
            foreach (TabPage page in pages)
            {
                page.Dispose();
            }

            traceTabs.Clear();
            Timeline.ClearBranches();
        }

        /// <summary>Adds a tab with a grid of the rows; the columns are the row type's [TraceViewColumn] properties.</summary>
        public void AddAPITraceView(string title, List<object> rows)
        {
            TraceTab trace = new TraceTab(this, traceTabs.Count, title, rows ?? new List<object>());
            traceTabs.Add(trace);
            tabs.TabPages.Add(trace.Page);
        }

        public void AddTabPage(string title, Control page)
        {
            TabPage tabPage = new TabPage(title);
            if (page != null)
            {
                if (page.Dock == DockStyle.None)
                {
                    page.Dock = DockStyle.Fill;
                }

                tabPage.Controls.Add(page);
            }

            tabs.TabPages.Add(tabPage);
        }

        public void SelectTabPage(string title)
        {
            foreach (TabPage page in tabs.TabPages)
            {
                if (page.Text == title)
                {
                    tabs.SelectedTab = page;
                    return;
                }
            }
        }

        /// <summary>Activates the API trace tab with that title and selects and shows its row index.</summary>
        public void SelectApiTraceCall(string title, int index)
        {
            foreach (TraceTab trace in traceTabs)
            {
                if (trace.Page.Text == title)
                {
                    tabs.SelectedTab = trace.Page;
                    trace.SelectRow(index);
                    return;
                }
            }
        }

        /// <summary>The timeline branch whose Text is the title of that API trace tab, searched depth first.</summary>
        public TimelineBranch GetTimelineBranchForTrace(int traceIndex)
        {
            if (traceIndex < 0 || traceIndex >= traceTabs.Count)
            {
                return null;
            }

            return Timeline.GetBranchByName(traceTabs[traceIndex].Page.Text, false);
        }

        /// <summary>One API trace tab: its grid (in virtual mode), rows and columns.</summary>
        private sealed class TraceTab
        {
            private readonly TraceView owner;
            private readonly int traceIndex;
            private readonly List<PropertyInfo> properties = new List<PropertyInfo>();
            private readonly List<TraceViewColumnAttribute> attributes = new List<TraceViewColumnAttribute>();
            private readonly System.Drawing.Color?[] rowColors;

            public TraceTab(TraceView owner, int traceIndex, string title, List<object> rows)
            {
                this.owner = owner;
                this.traceIndex = traceIndex;
                Rows = rows;
                rowColors = new System.Drawing.Color?[rows.Count];
                Page = new TabPage(title);
                Page.Tag = this;

                Grid = new DataGridView();
                Grid.Dock = DockStyle.Fill;
                Grid.VirtualMode = true;
                Grid.ReadOnly = true;
                Grid.AllowUserToAddRows = false;
                Grid.AllowUserToDeleteRows = false;
                Grid.AllowUserToResizeRows = false;
                Grid.RowHeadersVisible = false;
                Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                Grid.MultiSelect = false;
                Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                Grid.BackgroundColor = SystemColors.Window;
                Grid.BorderStyle = BorderStyle.None;

                foreach (object row in rows)
                {
                    if (row != null)
                    {
                        AddColumns(row.GetType());
                        break;
                    }
                }

                if (Grid.Columns.Count > 0)
                {
                    Grid.RowCount = rows.Count;
                }

                Grid.CellValueNeeded += new DataGridViewCellValueEventHandler(Grid_CellValueNeeded);
                Grid.CellFormatting += new DataGridViewCellFormattingEventHandler(Grid_CellFormatting);
                Grid.CellContentClick += new DataGridViewCellEventHandler(Grid_CellContentClick);
                Grid.CellMouseDown += new DataGridViewCellMouseEventHandler(Grid_CellMouseDown);
                Page.Controls.Add(Grid);
            }

            public TabPage Page { get; private set; }

            public DataGridView Grid { get; private set; }

            public List<object> Rows { get; private set; }

            public void SelectRow(int index)
            {
                if (index < 0 || index >= Grid.RowCount || Grid.Columns.Count == 0)
                {
                    return;
                }

                Grid.ClearSelection();
                Grid.CurrentCell = Grid[0, index];
                Grid.Rows[index].Selected = true;
                try
                {
                    Grid.FirstDisplayedScrollingRowIndex = index;
                }
                catch (InvalidOperationException)
                {
                    // The grid has no room to show rows yet; CurrentCell already brings the row into view when it has.
                }
            }

            private void AddColumns(Type type)
            {
                List<PropertyInfo> found = new List<PropertyInfo>();
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length == 0 && property.IsDefined(typeof(TraceViewColumnAttribute), true))
                    {
                        found.Add(property);
                    }
                }

                found.Sort(CompareDeclarationOrder);

                foreach (PropertyInfo property in found)
                {
                    TraceViewColumnAttribute attribute = (TraceViewColumnAttribute)property.GetCustomAttributes(typeof(TraceViewColumnAttribute), true)[0];
                    DataGridViewColumn column;
                    if (attribute.IsLinkColumn)
                    {
                        column = new DataGridViewLinkColumn();
                    }
                    else
                    {
                        column = new DataGridViewTextBoxColumn();
                    }

                    column.Name = property.Name;
                    column.HeaderText = attribute.ColumnName ?? property.Name;
                    column.FillWeight = attribute.ColumnFillWeight > 0 ? attribute.ColumnFillWeight : 100;
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    Grid.Columns.Add(column);
                    if (attribute.IsLinkColumn)
                    {
                        // Set once the column is in the grid: Mono's setter walks the grid's rows.
                        ((DataGridViewLinkColumn)column).TrackVisitedState = false;
                    }

                    properties.Add(property);
                    attributes.Add(attribute);
                }
            }

            /// <summary>Declaration order: base types first, then metadata order within a type.</summary>
            private static int CompareDeclarationOrder(PropertyInfo a, PropertyInfo b)
            {
                int depth = Depth(a.DeclaringType).CompareTo(Depth(b.DeclaringType));
                return depth != 0 ? depth : a.MetadataToken.CompareTo(b.MetadataToken);
            }

            private static int Depth(Type type)
            {
                int depth = 0;
                for (Type t = type.BaseType; t != null; t = t.BaseType)
                {
                    depth++;
                }

                return depth;
            }

            private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
            {
                if (e.RowIndex < 0 || e.RowIndex >= Rows.Count || e.ColumnIndex < 0 || e.ColumnIndex >= properties.Count)
                {
                    return;
                }

                object row = Rows[e.RowIndex];
                object value = row != null && properties[e.ColumnIndex].DeclaringType.IsInstanceOfType(row)
                    ? properties[e.ColumnIndex].GetValue(row, null) : null;
                if (attributes[e.ColumnIndex].CallbackForValue && owner.GetCellValue != null)
                {
                    TraceViewGetCellValueEventArgs args = new TraceViewGetCellValueEventArgs(traceIndex, e.RowIndex, e.ColumnIndex, value);
                    owner.GetCellValue(owner, args);
                    value = args.Value;
                }

                e.Value = value != null ? value.ToString() : string.Empty;
            }

            private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
            {
                if (e.RowIndex < 0 || e.RowIndex >= Rows.Count)
                {
                    return;
                }

                if (!rowColors[e.RowIndex].HasValue)
                {
                    System.Drawing.Color color = Grid.DefaultCellStyle.ForeColor;
                    if (owner.GetAPIColor != null && Rows[e.RowIndex] != null)
                    {
                        TraceViewGetAPIColorEventArgs args = new TraceViewGetAPIColorEventArgs(Rows[e.RowIndex], color);
                        owner.GetAPIColor(owner, args);
                        color = args.APIColor;
                    }

                    rowColors[e.RowIndex] = color;
                }

                e.CellStyle.ForeColor = rowColors[e.RowIndex].Value;
            }

            private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.ColumnIndex < attributes.Count
                    && attributes[e.ColumnIndex].IsLinkColumn && owner.CellLinkClicked != null)
                {
                    owner.CellLinkClicked(owner, new TraceViewSelectedCellEventArgs(traceIndex, e.RowIndex, e.ColumnIndex));
                }
            }

            private void Grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
            {
                if (e.Button != MouseButtons.Right || e.RowIndex < 0)
                {
                    return;
                }

                SelectRow(e.RowIndex);
                ContextMenu menu = owner.ApiTraceItemContextMenu;
                if (menu != null)
                {
                    menu.Show(Grid, Grid.PointToClient(Control.MousePosition));
                }
            }
        }
    }
}
