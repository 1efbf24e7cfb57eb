#region File Description
/*
* Code Viewer Tool Window and C# wrapper for the Code Viewer
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    //! @brief encapsulates the a code viewer window
    [Guid(GuidList.GuidCodeViewerWindowString)]
    public class CodeViewerWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        #region Member Variables

        //! @brief handle to our Control, the wrapper for the UI code
        private CodeViewerControl control;

        #endregion Member Variables

        //! @brief Standard constructor for the tool window.
        public CodeViewerWindow()
            : base(null)
        {
            //
            // Set the window title reading it from the resources.
            this.Caption = Resources.CodeViewerWindowTitle;

            //
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 5;

            // default
            CurrentSession = null;

            control = new CodeViewerControl();
        }

        //! @brief session property
        public Session CurrentSession { get; private set; }

        //! @brief This property returns the handle to the user control that should
        //! be hosted in the Tool Window.
        override public System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return control;
            }
        }

        //! @brief clear out the code window of all data
        public void Clear()
        {
            control.Clear();
            this.Caption = Resources.CodeViewerWindowTitle;
            CurrentSession = null;
        }

        //! @brief Load assembly, ISA and IL kernel (if any) data
        //!
        //! @param session the session of this kernel
        //! @param strKernelName the name of the kernel, without extensions
        //!
        //! @return whether or not this method loaded any kernel objects
        public bool LoadSession(Session session,
            string strKernelName)
        {
            // save session for use later
            CurrentSession = session;

            string strFilePrefix = "//" + SessionManager.Instance.FilePrefix;

            // see if we have any isa and il data
            bool loadedFile = false;
            loadedFile |= LoadASMFile(session.OutputDirectory + strFilePrefix, strKernelName);
            loadedFile |= LoadCLFile(session.OutputDirectory + strFilePrefix, strKernelName);
            loadedFile |= LoadILFile(session.OutputDirectory + strFilePrefix, strKernelName);
            loadedFile |= LoadISAFile(session.OutputDirectory + strFilePrefix, strKernelName);
            return loadedFile;
        }

        #region Private Member Functions

        //! @brief loads ISA file
        //!
        //! @param strDirectory directory without "//"
        //! @param strKernelName name of the kernel, no extensions
        //!
        //! @return did any code get loaded
        private bool LoadISAFile(string strDirectory, string strKernelName)
        {
            // set some data that the code viewer window will want to see
            this.Caption = Resources.CodeViewerWindowTitle + " (" + strKernelName + ")";
            return control.LoadISAFile(strDirectory, strKernelName);
        }

        //! @brief loads IL file
        //!
        //! @param strDirectory directory without "//"
        //! @param strKernelName name of the kernel, no extensions
        //!
        //! @return did any code get loaded
        private bool LoadILFile(string strDirectory, string strKernelName)
        {
            // set some data that the code viewer window will want to see
            this.Caption = Resources.CodeViewerWindowTitle + " (" + strKernelName + ")";
            return control.LoadILFile(strDirectory, strKernelName);
        }

        //! @brief loads CL file
        //!
        //! @param strDirectory directory without "//"
        //! @param strKernelName name of the kernel, no extensions
        //!
        //! @return did any code get loaded
        private bool LoadCLFile(string strDirectory, string strKernelName)
        {
            // set some data that the code viewer window will want to see
            this.Caption = Resources.CodeViewerWindowTitle + " (" + strKernelName + ")";
            return control.LoadCLFile(strDirectory, strKernelName);
        }

        private bool LoadASMFile(string strDirectory, string strKernelName)
        {
            // set some data that the code viewer window will want to see
            this.Caption = Resources.CodeViewerWindowTitle + " (" + strKernelName + ")";
            return control.LoadASMFile(strDirectory, strKernelName);
        }



        #endregion Private Member Functions
    }
}
