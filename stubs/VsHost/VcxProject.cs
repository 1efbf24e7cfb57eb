/*
 * Part of the stand-in for Visual Studio (the host program), doing only the host's part: the C++
 * project it opens as the solution (as Visual Studio does with a project opened alone, the solution
 * is taken to lie beside it, with the same name). The MSBuild properties are read from the
 * .vcxproj and its .vcxproj.user: PropertyGroups and ItemDefinitionGroups whose Condition holds for
 * a configuration, and the ProjectConfiguration items. Where a property is absent, Visual Studio's
 * default for a C++ project applies. Build stands in for the compiler: it succeeds when the output
 * file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;

namespace VsHost
{
    public sealed class VcxProject
    {
        public const string Kind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";

        private const string LinkOutputFile = "Link.OutputFile";
        private readonly List<XElement> documents = new List<XElement>();
        private readonly Dictionary<string, Dictionary<string, string>> properties = new Dictionary<string, Dictionary<string, string>>();

        public VcxProject(string path)
        {
            FullName = Path.GetFullPath(path);
            Name = Path.GetFileNameWithoutExtension(FullName);
            UniqueName = Path.GetFileName(FullName);
            ProjectDirectory = Path.GetDirectoryName(FullName) + @"\";
            SolutionFullName = Path.ChangeExtension(FullName, ".sln");
            documents.Add(XDocument.Load(FullName).Root);
            if (File.Exists(FullName + ".user"))
            {
                documents.Add(XDocument.Load(FullName + ".user").Root);
            }

            Configurations = documents.SelectMany(d => d.Descendants())
                .Where(e => e.Name.LocalName == "ProjectConfiguration")
                .Select(e => (string)e.Attribute("Include")).Distinct().ToList();
            if (Configurations.Count == 0)
            {
                Configurations.Add("Debug|Win32");
            }
            ActiveConfiguration = Configurations.FirstOrDefault(c => c.StartsWith("Debug|")) ?? Configurations[0];
            BuildState = vsBuildState.vsBuildStateNotStarted;
        }

        public string FullName { get; private set; }

        public string Name { get; private set; }

        /// <summary>The project's path relative to the solution's folder.</summary>
        public string UniqueName { get; private set; }

        /// <summary>The project's folder, ending in a backslash as Visual Studio gives it.</summary>
        public string ProjectDirectory { get; private set; }

        public string SolutionFullName { get; private set; }

        /// <summary>"Configuration|Platform" of each ProjectConfiguration item.</summary>
        public List<string> Configurations { get; private set; }

        /// <summary>The active "Configuration|Platform" (the first Debug one at first).</summary>
        public string ActiveConfiguration { get; set; }

        public vsBuildState BuildState { get; private set; }

        public int LastBuildInfo { get; private set; }

        /// <summary>The unevaluated value of a property in a configuration, or null.</summary>
        public string Property(string configuration, string name)
        {
            string value;
            return Properties(configuration).TryGetValue(name, out value) ? value : null;
        }

        /// <summary>The linker's output file, unevaluated.</summary>
        public string OutputFile(string configuration)
        {
            return Property(configuration, LinkOutputFile);
        }

        /// <summary>Expands the $(...) macros of a text in a configuration, as MSBuild does: an
        /// unknown name gives the environment variable of that name, or nothing.</summary>
        public string Evaluate(string configuration, string text)
        {
            return Expand(Properties(configuration), text, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>Stands in for the compiler: the build succeeds when the output file exists.</summary>
        public void Build(string configuration, Action<string> output)
        {
            if (!Configurations.Contains(configuration))
            {
                configuration = ActiveConfiguration;
            }
            string file = Evaluate(configuration, OutputFile(configuration));
            bool built = File.Exists(Host.Native(file));
            output("------ Build started: Project: " + Name + ", Configuration: " + configuration.Replace('|', ' ') + " ------\n");
            output(built ? "  " + Name + " -> " + file + "\n" : "  error: the output file " + file + " does not exist (VsHost compiles nothing)\n");
            output(string.Format("========== Build: {0} succeeded, {1} failed, 0 up-to-date, 0 skipped ==========\n", built ? 1 : 0, built ? 0 : 1));
            LastBuildInfo = built ? 0 : 1;
            BuildState = vsBuildState.vsBuildStateDone;
        }

        private Dictionary<string, string> Properties(string configuration)
        {
            Dictionary<string, string> props;
            if (properties.TryGetValue(configuration, out props))
            {
                return props;
            }

            string[] parts = configuration.Split('|');
            string platform = parts.Length > 1 ? parts[1] : "Win32";
            string platformDir = platform == "Win32" ? string.Empty : @"$(Platform)\";
            props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Configuration", parts[0] }, { "ConfigurationName", parts[0] },
                { "Platform", platform }, { "PlatformName", platform },
                { "ProjectDir", ProjectDirectory }, { "ProjectPath", FullName }, { "ProjectName", Name },
                { "ProjectFileName", UniqueName }, { "ProjectExt", Path.GetExtension(FullName) },
                { "MSBuildProjectDirectory", Path.GetDirectoryName(FullName) }, { "MSBuildProjectName", Name },
                { "SolutionDir", Path.GetDirectoryName(SolutionFullName) + @"\" }, { "SolutionPath", SolutionFullName },
                { "SolutionName", Name }, { "SolutionFileName", Path.GetFileName(SolutionFullName) }, { "SolutionExt", ".sln" },
                { "OutDir", @"$(SolutionDir)" + platformDir + @"$(Configuration)\" },
                { "IntDir", platformDir + @"$(Configuration)\" },
                { "TargetName", "$(ProjectName)" },
                { "TargetFileName", "$(TargetName)$(TargetExt)" },
                { "TargetPath", "$(TargetDir)$(TargetFileName)" },
                { "LocalDebuggerCommand", "$(TargetPath)" },
                { "LocalDebuggerCommandArguments", string.Empty },
                { "LocalDebuggerWorkingDirectory", "$(ProjectDir)" },
                { "LocalDebuggerEnvironment", string.Empty },
                { "LocalDebuggerMergeEnvironment", "true" },
                { LinkOutputFile, "$(OutDir)$(TargetName)$(TargetExt)" },
            };

            foreach (XElement group in documents.SelectMany(d => d.Elements()).Where(g => Holds(g, props)))
            {
                if (group.Name.LocalName == "PropertyGroup")
                {
                    foreach (XElement e in group.Elements().Where(e => Holds(e, props)))
                    {
                        props[e.Name.LocalName] = e.Value.Trim();
                    }
                }
                else if (group.Name.LocalName == "ItemDefinitionGroup")
                {
                    XElement output = group.Elements().Where(e => e.Name.LocalName == "Link")
                        .SelectMany(e => e.Elements()).LastOrDefault(e => e.Name.LocalName == "OutputFile" && Holds(e, props));
                    if (output != null)
                    {
                        props[LinkOutputFile] = output.Value.Trim();
                    }
                }
            }

            if (!props.ContainsKey("TargetExt"))
            {
                string type = Expand(props, props.ContainsKey("ConfigurationType") ? props["ConfigurationType"] : string.Empty, new HashSet<string>());
                props["TargetExt"] = type == "DynamicLibrary" ? ".dll" : type == "StaticLibrary" ? ".lib" : ".exe";
            }
            if (!props.ContainsKey("TargetDir"))
            {
                // the output folder as a full path
                string outDir = Expand(props, "$(OutDir)", new HashSet<string>());
                props["TargetDir"] = outDir.StartsWith("/") || outDir.StartsWith(@"\") || outDir.IndexOf(':') == 1 ? outDir : ProjectDirectory + outDir;
            }
            properties[configuration] = props;
            return props;
        }

        private static string Expand(Dictionary<string, string> props, string text, HashSet<string> expanding)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            return Regex.Replace(text, @"\$\(([^()]+)\)", m =>
            {
                string name = m.Groups[1].Value.Trim();
                string value;
                if (!expanding.Contains(name) && props.TryGetValue(name, out value))
                {
                    expanding.Add(name);
                    value = Expand(props, value, expanding);
                    expanding.Remove(name);
                    return value;
                }
                return Environment.GetEnvironmentVariable(name) ?? string.Empty;
            });
        }

        /// <summary>Whether the element's Condition holds: none, or 'a'=='b' / 'a'!='b' once expanded.</summary>
        private static bool Holds(XElement e, Dictionary<string, string> props)
        {
            string condition = (string)e.Attribute("Condition");
            if (string.IsNullOrWhiteSpace(condition))
            {
                return true;
            }
            Match m = Regex.Match(condition.Trim(), @"^'([^']*)'\s*(==|!=)\s*'([^']*)'$");
            if (!m.Success)
            {
                return false;
            }
            bool equal = string.Equals(Expand(props, m.Groups[1].Value, new HashSet<string>()),
                Expand(props, m.Groups[3].Value, new HashSet<string>()), StringComparison.OrdinalIgnoreCase);
            return m.Groups[2].Value == "==" ? equal : !equal;
        }
    }
}
