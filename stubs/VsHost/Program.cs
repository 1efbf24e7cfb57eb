/*
 * The stand-in for Visual Studio (the host program), doing only the host's part: its entry point.
 * `mono VsHost.exe <project.vcxproj>` shows the main window, then opens the project as the solution.
 */
using System;
using System.Windows.Forms;

namespace VsHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) =>
            {
                Console.Error.WriteLine(e.Exception);
                MessageBox.Show(e.Exception.ToString(), "VsHost: unhandled exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };

            using (Host host = new Host(null))
            {
                if (args.Length > 0)
                {
                    host.MainForm.Shown += (s, e) => host.OpenSolution(args[0]);
                }
                Application.Run(host.MainForm);
            }
        }
    }
}
