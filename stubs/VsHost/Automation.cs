/*
 * Part of the stand-in for Visual Studio (the host program), doing only the host's part: the
 * automation objects the package reads, with only the members it calls. EnvDTE: the DTE, its
 * Solution (FullName, Projects, SolutionBuild with StartupProjects, ActiveConfiguration,
 * BuildProject, BuildState, LastBuildInfo) and the Project (Name, UniqueName, FullName, Kind,
 * Object, the active configuration with its "OutputPath" and "WorkingDirectory" properties).
 * VCProjectEngine: the VCProject's configurations with Evaluate, DebugSettings and the linker tool.
 * Collections count and index from 1, or by name, as the automation model does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VsHost
{
    public static class Automation
    {
        /// <summary>The DTE; it answers the solution open at the time of each call.</summary>
        public static object CreateDte(Func<VcxProject> solution, Action<string> output)
        {
            // The DTE's Name is fixed at "VsHost" here, where Visual Studio answers with its own
            // product name.
            return new HostObject("DTE", typeof(DTE2), typeof(DTE))
                .Get("Solution", () => Solution(solution(), output))
                .Value("Name", "VsHost")
                .Get("FullName", () => Application.ExecutablePath)
                .Object;
        }

        private static object Solution(VcxProject p, Action<string> output)
        {
            var projects = new List<KeyValuePair<string, object>>();
            if (p != null)
            {
                projects.Add(new KeyValuePair<string, object>(p.UniqueName, Project(p)));
            }
            object build = new HostObject("SolutionBuild", typeof(SolutionBuild), typeof(SolutionBuild2))
                .Get("StartupProjects", () => p == null ? null : new object[] { p.UniqueName })
                .Get("ActiveConfiguration", () => new HostObject("SolutionConfiguration", typeof(SolutionConfiguration), typeof(SolutionConfiguration2))
                    .Value("Name", p == null ? string.Empty : p.ActiveConfiguration.Split('|')[0]).Object)
                .Get("BuildState", () => p == null ? vsBuildState.vsBuildStateNotStarted : p.BuildState)
                .Get("LastBuildInfo", () => p == null ? 0 : p.LastBuildInfo)
                .On("BuildProject", a =>
                {
                    // Only the configuration name is used here; the project unique name and the
                    // wait flag that Visual Studio's BuildProject takes are ignored.
                    p.Build((string)a[0], output);
                    return null;
                })
                .Object;
            return new HostObject("Solution", typeof(Solution), typeof(Solution2))
                .Get("FullName", () => p == null ? string.Empty : p.SolutionFullName)
                .Get("FileName", () => p == null ? string.Empty : p.SolutionFullName)
                .Value("IsOpen", p != null)
                .Value("Count", projects.Count)
                .Value("Projects", Collection("Projects", typeof(Projects), projects))
                .Value("SolutionBuild", build)
                .Object;
        }

        private static object Project(VcxProject p)
        {
            // Properties holds only OutputPath and WorkingDirectory here, so every other name
            // gives null instead of the full set Visual Studio offers.
            object configuration = new HostObject("Configuration", typeof(Configuration))
                .Get("ConfigurationName", () => p.ActiveConfiguration.Split('|')[0])
                .Get("PlatformName", () => p.ActiveConfiguration.Split('|')[1])
                .Get("Properties", () => Collection("Properties", typeof(Properties), new[]
                {
                    Property("OutputPath", p.Evaluate(p.ActiveConfiguration, "$(OutDir)")),
                    Property("WorkingDirectory", p.Evaluate(p.ActiveConfiguration, p.Property(p.ActiveConfiguration, "LocalDebuggerWorkingDirectory"))),
                }))
                .Object;
            // ProjectItems is always empty here, unlike Visual Studio, which lists the project's
            // files.
            return new HostObject("Project", typeof(Project))
                .Value("Name", p.Name)
                .Value("UniqueName", p.UniqueName)
                .Value("FullName", p.FullName)
                .Value("FileName", p.FullName)
                .Value("Kind", VcxProject.Kind)
                .Value("ProjectItems", Collection("ProjectItems", typeof(ProjectItems), new KeyValuePair<string, object>[0]))
                .Value("ConfigurationManager", new HostObject("ConfigurationManager", typeof(ConfigurationManager))
                    .Get("ActiveConfiguration", () => configuration).Object)
                .Get("Object", () => VCProject(p))
                .Object;
        }

        private static KeyValuePair<string, object> Property(string name, object value)
        {
            return new KeyValuePair<string, object>(name, new HostObject("Property", typeof(Property))
                .Value("Name", name).Value("Value", value).Object);
        }

        private static object VCProject(VcxProject p)
        {
            var configurations = p.Configurations.Select(c => new KeyValuePair<string, object>(c, VCConfiguration(p, c))).ToList();
            return new HostObject("VCProject", typeof(VCProject))
                .Value("Name", p.Name)
                .Value("ProjectFile", p.FullName)
                .Value("ProjectDirectory", p.ProjectDirectory)
                .Value("Configurations", Collection("IVCCollection", typeof(IVCCollection), configurations))
                .Object;
        }

        private static object VCConfiguration(VcxProject p, string name)
        {
            object debugSettings = new HostObject("VCDebugSettings", typeof(VCDebugSettings))
                .Get("Command", () => p.Property(name, "LocalDebuggerCommand"))
                .Get("CommandArguments", () => p.Property(name, "LocalDebuggerCommandArguments"))
                .Get("WorkingDirectory", () => p.Property(name, "LocalDebuggerWorkingDirectory"))
                .Get("Environment", () => p.Property(name, "LocalDebuggerEnvironment"))
                .Get("EnvironmentMerge", () => !string.Equals(p.Evaluate(name, p.Property(name, "LocalDebuggerMergeEnvironment")), "false", StringComparison.OrdinalIgnoreCase))
                .Object;
            var tools = new List<KeyValuePair<string, object>>();
            if (p.Evaluate(name, "$(ConfigurationType)") != "StaticLibrary")
            {
                // Tools holds at most the linker here, while Visual Studio's configuration also
                // has the compiler and other tools.
                tools.Add(new KeyValuePair<string, object>("VCLinkerTool", new HostObject("VCLinkerTool", typeof(VCLinkerTool))
                    .Value("toolName", "VCLinkerTool")
                    .Get("OutputFile", () => p.OutputFile(name)).Object));
            }
            return new HostObject("VCConfiguration", typeof(VCConfiguration))
                .Value("Name", name)
                .Value("ConfigurationName", name.Split('|')[0])
                .On("Evaluate", a => p.Evaluate(name, (string)a[0]))
                .Value("DebugSettings", debugSettings)
                .Value("Tools", Collection("IVCCollection", typeof(IVCCollection), tools))
                .Object;
        }

        /// <summary>A collection: Count, Item(index from 1 or name; null for an unknown name), foreach.</summary>
        private static object Collection(string name, Type type, IList<KeyValuePair<string, object>> items)
        {
            // A name that is not found gives null here, where Visual Studio's Projects and
            // Properties collections throw an ArgumentException.
            return new HostObject(name, type)
                .Value("Count", items.Count)
                .On("Item", a => a[0] is string
                    ? items.Where(i => string.Equals(i.Key, (string)a[0], StringComparison.OrdinalIgnoreCase)).Select(i => i.Value).FirstOrDefault()
                    : items[Convert.ToInt32(a[0]) - 1].Value)
                .On("GetEnumerator", a => items.Select(i => i.Value).ToList().GetEnumerator())
                .Object;
        }
    }
}
