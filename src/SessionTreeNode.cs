using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// A session in the Session Explorer tree: its display name followed by the kind of profile.
    /// </summary>
    public class SessionTreeNode : TreeNode
    {
        public SessionTreeNode(Session session)
        {
            Session = session;
            Name = session.Name;
            Update();
        }

        public Session Session
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets the text again from the session's display name, after a rename.
        /// </summary>
        public void Update()
        {
            string profileString = string.Empty;
            if (Session.ProfileType == ProfileType.ptAPITrace)
            {
                profileString = " - Application Trace";
            }
            else if (Session.ProfileType == ProfileType.ptPerformance)
            {
                profileString = " - GPU Performance Counters";
            }

            Text = Session.DisplayName + profileString;
        }
    }
}
