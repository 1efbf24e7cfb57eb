/*
 * Stand-in for the part of the Visual Studio SDK's Microsoft.VisualStudio.Shell assembly that the
 * package uses: Package, ToolWindowPane and OleMenuCommandService. The served assembly loads WPF as
 * soon as a package is sited, and WPF does not exist under Mono. These classes behave as the SDK
 * documents: a pane creates its own command service on demand; a package proffers its own command
 * service and asks its site for every other service; FindToolWindow creates a pane once per type
 * and id through the shell's IVsUIShell.CreateToolWindow, sets Package and Frame and calls
 * OnToolWindowCreated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// The command service of a package or a tool window: commands are added here and found by
    /// their CommandID when the shell invokes them.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }

    /// <summary>
    /// The base of a package. The shell creates it and calls SetSite with its service provider;
    /// SetSite then calls Initialize.
    /// </summary>
    public abstract class Package : IServiceProvider
    {
        private IServiceProvider site;
        private OleMenuCommandService menuCommandService;
        private readonly Dictionary<string, ToolWindowPane> toolWindows = new Dictionary<string, ToolWindowPane>();

        public int SetSite(IServiceProvider serviceProvider)
        {
            site = serviceProvider;
            if (site != null)
            {
                Initialize();
            }
            return 0;
        }

        protected virtual void Initialize()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService) || serviceType == typeof(OleMenuCommandService))
            {
                if (menuCommandService == null)
                {
                    menuCommandService = new OleMenuCommandService(this);
                }
                return menuCommandService;
            }
            return site == null ? null : site.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        /// <summary>
        /// Returns the pane of the given type and id, creating it and its frame when create is true.
        /// </summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            string key = toolWindowType.FullName + "#" + id;
            ToolWindowPane pane;
            if (toolWindows.TryGetValue(key, out pane) || !create)
            {
                return pane;
            }

            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            pane.Package = this;

            IVsUIShell uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (uiShell != null)
            {
                Guid clsid = Guid.Empty;
                Guid persistenceSlot = toolWindowType.GUID;
                Guid autoActivate = Guid.Empty;
                IVsWindowFrame frame;
                uiShell.CreateToolWindow(0, (uint)id, pane, ref clsid, ref persistenceSlot, ref autoActivate,
                    null, pane.Caption, null, out frame);
                pane.Frame = frame;
            }

            toolWindows[key] = pane;
            pane.OnToolWindowCreated();
            return pane;
        }
    }

    /// <summary>
    /// The base of a tool window: its content (Window), caption, toolbar and frame.
    /// </summary>
    public class ToolWindowPane : IServiceProvider, IDisposable
    {
        private readonly IServiceProvider provider;
        private OleMenuCommandService menuCommandService;
        private string caption;

        public ToolWindowPane(IServiceProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>The title; a change is passed on to the frame once there is one.</summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                IVsWindowFrame frame = Frame as IVsWindowFrame;
                if (frame != null)
                {
                    frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
                }
            }
        }

        public int BitmapResourceID { get; set; }

        public int BitmapIndex { get; set; }

        /// <summary>The toolbar the shell shows above the content, from the command table.</summary>
        public CommandID ToolBar { get; set; }

        public int ToolBarLocation { get; set; }

        public object Frame { get; set; }

        public Package Package { get; set; }

        /// <summary>The control the shell shows as the pane's content.</summary>
        public virtual IWin32Window Window
        {
            get { return null; }
        }

        public virtual void OnToolWindowCreated()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService) || serviceType == typeof(OleMenuCommandService))
            {
                if (menuCommandService == null)
                {
                    menuCommandService = new OleMenuCommandService(this);
                }
                return menuCommandService;
            }
            IServiceProvider parent = Package ?? provider;
            return parent == null ? null : parent.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Control control = Window as Control;
                if (control != null)
                {
                    control.Dispose();
                }
            }
        }
    }
}
