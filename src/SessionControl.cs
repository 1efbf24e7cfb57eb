/*
 * Shows one profiling session as a read-only grid with filters for rows and columns. LoadSession
 * drives the path: FillDataTableWithProfileData parses separator-delimited lines into a string
 * DataTable, AddOccupancyInfoToDataTable adds a kernel occupancy column and records which rows got
 * an OccupancyInfo, then the table is bound and the three checkbox states are applied. Row filters
 * classify each row by its first cell as a kernel or a data transfer, and the zero-column filter
 * hides columns without any non-zero value. rowOccupancyInfoMap is filled by the occupancy pass,
 * read by GetOccupancyForRow and reset by Clear.
 */
using EnvDTE80;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    public partial class SessionControl : UserControl
    {
        //constructor
        public SessionControl()
        {
            // InitToolTip must follow InitializeComponent, which creates the tool tip and the
            // controls it is attached to.
            InitializeComponent();
            InitToolTip();

            // Checked once here; LoadSession uses the cached result to decide whether the CSV
            // button is enabled.
            hasCSVApp = Util.IsCSVAppExist();

            // Keeps the designer width so SetCheckboxVisibility can restore it after shrinking the
            // group box.
            designedViewGroupBoxWidth = viewGroupBox.Width;
        }

        public DataGridView SessionDataGrid
        {
            get
            {
                return sessionDataGrid;
            }
        }

        public Button ExcelButton
        {
            get
            {
                return excelButton;
            }
        }

        // Get the column index for kernel occupancy in the datatable
        public int KernelOccupancyColumnIndex
        {
            get;
            // Set only by AddOccupancyInfoToDataTable: -1 when no occupancy column was added,
            // otherwise that column's ordinal in the table it was given.
            private set;
        }

        // Fill the datatable used for session datagrids with profile data
        public bool FillDataTableWithProfileData(DataTable dt, string[] profileData)
        {
            if (dt == null || profileData == null)
            {
                // Nothing is added to the table when either argument is null.
                return false;
            }
            try
            {
                // The separator is the first character of the current culture's list separator,
                // e.g. ',' under en-US, so the data must use the same culture's separator to split
                // correctly.
                char listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];

                string[] headers = profileData[0].Split(listSeparator);
                foreach (string item in headers)
                {
                    DataColumn column = new DataColumn();
                    column.DataType = System.Type.GetType("System.String");
                    column.ColumnName = item.Trim(' ');
                    column.ReadOnly = true;
                    column.Unique = false;
                    dt.Columns.Add(column);

                }

                // Parse the file string and put the values into an array
                for (int i = 1; i < profileData.Length; i++)
                {
                    // Fields map to columns by position; a line with fewer fields leaves the rest
                    // of its row unset, and one with more fields throws on the indexer and makes
                    // the method return false.
                    string[] records = profileData[i].Split(listSeparator);

                    DataRow row = dt.NewRow();
                    int j = 0;
                    foreach (string record in records)
                    {
                        // Only trailing whitespace is removed before Util.RemoveTrailingZero is
                        // applied to the value.
                        row[j++] = Util.RemoveTrailingZero(record.TrimEnd());
                    }
                    dt.Rows.Add(row);
                }
            }
            catch
            {
                // Any exception, including the one from an empty profileData array, yields false;
                // columns and rows added before the failure stay in the table.
                return false;
            }

            return true;
        }

        

        // Clear session control
        public void Clear()
        {
            sessionDataGrid.Columns.Clear();

            // Drops occupancy lookups so GetOccupancyForRow returns null until occupancy is added
            // again.
            rowOccupancyInfoMap.Clear();
        }

        // Add kernel occupancy column to datatable and datagrid
        public void AddOccupancyInfoToDataTable(DataTable dt, Dictionary<uint, List<OccupancyInfo>> occupancyTable)
        {
            // Cleared first so earlier row mappings never survive, even when no column is added
            // below.
            rowOccupancyInfoMap.Clear();
            if (dt == null || occupancyTable == null || occupancyTable.Count == 0)
            {
                KernelOccupancyColumnIndex = -1;
                return;
            }
            int tidIndex = dt.Columns.IndexOf("ThreadId");
            int methodIndex = dt.Columns.IndexOf("Method");
            // Both ThreadId and Method are needed to pair rows with occupancy entries; without
            // either, no column is added.
            if (tidIndex == -1 || methodIndex == -1)
            {
                KernelOccupancyColumnIndex = -1;
                return;
            }
            int fcStackIndex = dt.Columns.IndexOf("FCStacks");
            DataColumn colOccupancy = dt.Columns.Add("KernelOccupancy", System.Type.GetType("System.String"));
            // The new column sits directly after FCStacks when that column exists, otherwise it
            // stays last.
            if (fcStackIndex != -1)
            {
                colOccupancy.SetOrdinal(fcStackIndex + 1);
            }
            KernelOccupancyColumnIndex = colOccupancy.Ordinal;

            // Maps each thread id to the index of the last occupancy entry matched for it, so
            // successive rows of the same thread consume that thread's list in order.
            Dictionary<UInt32, int> tidDict = new Dictionary<uint, int>();
            int i = 0;
            foreach (DataRow row in dt.Rows)
            {
                var value = row[tidIndex];
                if (value != null)
                {
                    UInt32 tid;
                    if (UInt32.TryParse(value.ToString(), out tid))
                    {
                        int index = 0;
                        if (tidDict.ContainsKey(tid))
                        {
                            // A thread seen before tries the entry after its last match; e.g. if
                            // entry 0 matched, the next row tries entry 1. A row that fails the
                            // device check does not advance the index, so the following row of
                            // that thread retries the same entry.
                            index = tidDict[tid] + 1;
                        }
                        if (occupancyTable.ContainsKey(tid))
                        {
                            if (index < occupancyTable[tid].Count)
                            {
                                OccupancyInfo info = occupancyTable[tid][index];
                                var methodValue = row[methodIndex];
                                if (methodValue != null)
                                {
                                    string methodDeviceName = methodValue.ToString();
                                    // Keeps the text after the last underscore, e.g. "kern_devA"
                                    // gives "devA"; with no underscore LastIndexOf returns -1 and
                                    // the whole name is kept.
                                    methodDeviceName = methodDeviceName.Substring(methodDeviceName.LastIndexOf('_') + 1);
                                    //use Method name to double check the pair of OccupancyInfo and INSTRUMENT row.
                                    if (methodDeviceName.StartsWith(info.DeviceName))
                                    {
                                        if (tidDict.ContainsKey(tid))
                                        {
                                            tidDict[tid] = index;
                                        }
                                        else
                                        {
                                            tidDict.Add(tid, index);
                                        }
                                        // A negative occupancy leaves the cell empty, but the row
                                        // is still mapped to its OccupancyInfo below.
                                        if (info.Occupancy >= 0)
                                        {
                                            row[colOccupancy] = Util.RemoveTrailingZero(info.Occupancy.ToString("F2"));
                                        }
                                        // Keyed by the row's position in the DataTable, counted by
                                        // i for every row, matched or not.
                                        rowOccupancyInfoMap.Add(i, info);
                                    }
                                }
                            }
                        }
                    }
                }
                ++i;
            }
        }

        /// <summary>
        /// Returns null for rows without an occupancy entry, including every row when the last pass
        /// added none.
        /// </summary>
        public OccupancyInfo GetOccupancyForRow(int rowIndex)
        {
            if (rowOccupancyInfoMap.ContainsKey(rowIndex))
            {
                return rowOccupancyInfoMap[rowIndex];
            }
            return null;
        }
     
        // Load profile data in to session datagrid
        public bool LoadSession(Session session)
        {
            DataTable dt = new DataTable();
            // A parse failure stops the load before the grid, checkboxes or CSV button are
            // touched.
            if (!FillDataTableWithProfileData(dt, session.DataArray))
            {
                return false;
            }

            AddOccupancyInfoToDataTable(dt, session.OccupancyTable);

            // Tables of 640 or more columns are not bound to the grid; the user is pointed to the
            // CSV button instead.
            if (dt.Columns.Count < 640)
                sessionDataGrid.DataSource = dt;
            else
                MessageBox.Show("Unable to load data. Use \"Launch CSV\" button to load.", "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Applies the current checkbox states to the grid's rows and columns.
            SetSessionDataGridVisibility();

            // A first column named "Method" hides the kernel dispatch and data transfer
            // checkboxes.
            SetCheckboxVisibility(dt.Columns[0].ToString() != "Method");

            // Tool tips are assigned after binding because the grid's columns are generated from
            // the table.
            AssignTooltips(sessionDataGrid);  
            sessionDataGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            sessionDataGrid.Refresh();

            // The button stays disabled before any successful load and whenever no CSV application
            // was found.
            excelButton.Enabled = hasCSVApp;
            return true;
        }

        // When "Show Zero Column" check box is unchecked, remove all 0 (including 0.0 and 0.000000) columns from the data grid
        public void RemoveEmptyColumns(DataGridView dgv)
        {
            // One flag per column, indexed by column index and starting as empty; with no rows
            // every flag stays true and every column is hidden.
            List<bool> isEmptyColumn = new List<bool>();
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                isEmptyColumn.Add(true);
            }

            foreach (DataGridViewRow row in dgv.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    string str = cell.Value.ToString();
                    str = str.Trim();
                    // Only a non-blank value that Util.IsZeroValue rejects marks its column as
                    // having data.
                    if (!string.IsNullOrEmpty(str) && !Util.IsZeroValue(str))
                    {
                        isEmptyColumn[cell.ColumnIndex] = false;
                    }
                }
            }

            foreach (DataGridViewColumn col in dgv.Columns)
            {
                col.Visible = !isEmptyColumn[col.Index];
            }
        }

        // When "Show Zero Column" check box is checked, show all 0 (including 0.0 and 0.000000) columns from the data grid
        public void ShowAllColumns(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                col.Visible = true;
            }
        }

        // Set column visibility
        public void SetColumnVisibility(bool showZeroColumn, DataGridView dgv)
        {
            if (showZeroColumn)
            {
                ShowAllColumns(dgv);
            }
            else
            {
                RemoveEmptyColumns(dgv);
            }
            dgv.Refresh();
        }

        // Show or hide the Kernel Dispatch operations from the session or top level data grid
        public void SetKernelDispatchVisibility(bool show, DataGridView dgv)
        {
            // Returns before the BindingContext lookup when the grid has no rows.
            if (dgv.RowCount <= 0)
            {
                return;
            }

            // Binding is suspended while rows are hidden because WinForms will not hide the
            // current row of a bound grid; ResumeBinding restores it afterwards.
            CurrencyManager cm = (CurrencyManager)this.BindingContext[dgv.DataSource];
            cm.SuspendBinding();
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Cells.Count > 0)
                {
                    var cell = row.Cells[0];
                    // Only rows whose first cell Util.IsKernelName accepts are toggled; the rest
                    // belong to SetDataTransferVisibility.
                    if (Util.IsKernelName(cell.Value.ToString()))
                    {
                        row.Visible = show;
                    }
                }
            }

            cm.ResumeBinding();
            dgv.Refresh();
        }

        // Show or hide the data transfer operations from the session or top level data grid
        public void SetDataTransferVisibility(bool show, DataGridView dgv)
        {
            if (dgv.RowCount <= 0)
            {
                return;
            }

            CurrencyManager cm = (CurrencyManager)this.BindingContext[dgv.DataSource];
            cm.SuspendBinding();
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Cells.Count > 0)
                {
                    var cell = row.Cells[0];
                    // The complement of the kernel test: every row whose first cell is not a
                    // kernel name counts as a data transfer.
                    if (!Util.IsKernelName(cell.Value.ToString()))
                    {
                        row.Visible = show;
                    }
                }
            }

            cm.ResumeBinding();
            dgv.Refresh();
        }

        public void AssignTooltips(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                // The header text is looked up as a counter name; columns without a description
                // keep no tool tip.
                string value = CounterManager.Instance.GetCounterDesc(col.HeaderText);
                if (!string.IsNullOrEmpty( value ) )
                {
                    col.ToolTipText = value;
                }
            }
        }
        /// <summary>
        /// Set visibility for session file datagrid
        /// </summary>
        public void SetSessionDataGridVisibility()
        {
            // The kernel and data transfer filters touch disjoint rows, so their order does not
            // matter; the column filter scans all rows whether visible or not.
            SetKernelDispatchVisibility(showKernelDispatchCB.Checked, sessionDataGrid);
            SetDataTransferVisibility(showDataTransferCB.Checked, sessionDataGrid);
            SetColumnVisibility(showZeroColumnCB.Checked, sessionDataGrid);
        }

        private void InitToolTip()
        {
            toolTip.AutoPopDelay = 20000;
            toolTip.InitialDelay = 250;
            toolTip.ReshowDelay = 50;
            // any of the above parameter > 32767 ms may cause Windows 7 hangs for several seconds, Reshow would hang for 32s, Delay would hang for 64s

            toolTip.SetToolTip(excelButton, "Launch the session file in an external application bound for csv file");
            toolTip.SetToolTip(showKernelDispatchCB, "Show or hide the kernel dispatch operations");
            toolTip.SetToolTip(showDataTransferCB, "Show or hide the data transfer operations");
            toolTip.SetToolTip(showZeroColumnCB, "Show or hide columns with all zero or empty values");
        }

        private void ShowKernelDispatchCB_CheckedChanged(object sender, EventArgs e)
        {
            // Each checkbox handler reapplies only its own filter; the others keep their current
            // effect.
            SetKernelDispatchVisibility(showKernelDispatchCB.Checked, sessionDataGrid);
        }

        private void ShowDataTransferCB_CheckedChanged(object sender, EventArgs e)
        {
            SetDataTransferVisibility(showDataTransferCB.Checked, sessionDataGrid);
        }

        private void ShowZeroColumnCB_CheckedChanged(object sender, EventArgs e)
        {
            SetColumnVisibility(showZeroColumnCB.Checked, sessionDataGrid);
        }

        private void SessionDataGrid_Sorted(object sender, EventArgs e)
        {
            // Re-applies every filter after a sort so hidden rows and columns match the checkboxes
            // again.
            SetSessionDataGridVisibility();
        }

        // Hide Show Kernel Dispatch and Show Data Transfer when the file is generated by statapi.exe
        private void SetCheckboxVisibility(bool isVisible)
        {
            // Acts only when visibility actually changes, so repeated loads of the same kind of
            // file do not overwrite the saved state.
            if (showDataTransferCB.Visible != isVisible)
            {
                showDataTransferCB.Visible = isVisible;
                showKernelDispatchCB.Visible = isVisible;

                if (isVisible)
                {
                    showKernelDispatchCB.Checked = savedShowKernelDispatchCBState;
                }
                else
                {
                    // Forcing the box checked raises CheckedChanged, which makes every kernel row
                    // visible while the box is hidden; the saved choice returns when the box
                    // reappears.
                    savedShowKernelDispatchCBState = showKernelDispatchCB.Checked;
                    showKernelDispatchCB.Checked = true;
                }

                // Shrinks the group box to the zero-column checkbox plus equal margins; with the
                // designer values 7*2+116 gives 130 pixels.
                viewGroupBox.Width = isVisible ? designedViewGroupBoxWidth : showZeroColumnCB.Left * 2 + showZeroColumnCB.Width;
            }
        }
        
        private Dictionary<int, OccupancyInfo> rowOccupancyInfoMap = new Dictionary<int, OccupancyInfo>();
        private bool hasCSVApp = false; // whether an application for csv files is available
        private int designedViewGroupBoxWidth;
        /// <summary>
        /// Holds the kernel dispatch checkbox state while that box is hidden; false until first
        /// saved.
        /// </summary>
        private bool savedShowKernelDispatchCBState;
    }
}
