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
using Microsoft.VisualStudio.Shell;
using VsHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorbeVan.CLProfiler.Tests
{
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
            host.Run(h =>
            {
                SessionExplorerWindow explorer = ShowExplorer(h);
                Assert.Empty(SessionNodes(explorer));

                string project = CreateProject();
                h.OpenSolution(project);

                Assert.Equal(new[] { "Session1" }, SessionNodes(explorer).Select(n => n.Session.Name));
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
                Assert.True(h.InvokeCommand(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.ClearButtonID, explorer));

                Assert.Empty(SessionNodes(explorer));
                h.CloseSolution();
                Directory.Delete(Path.GetDirectoryName(project), true);
            });
        }

        private static SessionExplorerWindow ShowExplorer(Host h)
        {
            Assert.True(h.InvokeCommand(GuidList.GuidCLProfilerCmdSet, PkgCmdIDList.SessionExplorerWindowID));
            return (SessionExplorerWindow)h.Package.FindToolWindow(typeof(SessionExplorerWindow), 0, false);
        }

        private static List<SessionTreeNode> SessionNodes(SessionExplorerWindow explorer)
        {
            TreeView tree = ((SessionExplorerControl)explorer.Window).SessionExplorer;
            return tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).OfType<SessionTreeNode>().ToList();
        }

        /// <summary>A C++ project with a saved counter session in ProfilerOutput\Session1.</summary>
        private static string CreateProject()
        {
            string folder = Path.Combine(Path.GetTempPath(), "clp-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "ProfilerOutput", "Session1"));
            File.WriteAllText(Path.Combine(folder, "demo.vcxproj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>"
                + "<ProjectConfiguration Include=\"Debug|Win32\"><Configuration>Debug</Configuration><Platform>Win32</Platform></ProjectConfiguration>"
                + "</ItemGroup></Project>");
            File.WriteAllLines(Path.Combine(folder, "ProfilerOutput", "Session1", "Session1.csv"), new[]
            {
                "#ProfilerVersion=2.5",
                "#Application=" + Path.Combine(folder, "Debug", "demo.exe"),
                "Method,ExecutionOrder,ThreadID,CallIndex,GlobalWorkSize,WorkGroupSize,Time,Wavefronts",
                "vadd__k1_Cypress1,1,1234,5,{1024 1 1},{64 1 1},0.12,16",
            });
            return Path.Combine(folder, "demo.vcxproj");
        }

        /// <summary>The host on a thread of its own that runs the tests' work one after another.</summary>
        public sealed class HostThread : IDisposable
        {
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
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Run(h => host = new Host(null));
            }

            /// <summary>Runs the action on the host's thread and rethrows what it throws.</summary>
            public void Run(Action<Host> action)
            {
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
                        error = ExceptionDispatchInfo.Capture(e);
                    }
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
                    foreach (EventInfo e in typeof(SessionManager).GetEvents())
                    {
                        FieldInfo field = typeof(SessionManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                            .FirstOrDefault(f => f.FieldType == e.EventHandlerType);
                        Delegate handlers = field == null ? null : (Delegate)field.GetValue(SessionManager.Instance);
                        foreach (Delegate handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
                        {
                            if (handler.Target is ToolWindowPane)
                            {
                                e.RemoveEventHandler(SessionManager.Instance, handler);
                            }
                        }
                    }
                    h.Dispose();
                });
                work.CompleteAdding();
                thread.Join();
            }
        }
    }
}
