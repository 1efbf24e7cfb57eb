using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// The list of profiled sessions shown by SessionListWindow.
    /// </summary>
    public class SessionListControl : UserControl
    {
        public ListBox m_listBox;

        public SessionListControl()
        {
            m_listBox = new ListBox();
            m_listBox.Dock = DockStyle.Fill;
            Controls.Add(m_listBox);
        }

        //! @brief the number for the next session name
        public int GetSessionNum()
        {
            return m_listBox.Items.Count + 1;
        }

        public void AddSession(string strSessionName)
        {
            m_listBox.Items.Add(strSessionName);
        }

        public void ClearSessionList()
        {
            m_listBox.Items.Clear();
        }
    }
}
