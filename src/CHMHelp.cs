/*
 * Opens one fixed topic of the help file in the install folder, either when F1 is pressed on the
 * form given to the constructor or when a menu click or a caller invokes ShowHelp.
 */
using System;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// To provide context sensitive help by F1 on CLProfiler Forms using .chm file
    /// </summary>
    public class CHMHelp
    {
        String strHelpPage; //the page to be hightlighted
        System.Windows.Forms.HelpProvider helpProvider; //context-sensitive UI help

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="viewer">to be added context-sensitive UI help</param>
        /// <param name="strHelpPage">the page to be displayed by F1</param>
        public CHMHelp(Form viewer, String strHelpPage)
        {
            this.strHelpPage = strHelpPage;
            helpProvider = new System.Windows.Forms.HelpProvider();
            // Only this constructor makes F1 work, and the form's event holds a reference to this
            // object for as long as the form lives.
            viewer.HelpRequested += new HelpEventHandler(this.Help_HelpRequested);
        }

        /// <summary>
        /// constructer
        /// </summary>
        /// <param name="strHelpPage">the category in .chm to be highlighted</param>
        public CHMHelp(String strHelpPage)
        {
            // No form is wired here, so help appears only if ContextMenus_Click is attached to a
            // menu item or ShowHelp is called.
            this.strHelpPage = strHelpPage;
            helpProvider = new System.Windows.Forms.HelpProvider();
        }

        /// <summary>
        /// to start .chm's main reference page
        /// </summary>
        public void ContextMenus_Click(object sender, EventArgs args)
        {
            ShowHelp();
        }

        /// <summary>
        /// to bring up the page corresponding to the form
        /// </summary>
        public void ShowHelp()
        {
            // The file name is appended directly, so the install directory string must already end
            // with a path separator.
            Help.ShowHelp(null, Util.GetInstallDirectory() + "VELSAVELProfilerHelp.chm", HelpNavigator.Topic, this.strHelpPage);
        }

        private void Help_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
        }
    }
}
