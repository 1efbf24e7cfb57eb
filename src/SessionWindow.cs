/*
 * Hosts a Windows Forms SessionControl in a Visual Studio tool window and turns clicks in its grid
 * into navigation. The constructor wires the grid's paint, mouse and click events and the
 * spreadsheet button to handlers here. LoadSession hands a session to the control and keeps it as
 * CurrentSession only if the control accepts it. Clicking a first-column kernel name that has
 * saved code loads the code viewer for that kernel, and clicking the occupancy column builds an
 * occupancy page from that row's data and call index. The paint and cursor handlers style these
 * same cells as links.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using AMD.GDTControls;


namespace LorbeVan.CLProfiler
{
    [Guid(GuidList.GuidSessionWindowString)]
    public class SessionWindow : ToolWindowPane
    {
        /// <summary>
        /// Creates the single control and attaches every handler once, so the handlers stay
        /// attached for the life of the pane, across sessions.
        /// </summary>
        public SessionWindow() :
            base(null)
        {
            Caption = Resources.SessionWindowTitle;
            BitmapResourceID = 301;
            BitmapIndex = 5;
            // A null CurrentSession means nothing is shown, and the click and button handlers then
            // do nothing.
            CurrentSession = null;

            control = new SessionControl();
            control.SessionDataGrid.CellContentClick += new DataGridViewCellEventHandler(SessionView_CellContentClick);
            control.SessionDataGrid.CellPainting += new DataGridViewCellPaintingEventHandler(SessionDataGrid_CellPainting);
            control.SessionDataGrid.CellMouseEnter += new DataGridViewCellEventHandler(SessionDataGrid_CellMouseEnter);
            control.SessionDataGrid.CellMouseLeave += new DataGridViewCellEventHandler(SessionDataGrid_CellMouseLeave);
            control.ExcelButton.Click += new EventHandler(ExcelButton_Click);
        }


        public Session CurrentSession
        {
            get;
            private set;
        }


        /// <summary>
        /// Visual Studio shows the returned control as the pane's content.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return control;
            }
        }


        /// <summary>
        /// Passing the session already shown returns true without reloading it.
        /// </summary>
        public bool LoadSession(Session session)
        {
            if (CurrentSession != session)
            {
                Session prev = CurrentSession;
                // CurrentSession is assigned before the control loads and is restored if the load
                // fails, so a failed load keeps the previous session and caption.
                CurrentSession = session;

                if (control.LoadSession(session))
                {
                    Caption = Resources.SessionWindowTitle + " (" + session.OutputFileName + ")";
                    return true;
                }
                else
                {
                    CurrentSession = prev;
                    return false;
                }
            }
            else
            {
                // Same session - no change
                return true;
            }
        }


        /// <summary>
        /// After this, code and occupancy clicks and the spreadsheet button do nothing until
        /// another session loads.
        /// </summary>
        public void Clear()
        {
            control.Clear();
            CurrentSession = null;
            Caption = Resources.SessionWindowTitle;
        }


        #region Event Handlers

        /// <summary>
        /// Only column 0 of a data row can hold a kernel name, because row index -1 is the header.
        /// The name is trimmed before it is returned.
        /// </summary>
        private bool GetKernelNameFromDGV(out string kernelName, int rowIndex, int columnIndex)
        {
            if ((columnIndex != 0) || (rowIndex < 0))
            {
                kernelName = string.Empty;
                return false;
            }

            string strItem = control.SessionDataGrid.Rows[rowIndex].Cells[columnIndex].Value.ToString();

            if (!Util.IsKernelName(strItem))
            {
                kernelName = string.Empty;
                return false;
            }

            kernelName = strItem.Trim();
            return true;
        }


        /// <summary>
        /// Code counts as available when any of the .cl, .il, .isa or .asm files exists under the
        /// built prefix. For example, directory C:\out, prefix p_ and kernel add give
        /// C:\out//p_add.cl first.
        /// </summary>
        private bool IsCodeAvailable(Session session, string strKernelName)
        {
            if (session == null)
            {
                return false;
            }

            string strFilePrefix = session.OutputDirectory + "//"
                                 + SessionManager.Instance.FilePrefix + strKernelName;
            return (File.Exists(strFilePrefix + ".cl") ||
                    File.Exists(strFilePrefix + ".il") ||
                    File.Exists(strFilePrefix + ".isa") ||
                    File.Exists(strFilePrefix + ".asm"));
        }

        /// <summary>
        /// The occupancy branch runs only when the clicked cell did not yield a kernel name.
        /// </summary>
        private void SessionView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            CLProfilerPackage package = (CLProfilerPackage)Package;
            string strKernelName;

            if (GetKernelNameFromDGV(out strKernelName, e.RowIndex, e.ColumnIndex))
            {
                if ((CurrentSession != null) && IsCodeAvailable(CurrentSession, strKernelName))
                {
                    // Passing true makes FindToolWindow create instance 0 if it does not exist
                    // yet. The window is only shown when it accepts the session and kernel.
                    CodeViewerWindow window = (CodeViewerWindow)package.FindToolWindow(typeof(CodeViewerWindow), 0, true);

                    if (window != null)
                    {
                        if (window.LoadSession(CurrentSession, strKernelName))
                        {
                            package.ShowCodeViewerWindow(null, null);
                        }
                    }
                }
            }
            else if ((e.RowIndex >= 0) && (control.KernelOccupancyColumnIndex != -1) &&
                (e.ColumnIndex == control.KernelOccupancyColumnIndex) && (CurrentSession != null))
            {
                // Rows without occupancy data return null, and the click is then ignored.
                OccupancyInfo info = control.GetOccupancyForRow(e.RowIndex);

                if (info != null)
                {
                    int nCallIndex = -1;
                    DataGridViewCell callIndexCell = control.SessionDataGrid["CallIndex", e.RowIndex];

                    if (callIndexCell != null)
                    {
                        string strIndex = callIndexCell.Value.ToString();
                        // If parsing fails, int.TryParse sets nCallIndex to 0 and the -1 default
                        // is lost. A cell holding " 12 " gives 12.
                        int.TryParse(strIndex.Trim(), out nCallIndex);

                        // Launch the occupancy calculator

                        // Get the DTE2 interface
                        DTE2 dte2 = this.GetService(typeof(DTE)) as DTE2;
                        string errorHtmlFile;
                        SessionManager.Instance.GenerateAndShowOccupancyPage(ref dte2, package, CurrentSession, info, nCallIndex, out errorHtmlFile);
                    }
                }
            }
        }

        /// <summary>
        /// Styling is applied per paint, so link appearance follows the current session and the
        /// files on disk.
        /// </summary>
        private void SessionDataGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if ((e.ColumnIndex < 0) || (e.RowIndex < 0))
            {
                // Not a cell
                return;
            }

            // Painting calls for borders or background alone leave the style alone.
            if (!((e.PaintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground))
            {
                // The cell's content isn't being painted
                return;
            }

            // The link and plain fonts are made once, from the grid's cell font
            if (linkFont == null)
            {
                linkFont = new Font(e.CellStyle.Font, FontStyle.Underline);
                plainFont = new Font(e.CellStyle.Font, FontStyle.Regular);
            }

            if (e.ColumnIndex == 0)
            {
                string value = control.SessionDataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();

                // This is the same test the click handler uses, so an underlined name is one that
                // opens code.
                if (Util.IsKernelName(value) && IsCodeAvailable(CurrentSession, value))
                {
                    e.CellStyle.Font = linkFont;
                    e.CellStyle.ForeColor = SystemColors.HotTrack;
                }
                else
                {
                    // The plain style is set explicitly so a kernel without code files is drawn as
                    // ordinary text.
                    e.CellStyle.Font = plainFont;
                    e.CellStyle.ForeColor = SystemColors.WindowText;
                }
            }
            else if ((control.KernelOccupancyColumnIndex != -1) && (e.ColumnIndex == control.KernelOccupancyColumnIndex))
            {
                // It's a link
                e.CellStyle.Font = linkFont;
                e.CellStyle.ForeColor = SystemColors.HotTrack;
            }
        }

        /// <summary>
        /// Sets the hand cursor only over clickable-looking cells. The leave handler puts the
        /// default cursor back.
        /// </summary>
        private void SessionDataGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex < 0) || (e.RowIndex < 0))
            {
                // Not a cell
                return;
            }

            if (e.ColumnIndex == 0)
            {
                string value = control.SessionDataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();

                if (Util.IsKernelName(value) && IsCodeAvailable(CurrentSession, value))
                {
                    control.SessionDataGrid.Cursor = Cursors.Hand;
                }
            }
            else if ((control.KernelOccupancyColumnIndex != -1) && (e.ColumnIndex == control.KernelOccupancyColumnIndex))
            {
                string value = control.SessionDataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();

                // An empty occupancy cell keeps the default cursor, even though it is painted as a
                // link.
                if (value != string.Empty)
                {
                    control.SessionDataGrid.Cursor = Cursors.Hand;
                }
            }
        }

        private void SessionDataGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // The cursor is reset on leaving any cell, link or not.
            control.SessionDataGrid.Cursor = Cursors.Default;
        }
        #endregion


        private void ExcelButton_Click(object sender, EventArgs e)
        {
            if (CurrentSession != null)
            {
                // The session's output file name is wrapped in double quotes before it is passed
                // to Util.LaunchCSV.
                Util.LaunchCSV("\"" + CurrentSession.OutputFileName + "\"");
            }
        }


        /// <summary>
        /// Created once in the constructor and reused for every session this pane shows.
        /// </summary>
        private SessionControl control;
        private Font linkFont;
        private Font plainFont;
    }
}
