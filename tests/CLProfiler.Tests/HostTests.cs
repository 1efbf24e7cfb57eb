/*
 * Drives the package through the host stand-in (VsHost) as Visual Studio would: commands from the
 * menu and the explorer's toolbar, solution events. One host serves the class, on a thread of its
 * own. The package's singletons (SessionManager, GlobalSettings) are shared with every test class,
 * so the assembly's tests run one at a time, and the host's tool windows are unsubscribed from
 * SessionManager when the class is done.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AMD.GDTControls.TraceView;
using Microsoft.VisualStudio.Shell;
using VsHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorbeVan.CLProfiler.Tests
{
    /// <summary>
    /// xUnit builds the HostThread fixture once, before the first test of this class, passes that
    /// same instance to every test's constructor, and disposes it after the last test.
    /// </summary>
    public class HostTests : IClassFixture<HostTests.HostThread>
    {
        private readonly HostThread host;

        public HostTests(HostThread host)
        {
            this.host = host;
        }

        [Fact]
        public void OpeningTheSolutionLoadsTheSavedSessionsIntoTheExplorer()
        {
            // Each test body runs inside host.Run so every control is touched on the host's STA
            // thread; a failed assertion there is rethrown on the test thread by Run.
            host.Run(h =>
            {
                SessionExplorerWindow explorer = ShowExplorer(h);
                // The explorer is shown before any solution is open, so finding it empty here
                // shows the sessions that appear below come from opening the solution.
                Assert.Empty(SessionNodes(explorer));

                string project = CreateProject();
                h.OpenSolution(project);

                // The two names are the two session folders that CreateProject writes, in this
                // order.
                Assert.Equal(new[] { "Session1", "Session2" }, SessionNodes(explorer).Select(n => n.Session.Name));
                h.CloseSolution();
                Directory.Delete(Path.GetDirectoryName(project), true);
            });
        }

        [Fact]
        public void ClearEmptiesTheExplorer()
        {
            host.Run(h =>
            {
                string project = CreateProject();
                h.OpenSolution(project);
                SessionExplorerWindow explorer = ShowExplorer(h);
                Assert.NotEmpty(SessionNodes(explorer));

                // the command asks "delete all sessions?" in a message box first
                h.AnswerMessageBox(DialogResult.Yes);
                // The answer is registered before the command runs, because the message box is
                // shown during the command and would otherwise block the host thread.
                Assert.True(h.InvokeCommand(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ClearButtonID, explorer));

                Assert.Empty(SessionNodes(explorer));
                h.CloseSolution();
                Directory.Delete(Path.GetDirectoryName(project), true);
            });
        }

        [Fact]
        public void ShowZeroColumnOffHidesTheAllZeroColumns()
        {
            WithOpenSession<SessionWindow>(ProfileType.ptPerformance, (h, window, output) =>
            {
                SessionControl control = (SessionControl)window.Window;
                // In Session1.csv's only data row LocalMemSize is 0 and Time is 0.12, so hiding
                // all-zero columns must hide the first and keep the second.
                Assert.True(control.SessionDataGrid.Columns["LocalMemSize"].Visible);

                ((CheckBox)control.Controls.Find("showZeroColumnCB", true)[0]).Checked = false;

                Assert.False(control.SessionDataGrid.Columns["LocalMemSize"].Visible);
                Assert.True(control.SessionDataGrid.Columns["Time"].Visible);
            });
        }

        [Fact]
        public void KernelCellShowsTheKernelsCodeInTheCodeViewer()
        {
            WithOpenSession<SessionWindow>(ProfileType.ptPerformance, (h, window, output) =>
            {
                // Cell (0, 0) is the Method cell of the single data row; its code comes from the
                // sp_tmp .cl file that CreateProject writes beside the .csv.
                Raise(((SessionControl)window.Window).SessionDataGrid, "OnCellContentClick", new DataGridViewCellEventArgs(0, 0));

                CodeViewerWindow code = (CodeViewerWindow)h.Package.FindToolWindow(typeof(CodeViewerWindow), 0, false);
                Assert.Contains("__kernel void vadd", ((Control)code.Window).Controls.Find("codeViewerTextBox", true)[0].Text);
            });
        }

        [Fact]
        public void OccupancyCellWritesTheKernelsOccupancyPageBesideTheResult()
        {
            WithOpenSession<SessionWindow>(ProfileType.ptPerformance, (h, window, output) =>
            {
                SessionControl control = (SessionControl)window.Window;
                // The page name is built from that row's kernel, thread 1234 and call index 5; its
                // contents must carry the device name and the occupancy value from
                // Session1.occupancy.
                Raise(control.SessionDataGrid, "OnCellContentClick", new DataGridViewCellEventArgs(control.KernelOccupancyColumnIndex, 0));

                string page = File.ReadAllText(Path.Combine(output, "Session1", "vadd_1234_5_Occupancy.html"));
                Assert.Contains("Cypress", page);
                Assert.Contains("50%", page);
            });
        }

        [Fact]
        public void GoToSourceOpensTheCallsFileAtItsLine()
        {
            WithOpenSession<TimelineWindow>(ProfileType.ptAPITrace, (h, window, output) =>
            {
                TraceView traceView = (TraceView)((Control)window.Window).Controls[0];
                // The popup is raised by hand before clicking the first item, as opening the menu
                // would, so the item acts on call 1 of thread 1234.
                traceView.SelectApiTraceCall("Host Thread 1234", 1);
                Raise(traceView.ApiTraceItemContextMenu, "OnPopup", EventArgs.Empty);
                traceView.ApiTraceItemContextMenu.MenuItems[0].PerformClick();

                // Exactly one text box under a parent titled vadd.cpp must exist, and the call's
                // line must be the selected text in it.
                TextBox source = TraceViewWrapperTests.All<TextBox>(h.MainForm).Single(b => b.Parent.Text == "vadd.cpp");
                Assert.Equal("// line 14", source.SelectedText.Trim());
            });
        }

        [Fact]
        public void RenameWritesTheDisplayNameAndRefusesABlankOne()
        {
            WithOpenSession<SessionWindow>(ProfileType.ptPerformance, (h, window, output) =>
            {
                SessionExplorerWindow explorer = ShowExplorer(h);
                SessionTreeNode node = SessionNodes(explorer)[0];
                // the edit box needs the tree on screen
                h.MainForm.Show();
                // The new name is expected in the session's output file as a #DisplayName line.
                EditLabel(Tree(explorer), node, "Fast run");
                Assert.Contains("#DisplayName=Fast run", File.ReadAllLines(node.Session.OutputFileName));

                // a blank name is refused in a message box
                h.AnswerMessageBox(DialogResult.OK);
                // A single space counts as blank; the file must still hold the earlier name, and
                // the queued OK dismisses the refusal.
                EditLabel(Tree(explorer), node, " ");
                Assert.Contains("#DisplayName=Fast run", File.ReadAllLines(node.Session.OutputFileName));
            });
        }

        [Fact]
        public void DeleteRemovesTheNodeAndTheSessionFiles()
        {
            WithOpenSession<SessionWindow>(ProfileType.ptPerformance, (h, window, output) =>
            {
                SessionExplorerWindow explorer = ShowExplorer(h);
                // The Delete key acts on the selected node, so Session1 is picked by name rather
                // than by position.
                Tree(explorer).SelectedNode = SessionNodes(explorer).First(n => n.Session.Name == "Session1");

                // the key asks "are you sure?" in a message box first
                h.AnswerMessageBox(DialogResult.Yes);
                Raise(Tree(explorer), "OnKeyDown", new KeyEventArgs(Keys.Delete));

                Assert.Equal(new[] { "Session2" }, SessionNodes(explorer).Select(n => n.Session.Name));
                // The whole Session1 folder must be gone, not only its .csv.
                Assert.False(Directory.Exists(Path.Combine(output, "Session1")));
            });
        }

        [Fact]
        public void ClosingTheSolutionDeletesTheSessionFilesOnlyWhenSetToAlways()
        {
            host.Run(h =>
            {
                // Never, as every run on the host thread starts with
                string kept = CreateProject();
                h.OpenSolution(kept);
                h.CloseSolution();
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(kept), "ProfilerOutput", "Session1", "Session1.csv")));

                string deleted = CreateProject();
                h.OpenSolution(deleted);
                // The setting is changed after this solution opens and before it closes; it only
                // lasts for the rest of this run, because the next Run resets it to Never.
                GlobalSettings.Instance.GeneralOpt.DelOption = GlobalSettings.GeneralOptions.DeleteSessionFileOption.Always;
                // the list of deleted files is shown in a dialog
                h.AnswerMessageBox(DialogResult.OK);
                h.CloseSolution();
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(deleted), "ProfilerOutput", "Session1", "Session1.csv")));

                // Both deletes need the project folders to still exist, so the Always option must
                // remove the session files but not the project folder itself.
                Directory.Delete(Path.GetDirectoryName(kept), true);
                Directory.Delete(Path.GetDirectoryName(deleted), true);
            });
        }

        /// <summary>Opens CreateProject's solution and, from the explorer, its session of that type;
        /// body gets the window that shows it and the ProfilerOutput folder.</summary>
        private void WithOpenSession<T>(ProfileType type, Action<Host, T, string> body) where T : ToolWindowPane
        {
            // The finally closes the solution and deletes the folder even when body fails, so the
            // next test on the shared host starts with no solution open.
            host.Run(h =>
            {
                string project = CreateProject();
                try
                {
                    h.OpenSolution(project);
                    SessionExplorerWindow explorer = ShowExplorer(h);
                    // ptPerformance picks the .csv session Session1, and ptAPITrace picks the
                    // trace session Session2.
                    SessionTreeNode node = SessionNodes(explorer).First(n => n.Session.ProfileType == type);
                    Raise(Tree(explorer), "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
                    // With create set to false, FindToolWindow only returns a window that already
                    // exists, so the node click must have created it.
                    body(h, (T)h.Package.FindToolWindow(typeof(T), 0, false), Path.Combine(Path.GetDirectoryName(project), "ProfilerOutput"));
                }
                finally
                {
                    h.CloseSolution();
                    Directory.Delete(Path.GetDirectoryName(project), true);
                }
            });
        }

        /// <summary>Calls a control's protected On... method, as the click or key would.</summary>
        private static void Raise(object control, string method, EventArgs args)
        {
            // The overload is looked up by args' runtime type; if no method matches, GetMethod
            // gives null and the call throws.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        /// <summary>F2 on the node, then the label typed into the edit box and the edit ended. F2
        /// is pressed again while no edit box opens: Mono's TreeView runs the explorer's 10 ms edit
        /// timer inside the cancel of the first edit when that is slow.</summary>
        private static void EditLabel(TreeView tree, TreeNode node, string label)
        {
            tree.SelectedNode = node;
            // Up to 200 rounds of 20 ms, about four seconds; F2 is raised on rounds 0, 20, 40 and
            // so on, and DoEvents lets the timer fire and the edit box open between them.
            for (int i = 0; i < 200 && !node.IsEditing; i++)
            {
                if (i % 20 == 0)
                {
                    Raise(tree, "OnKeyDown", new KeyEventArgs(Keys.F2));
                }
                Thread.Sleep(20);
                Application.DoEvents();
            }
            // Exactly one visible text box, the label editor, must be found; Single throws if the
            // loop ran out before an edit started.
            TraceViewWrapperTests.All<TextBox>(tree).Single(b => b.Visible).Text = label;
            // Passing false ends the edit without cancelling it, so the typed label is committed.
            node.EndEdit(false);
        }

        private static TreeView Tree(SessionExplorerWindow explorer)
        {
            return ((SessionExplorerControl)explorer.Window).SessionExplorer;
        }

        private static SessionExplorerWindow ShowExplorer(Host h)
        {
            // The command must report that it ran; the explorer pane it created is then fetched
            // without creating another.
            Assert.True(h.InvokeCommand(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.SessionExplorerWindowID));
            return (SessionExplorerWindow)h.Package.FindToolWindow(typeof(SessionExplorerWindow), 0, false);
        }

        private static List<SessionTreeNode> SessionNodes(SessionExplorerWindow explorer)
        {
            // Sessions sit one level down, as children of the top-level nodes; only
            // SessionTreeNode children are returned.
            return Tree(explorer).Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).OfType<SessionTreeNode>().ToList();
        }

        /// <summary>A C++ project with a saved counter session in ProfilerOutput\Session1 (with the
        /// kernel's code and occupancy) and an API trace in ProfilerOutput\Session2.</summary>
        private static string CreateProject()
        {
            // A new GUID per call lets several projects exist at once, as in the solution-closing
            // test.
            string folder = Path.Combine(Path.GetTempPath(), "clp-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "ProfilerOutput", "Session1"));
            File.WriteAllText(Path.Combine(folder, "demo.vcxproj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>"
                + "<ProjectConfiguration Include=\"Debug|Win32\"><Configuration>Debug</Configuration><Platform>Win32</Platform></ProjectConfiguration>"
                + "</ItemGroup></Project>");
            // The #Application path points into a Debug folder that is never created here.
            File.WriteAllLines(Path.Combine(folder, "ProfilerOutput", "Session1", "Session1.csv"), new[]
            {
                "#ProfilerVersion=2.5",
                "#Application=" + Path.Combine(folder, "Debug", "demo.exe"),
                "Method,ExecutionOrder,ThreadID,CallIndex,GlobalWorkSize,WorkGroupSize,Time,LocalMemSize,Wavefronts",
                "vadd__k1_Cypress1,1,1234,5,{1024 1 1},{64 1 1},0.12,0,16",
            });
            File.WriteAllLines(Path.Combine(folder, "ProfilerOutput", "Session1", "Session1.occupancy"), new[]
            {
                "#ProfilerVersion=2.5",
                "ThreadID,KernelName,DeviceName,ComputeUnits,MaxWavesPerComputeUnit,...,Occupancy",
                "1234,vadd,Cypress,20,24,8,256,0,32768,10,0,0,64,64,1,256,4,1024,16777216,24,0,0,24,50",
            });
            // The name is sp_tmp. plus the Method value from the .csv plus .cl, which is the code
            // KernelCellShowsTheKernelsCodeInTheCodeViewer expects to see.
            File.WriteAllText(Path.Combine(folder, "ProfilerOutput", "Session1", "sp_tmp.vadd__k1_Cypress1.cl"), "__kernel void vadd() {}");
            TraceFiles.Write(Directory.CreateDirectory(Path.Combine(folder, "ProfilerOutput", "Session2")).FullName);
            // Callers delete the directory of this path once they are done with the project.
            return Path.Combine(folder, "demo.vcxproj");
        }

        /// <summary>The host on a thread of its own that runs the tests' work one after another.</summary>
        public sealed class HostThread : IDisposable
        {
            /// <summary>
            /// The queue is drained by a single consumer thread, so queued actions run one at a
            /// time in the order they were added.
            /// </summary>
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
            private readonly Thread thread;
            private Host host;

            public HostThread()
            {
                thread = new Thread(() =>
                {
                    foreach (Action action in work.GetConsumingEnumerable())
                    {
                        action();
                    }
                });
                // As a background thread it cannot keep the test process alive if the fixture is
                // never disposed.
                thread.IsBackground = true;
                // WinForms controls need a single-threaded apartment, and it must be set before
                // the thread starts.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // The Host is built by the first queued action, so it lives on the host thread;
                // Run blocks until it exists, so no test can run before it. ProfilingTests passes
                // a project path at this point, but null is passed here.
                Run(h => host = new Host(null));
            }

            /// <summary>Runs the action on the host's thread and rethrows what it throws.</summary>
            public void Run(Action<Host> action)
            {
                // error is written on the host thread and read here only after WaitOne, so the
                // event orders the write before the read.
                ExceptionDispatchInfo error = null;
                ManualResetEvent done = new ManualResetEvent(false);
                work.Add(() =>
                {
                    try
                    {
                        // closing the solution asks nothing then
                        GlobalSettings.Instance.GeneralOpt.DelOption = GlobalSettings.GeneralOptions.DeleteSessionFileOption.Never;
                        action(host);
                    }
                    catch (Exception e)
                    {
                        // Capturing keeps the original stack trace, so the rethrow on the test
                        // thread reports the assertion where it failed.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    // Set runs after a failure as well as a success, so WaitOne is not left
                    // waiting; it still blocks if the action never returns.
                    done.Set();
                });
                done.WaitOne();
                if (error != null)
                {
                    error.Throw();
                }
            }

            public void Dispose()
            {
                Run(h =>
                {
                    h.CloseSolution();
                    // For each public event of SessionManager, the first private instance field
                    // whose type is that event's handler type is taken as its delegate store.
                    foreach (EventInfo e in typeof(SessionManager).GetEvents())
                    {
                        FieldInfo field = typeof(SessionManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                            .FirstOrDefault(f => f.FieldType == e.EventHandlerType);
                        Delegate handlers = field == null ? null : (Delegate)field.GetValue(SessionManager.Instance);
                        foreach (Delegate handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
                        {
                            // Only handlers whose target is a ToolWindowPane are removed; every
                            // other subscriber stays on the shared singleton.
                            if (handler.Target is ToolWindowPane)
                            {
                                e.RemoveEventHandler(SessionManager.Instance, handler);
                            }
                        }
                    }
                    // The Host is disposed last, still on its own thread.
                    h.Dispose();
                });
                // CompleteAdding ends the consuming loop once the queued work is done, and Join
                // waits for the thread to finish.
                work.CompleteAdding();
                thread.Join();
            }
        }
    }
}
