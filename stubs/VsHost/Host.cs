/*
 * The stand-in for Visual Studio (the host program), doing only the host's part: it registers the
 * package, creates it and sites it with the shell's services (looked up by the GUID of the type
 * asked for), builds its main window with the menus and the tool-window toolbars of the package's
 * command table, shows tool windows and text views as tabs through their window frames, opens a
 * .vcxproj as the solution and raises the solution events. Usable from tests: the constructor
 * does everything but run the message loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorbeVan.CLProfiler;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Win32;

namespace VsHost
{
    public sealed class Host : IServiceProvider, IDisposable
    {
        private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();
        private readonly Dictionary<uint, IVsSolutionEvents> solutionSinks = new Dictionary<uint, IVsSolutionEvents>();
        private readonly Dictionary<string, HostObject> textViews = new Dictionary<string, HostObject>(StringComparer.OrdinalIgnoreCase);
        private readonly CommandTable commandTable;
        private readonly SplitContainer sides = new SplitContainer { Dock = DockStyle.Fill };
        private readonly TabControl toolTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl documentTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox outputBox = new TextBox
        {
            Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, WordWrap = false,
            ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9f), BackColor = Color.White,
        };
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel("Ready") { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private uint nextCookie = 1;

        /// <summary>Registers and sites the package and opens projectFile as the solution (when not null).</summary>
        public Host(string projectFile)
        {
            // what the package's registration writes: Util.GetInstallDirectory reads CodeBase (the
            // original path: test runners load a shadow copy)
            string codeBase = new Uri(typeof(CLProfilerPackage).Assembly.CodeBase).LocalPath;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\9.0\Packages\"
                + typeof(CLProfilerPackage).GUID.ToString("B")))
            {
                key.SetValue("CodeBase", codeBase);
            }
            string table = Path.ChangeExtension(codeBase, ".vsct");
            if (!File.Exists(table))
            {
                table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(table));
            }
            commandTable = new CommandTable(table);

            MainForm = CreateMainForm();
            HostObject.UiThread = MainForm;
            RegisterServices();

            Package = new CLProfilerPackage();
            Package.SetSite(this);
            if (projectFile != null)
            {
                OpenSolution(projectFile);
            }
        }

        public CLProfilerPackage Package { get; private set; }

        public Form MainForm { get; private set; }

        /// <summary>The open solution (the project), or null.</summary>
        public VcxProject Solution { get; private set; }

        /// <summary>A path of the package's as a path of this machine.</summary>
        public static string Native(string path)
        {
            return Path.DirectorySeparatorChar == '/' && path != null ? path.Replace('\\', '/') : path;
        }

        /// <summary>Invokes a command on the command service of target (a tool window pane), or of
        /// the package when target is null; false when no enabled command has that id.</summary>
        public bool InvokeCommand(Guid commandSet, int id, IServiceProvider target = null)
        {
            MenuCommandService service = (target ?? Package).GetService(typeof(IMenuCommandService)) as MenuCommandService;
            MenuCommand command = service == null ? null : service.FindCommand(new CommandID(commandSet, id));
            if (command == null || !command.Enabled)
            {
                return false;
            }
            command.Invoke();
            return true;
        }

        /// <summary>Opens the project as the solution (closing the open one) and raises OnAfterOpenSolution.</summary>
        public void OpenSolution(string projectFile)
        {
            CloseSolution();
            // Unlike Visual Studio, which opens a .sln holding projects, here the one .vcxproj
            // given stands for the whole solution, and sinks get only OnAfterOpenSolution, with no
            // project events.
            Solution = new VcxProject(projectFile);
            MainForm.Text = Solution.Name + " - VsHost";
            Output("Opened " + Solution.FullName + " (" + Solution.ActiveConfiguration + ")\n");
            foreach (IVsSolutionEvents sink in solutionSinks.Values.ToList())
            {
                sink.OnAfterOpenSolution(null, 0);
            }
        }

        /// <summary>Raises OnBeforeCloseSolution, closes the solution and its documents, raises OnAfterCloseSolution.</summary>
        public void CloseSolution()
        {
            if (Solution == null)
            {
                return;
            }
            // Visual Studio first asks every sink OnQueryCloseSolution so that one can cancel the
            // close, and it raises project close events; here neither happens, so a close always
            // goes through.
            foreach (IVsSolutionEvents sink in solutionSinks.Values.ToList())
            {
                sink.OnBeforeCloseSolution(null);
            }
            foreach (HostObject view in textViews.Values.ToList())
            {
                ((IVsWindowFrame)view.Object).CloseFrame(0);
            }
            textViews.Clear();
            Solution = null;
            MainForm.Text = "VsHost";
            foreach (IVsSolutionEvents sink in solutionSinks.Values.ToList())
            {
                sink.OnAfterCloseSolution(null);
            }
        }

        /// <summary>Answers the next modal dialog of the coming 10 seconds with a button of that result
        /// (by its text, as the message boxes of Mono's WinForms have it), e.g. DialogResult.Yes.</summary>
        public void AnswerMessageBox(DialogResult answer)
        {
            Timer timer = new Timer { Interval = 100 };
            DateTime end = DateTime.Now.AddSeconds(10);
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now > end)
                {
                    timer.Dispose();
                    return;
                }
                Button button = Application.OpenForms.Cast<Form>().Where(f => f.Modal)
                    .SelectMany(f => f.Controls.OfType<Button>())
                    .FirstOrDefault(b => b.DialogResult == answer || b.Text.Replace("&", string.Empty) == answer.ToString());
                if (button != null)
                {
                    timer.Dispose();
                    button.PerformClick();
                }
            };
            timer.Start();
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            object service;
            return services.TryGetValue(serviceType.GUID, out service) ? service : null;
        }

        public void Dispose()
        {
            CloseSolution();
            if (HostObject.UiThread == MainForm)
            {
                HostObject.UiThread = null;
            }
            MainForm.Dispose();
        }

        private void Output(string text)
        {
            outputBox.AppendText(text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        }

        private Form CreateMainForm()
        {
            Form form = new Form
            {
                Text = "VsHost", StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(1280, 900),
            };
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open Project...", null, (s, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "C++ projects (*.vcxproj)|*.vcxproj" })
                {
                    if (dialog.ShowDialog(form) == DialogResult.OK)
                    {
                        OpenSolution(dialog.FileName);
                    }
                }
            });
            file.DropDownItems.Add("&Close Solution", null, (s, e) => CloseSolution());
            file.DropDownItems.Add("E&xit", null, (s, e) => form.Close());
            menu.Items.Add(file);
            menu.Items.Add(new ToolStripMenuItem("&View"));

            // the shell's groups that the command table places buttons in
            foreach (string[] group in CommandTable.ShellGroups)
            {
                List<CommandTable.Button> buttons = commandTable.ButtonsIn(group[0], group[1]);
                ToolStripItemCollection items = menu.Items;
                for (int i = 2; i < group.Length && buttons.Count > 0; i++)
                {
                    ToolStripMenuItem item = items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text.Replace("&", string.Empty) == group[i]);
                    if (item == null)
                    {
                        item = new ToolStripMenuItem(group[i]);
                        items.Add(item);
                    }
                    items = item.DropDownItems;
                }
                foreach (CommandTable.Button button in buttons)
                {
                    CommandID command = button.Command;
                    items.Add(button.Text, null, (s, e) => InvokeCommand(command.Guid, command.ID));
                }
            }

            Panel output = new Panel { Dock = DockStyle.Fill };
            output.Controls.Add(outputBox);
            output.Controls.Add(new Label { Text = "Output - General", Dock = DockStyle.Top, Height = 18, BackColor = SystemColors.ControlDark });
            SplitContainer documentsAndOutput = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2 };
            documentsAndOutput.Panel1.Controls.Add(documentTabs);
            documentsAndOutput.Panel2.Controls.Add(output);
            sides.FixedPanel = FixedPanel.Panel1;
            sides.Panel1.Controls.Add(toolTabs);
            sides.Panel2.Controls.Add(documentsAndOutput);
            sides.Panel1Collapsed = true;

            StatusStrip status = new StatusStrip();
            status.Items.Add(statusLabel);
            form.Controls.Add(sides);
            form.Controls.Add(menu);
            form.Controls.Add(status);
            form.MainMenuStrip = menu;
            form.Load += (s, e) =>
            {
                sides.SplitterDistance = 420;
                documentsAndOutput.SplitterDistance = Math.Max(50, documentsAndOutput.Height - 170);
            };
            form.FormClosing += (s, e) => CloseSolution();
            IntPtr handle = form.Handle;
            return form;
        }

        private void Register(object service, params Type[] types)
        {
            foreach (Type type in types)
            {
                services[type.GUID] = service;
            }
        }

        private void RegisterServices()
        {
            Register(Automation.CreateDte(() => Solution, Output), typeof(EnvDTE.DTE), typeof(EnvDTE80.DTE2), typeof(SDTE));

            // EnableModeless is answered S_OK and its argument is ignored, so no modeless window
            // is disabled or enabled as it would be in Visual Studio.
            Register(new HostObject("UIShell", typeof(IVsUIShell))
                .On("ShowMessageBox", a =>
                {
                    // IDOK..IDNO are the DialogResult values; OLEMSGICON and OLEMSGDEFBUTTON map by a factor
                    int buttons = (int)(OLEMSGBUTTON)a[6];
                    DialogResult result = MessageBox.Show(MainForm, (string)a[3], (string)a[2],
                        buttons == (int)OLEMSGBUTTON.OLEMSGBUTTON_YESALLNOCANCEL ? MessageBoxButtons.YesNoCancel : (MessageBoxButtons)buttons,
                        (MessageBoxIcon)(16 * (int)(OLEMSGICON)a[8]),
                        (MessageBoxDefaultButton)(256 * Math.Min(2, (int)(OLEMSGDEFBUTTON)a[7])));
                    a[10] = (int)result;
                    return VSConstants.S_OK;
                })
                .On("CreateToolWindow", a =>
                {
                    ToolWindowPane pane = (ToolWindowPane)a[2];
                    // In Visual Studio every tool window docks as a tool window, but here a pane
                    // goes to the tool tabs only when it has a toolbar and otherwise becomes a
                    // document tab.
                    a[9] = CreateFrame((string)a[7], pane.ToolBar != null ? toolTabs : documentTabs,
                        () => (Control)pane.Window, pane.ToolBar == null ? null : CreateToolBar(pane), null).Object;
                    return VSConstants.S_OK;
                })
                .On("GetDialogOwnerHwnd", a =>
                {
                    a[0] = MainForm.Handle;
                    return VSConstants.S_OK;
                })
                .On("EnableModeless", a => VSConstants.S_OK).Object, typeof(SVsUIShell), typeof(IVsUIShell));

            Register(new HostObject("Statusbar", typeof(IVsStatusbar))
                .On("SetText", a =>
                {
                    statusLabel.Text = (string)a[0];
                    return VSConstants.S_OK;
                })
                .On("GetText", a =>
                {
                    a[0] = statusLabel.Text;
                    return VSConstants.S_OK;
                })
                .On("Clear", a =>
                {
                    statusLabel.Text = string.Empty;
                    return VSConstants.S_OK;
                }).Object, typeof(SVsStatusbar), typeof(IVsStatusbar));

            Register(new HostObject("Solution", typeof(IVsSolution))
                .On("AdviseSolutionEvents", a =>
                {
                    uint cookie = nextCookie++;
                    solutionSinks[cookie] = (IVsSolutionEvents)a[0];
                    a[1] = cookie;
                    return VSConstants.S_OK;
                })
                .On("UnadviseSolutionEvents", a => solutionSinks.Remove((uint)a[0]) ? VSConstants.S_OK : VSConstants.E_FAIL).Object,
                typeof(SVsSolution), typeof(IVsSolution));

            Register(new HostObject("UIShellOpenDocument", typeof(IVsUIShellOpenDocument))
                .On("OpenDocumentViaProject", a =>
                {
                    // Any existing file opens as a read-only text view, whatever editor Visual
                    // Studio would choose for it. No hierarchy is handed back and the item id is
                    // VSITEMID_NIL. A missing file gives E_FAIL after a line in the output.
                    HostObject frame = OpenTextView((string)a[0]);
                    a[4] = VSConstants.VSITEMID_NIL;
                    a[5] = frame == null ? null : frame.Object;
                    return frame == null ? VSConstants.E_FAIL : VSConstants.S_OK;
                }).Object, typeof(SVsUIShellOpenDocument), typeof(IVsUIShellOpenDocument));

            Register(new HostObject("TextManager", typeof(IVsTextManager), typeof(VsTextManager))
                .On("NavigateToLineAndColumn", a =>
                {
                    HostObject buffer = HostObject.Of(a[0]);
                    TextBox box = buffer == null ? null : buffer.Tag as TextBox;
                    if (box == null)
                    {
                        return VSConstants.E_INVALIDARG;
                    }
                    ((IVsWindowFrame)textViews.Values.First(v => ((TabPage)v.Tag).Controls.Contains(box)).Object).Show();
                    GoTo(box, (int)a[2], (int)a[3], (int)a[4], (int)a[5]);
                    return VSConstants.S_OK;
                }).Object, typeof(SVsTextManager), typeof(VsTextManagerClass), typeof(IVsTextManager), typeof(VsTextManager));

            object generalPane = new HostObject("OutputWindowPane", typeof(IVsOutputWindowPane))
                .On("OutputString", a =>
                {
                    Output((string)a[0]);
                    return VSConstants.S_OK;
                })
                .On("OutputStringThreadSafe", a =>
                {
                    Output((string)a[0]);
                    return VSConstants.S_OK;
                })
                .On("Activate", a => VSConstants.S_OK)
                .On("Clear", a =>
                {
                    outputBox.Clear();
                    return VSConstants.S_OK;
                }).Object;
            Register(new HostObject("OutputWindow", typeof(IVsOutputWindow))
                .On("GetPane", a =>
                {
                    bool general = (Guid)a[0] == VSConstants.GUID_OutWindowGeneralPane;
                    a[1] = general ? generalPane : null;
                    return general ? VSConstants.S_OK : VSConstants.E_FAIL;
                }).Object, typeof(SVsOutputWindow), typeof(IVsOutputWindow));
        }

        /// <summary>A window frame: a tab holding the content under its toolbar.</summary>
        private HostObject CreateFrame(string caption, TabControl tabs, Func<Control> content, ToolStrip toolBar, object docData)
        {
            TabPage page = new TabPage(caption ?? string.Empty);
            HostObject frame = new HostObject("WindowFrame", typeof(IVsWindowFrame)) { Tag = page };
            Func<object[], object> show = a =>
            {
                if (page.Controls.Count == 0)
                {
                    Control control = content();
                    control.Dock = DockStyle.Fill;
                    page.Controls.Add(control);
                    if (toolBar != null)
                    {
                        page.Controls.Add(toolBar);
                    }
                }
                if (page.Parent == null)
                {
                    tabs.TabPages.Add(page);
                }
                tabs.SelectedTab = page;
                sides.Panel1Collapsed = toolTabs.TabCount == 0;
                return VSConstants.S_OK;
            };
            Func<object[], object> hide = a =>
            {
                if (page.Parent != null)
                {
                    tabs.TabPages.Remove(page);
                }
                sides.Panel1Collapsed = toolTabs.TabCount == 0;
                return VSConstants.S_OK;
            };
            // CloseFrame ignores its save options, so no save prompt appears, and it only removes
            // the tab, as Hide does; the page and its content stay, and a later Show puts them
            // back.
            return frame.On("Show", show).On("ShowNoActivate", show).On("Hide", hide).On("CloseFrame", hide)
                .On("IsVisible", a => page.Parent != null ? VSConstants.S_OK : VSConstants.S_FALSE)
                .On("IsOnScreen", a =>
                {
                    a[0] = page.Parent != null ? 1 : 0;
                    return VSConstants.S_OK;
                })
                .On("SetProperty", a =>
                {
                    // Only the caption can be set, and only DocData and the caption can be read
                    // back. Every other frame property gives E_NOTIMPL, where Visual Studio
                    // supports many.
                    if ((int)a[0] != (int)__VSFPROPID.VSFPROPID_Caption)
                    {
                        return VSConstants.E_NOTIMPL;
                    }
                    page.Text = (string)a[1];
                    return VSConstants.S_OK;
                })
                .On("GetProperty", a =>
                {
                    int id = (int)a[0];
                    a[1] = id == (int)__VSFPROPID.VSFPROPID_DocData ? docData
                        : id == (int)__VSFPROPID.VSFPROPID_Caption ? page.Text : null;
                    return a[1] != null ? VSConstants.S_OK : VSConstants.E_NOTIMPL;
                });
        }

        /// <summary>The toolbar the command table gives the pane; its buttons invoke the pane's commands.</summary>
        private ToolStrip CreateToolBar(ToolWindowPane pane)
        {
            ToolStrip strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            foreach (List<CommandTable.Button> group in commandTable.Toolbar(pane.ToolBar))
            {
                if (strip.Items.Count > 0)
                {
                    strip.Items.Add(new ToolStripSeparator());
                }
                foreach (CommandTable.Button button in group)
                {
                    CommandID command = button.Command;
                    strip.Items.Add(new ToolStripButton(button.Text, null, (s, e) => InvokeCommand(command.Guid, command.ID, pane))
                    {
                        DisplayStyle = ToolStripItemDisplayStyle.Text,
                    });
                }
            }
            return strip;
        }

        /// <summary>A text view of the file in the document tabs; its DocData is the text buffer the
        /// text manager navigates in. Null when the file does not exist.</summary>
        private HostObject OpenTextView(string fileName)
        {
            string path = File.Exists(fileName) ? fileName : Native(fileName);
            if (!File.Exists(path))
            {
                Output("Cannot open " + fileName + ": no such file\n");
                return null;
            }
            path = Path.GetFullPath(path);
            HostObject frame;
            if (!textViews.TryGetValue(path, out frame))
            {
                TextBox box = new TextBox
                {
                    Multiline = true, ReadOnly = true, WordWrap = false, HideSelection = false, ScrollBars = ScrollBars.Both,
                    Font = new Font(FontFamily.GenericMonospace, 9f), BackColor = Color.White,
                    Text = File.ReadAllText(path).Replace("\r\n", "\n").Replace("\n", Environment.NewLine),
                };
                object buffer = new HostObject("TextBuffer", typeof(VsTextBuffer), typeof(IVsTextLines)) { Tag = box }.Object;
                frame = CreateFrame(Path.GetFileName(path), documentTabs, () => box, null, buffer);
                textViews[path] = frame;
            }
            ((IVsWindowFrame)frame.Object).Show();
            return frame;
        }

        /// <summary>Selects from (startLine, startColumn) to (endLine, endColumn), or the whole line
        /// when both are the same, and scrolls it into view.</summary>
        private static void GoTo(TextBox box, int startLine, int startColumn, int endLine, int endColumn)
        {
            Func<int, int> lineStart = line =>
            {
                int index = box.GetFirstCharIndexFromLine(Math.Max(0, line));
                return index < 0 ? box.TextLength : index;
            };
            int start = Math.Min(box.TextLength, lineStart(startLine) + startColumn);
            int end = Math.Min(box.TextLength, lineStart(endLine) + endColumn);
            // Visual Studio, given an empty span, only moves the caret there; this stub selects
            // the whole start line instead.
            if (start == end)
            {
                start = lineStart(startLine);
                end = lineStart(startLine + 1);
            }
            box.Select(start, Math.Max(0, end - start));
            box.ScrollToCaret();
            box.Focus();
        }
    }
}
