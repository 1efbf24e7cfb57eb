/*
 * Finds projects in the open solution by unique name, reads settings of their active configuration
 * and turns them into absolute paths for profiling runs. Most queries start from the first startup
 * project, which GetProject and GetSubProject locate by searching through solution folders. Paths
 * taken from project settings go through ReplaceMacrosInPath, which first lets the matching VC
 * configuration evaluate macros and then substitutes a fixed set itself; GetFullOutputFile,
 * GetFullProjectDir and GetWorkingDir then anchor the result to the project directory.
 * GetSessionDir builds a per-session ProfilerOutput folder and clears earlier result files from
 * it. Several helpers cast project.Object to VCProject, so they apply only to C++ projects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// Util
    /// </summary>
    public static class SolutionUtil
    {
        /// <summary>
        /// Name/value pair; GetProjectDirs fills Name with the project name and Property with the
        /// project's full directory.
        /// </summary>
        public struct ProjectProperty
        {
            public string Name;
            public string Property;
        };

        /// <summary>
        /// Returns the first project whose UniqueName equals strProject, searching each top-level
        /// project and, through GetSubProject, the contents of solution folders; returns null when
        /// either argument is null or nothing matches.
        /// </summary>
        public static EnvDTE.Project GetProject(EnvDTE.Solution solution, string strProject)
        {
            EnvDTE.Project result = null;
            EnvDTE.Project subResult = null;

            if (solution != null)
            {
                if (strProject != null)
                {
                    // Search order follows the solution's project order, so on duplicate unique
                    // names the first one found wins.
                    foreach (EnvDTE.Project p in solution.Projects)
                    {
                        subResult = SolutionUtil.GetSubProject(p, strProject);
                        if (subResult != null)
                        {
                            result = subResult;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        //-----------------------------------------------------------------------------
        public static EnvDTE.Project GetSubProject(EnvDTE.Project project, string strProject)
        {
            EnvDTE.Project result = null;
            EnvDTE.Project subResult = null;

            if (project != null)
            {
                if (strProject != null)
                {
                    if (project.UniqueName == strProject)
                    {
                        result = project;
                    }
                    else
                    {
                        // Kind == solution folder
                        if (project.Kind == "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}")
                        {
                            foreach (EnvDTE.ProjectItem pi in project.ProjectItems)
                            {
                                subResult = SolutionUtil.GetSubProject(pi.SubProject, strProject);
                                if (subResult != null)
                                {
                                    result = subResult;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        //-----------------------------------------------------------------------------
        public static bool GetOutputPath(EnvDTE80.DTE2 dte, out string strOutputPath)
        {
            // StartupProjects holds unique-name strings, so only the first entry is used; null
            // means no startup project is set.
            Array projs = (Array)dte.Solution.SolutionBuild.StartupProjects;
            if (projs == null)
            {
                strOutputPath = null;
                return false;
            }

            String strProj = projs.GetValue(0).ToString();

            EnvDTE.Project project = SolutionUtil.GetProject(dte.Solution, strProj);
            // Reads the "OutputPath" property of the project's active configuration as it stands;
            // no macro expansion happens here.
            strOutputPath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value.ToString();
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetOutputPath(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strOutputPath)
        {
            strOutputPath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value.ToString();
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetProjectDir(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strProjectDir)
        {
            // Directory of the project file with a trailing backslash, so a file name can be
            // appended directly, for example directory + "app.exe".
            strProjectDir = Path.GetDirectoryName(project.FullName) + @"\";
            return true;
        }

        //-----------------------------------------------------------------------------
        public static void GetProjectDirs(EnvDTE80.DTE2 dte, ref List<ProjectProperty> projDirList)
        {
            foreach (EnvDTE.Project proj in dte.Solution.Projects)
            {
                // check if project is itself VCProj
                string strProjectFullPath;
                if (IsVCProj(proj.FullName))
                {
                    if (GetFullProjectDir(proj, dte, out strProjectFullPath))
                    {
                        ProjectProperty projProp = new ProjectProperty();
                        projProp.Name = proj.Name;
                        projProp.Property = strProjectFullPath;
                        projDirList.Add(projProp);
                    }
                }
                else if (proj != null)
                {
                    GetSubProjectDirs(proj, dte, ref projDirList);
                }
            }
        }

        //-----------------------------------------------------------------------------
        public static void GetSolutionDir(EnvDTE80.DTE2 dte, out string strSolutionDir)
        {
            // Trailing backslash matches GetProjectDir, so $(SolutionDir) replacements end in a
            // separator as build macros do.
            strSolutionDir = Path.GetDirectoryName(dte.Solution.FullName) + @"\";
        }

        //-----------------------------------------------------------------------------
        public static bool FindProjectConfig(string strConfigurationName, string strPlatformName, IVCCollection configs, out VCConfiguration cfg)
        {
            String strOutputConfigurationName = strConfigurationName + "|" + strPlatformName;
            // The VC collection is indexed from 1, hence the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= configs.Count; i++)
            {
                cfg = ((VCConfiguration)(configs.Item(i)));
                if (cfg.Name == strOutputConfigurationName)
                {
                    return true;
                }
            }

            cfg = null;
            return false;
        }

        //-----------------------------------------------------------------------------
        public static bool GetConfigurationName(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strConfigurationName)
        {
            strConfigurationName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetPlatformName(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strPlatformName)
        {
            strPlatformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetActivePlatformName(EnvDTE80.DTE2 dte, out string strPlatformName)
        {
            // The active project here is the first startup project, not the project selected in
            // the editor.
            EnvDTE.Project project = SolutionUtil.GetActiveProject(dte);
            if (project == null)
            {
                strPlatformName = null;
                return false;
            }

            return SolutionUtil.GetPlatformName(project, dte, out strPlatformName);
        }

        //-----------------------------------------------------------------------------
        public static bool GetProjectName(EnvDTE80.DTE2 dte, out string strProjectName)
        {
            Array projs = (Array)dte.Solution.SolutionBuild.StartupProjects;
            if (projs == null)
            {
                strProjectName = null;
                return false;
            }

            String strProj = projs.GetValue(0).ToString();

            EnvDTE.Project project = SolutionUtil.GetProject(dte.Solution, strProj);
            strProjectName = project.Name;

            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetProjectName(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strProjectName)
        {
            strProjectName = project.Name;
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool ReplaceMacrosInPath(EnvDTE.Project project, EnvDTE80.DTE2 dte, ref string strPath)
        {
            // attempt to read macros directly from VC2010 projects
            VCProject vcProject = (VCProject)project.Object;
            IVCCollection vcConfigs = (IVCCollection)vcProject.Configurations;

            VCConfiguration cfg;
            if (SolutionUtil.FindProjectConfig(project.ConfigurationManager.ActiveConfiguration.ConfigurationName, project.ConfigurationManager.ActiveConfiguration.PlatformName, vcConfigs, out cfg))
            {
                // If the evaluated text still starts with "$(", the leading macro could not be
                // resolved and the path is returned as is, with true, skipping the fallback
                // substitutions.
                strPath = cfg.Evaluate(strPath);

                if (strPath.IndexOf("$(") == 0)
                {
                    return true;
                }
            }

            // Composite macros are split into their parts first, so later steps replace the parts;
            // for example "$(TargetPath)" becomes "$(TargetDir)$(TargetName)$(TargetExt)", then
            // OutputPath + project name + ".exe".
            if (strPath.Contains("$(TargetFileName)"))
            {
                strPath = strPath.Replace("$(TargetFileName)", "$(TargetName)$(TargetExt)");
            }

            if (strPath.Contains("$(TargetPath)"))
            {
                strPath = strPath.Replace("$(TargetPath)", "$(TargetDir)$(TargetName)$(TargetExt)");
            }
            if (strPath.Contains("$(ConfigurationName)"))
            {
                string strConfigName;
                if (!SolutionUtil.GetConfigurationName(project, dte, out strConfigName))
                {
                    return false;
                }
                strPath = strPath.Replace("$(ConfigurationName)", strConfigName);
            }
            // $(InputDir) and $(ProjectDir) both map to the project file's directory, which ends
            // in a backslash.
            if (strPath.Contains("$(InputDir)") || strPath.Contains("$(ProjectDir)"))
            {
                string strProjectDir;
                if (!SolutionUtil.GetProjectDir(project, dte, out strProjectDir))
                {
                    return false;
                }
                strPath = strPath.Replace("$(InputDir)", strProjectDir);
                strPath = strPath.Replace("$(ProjectDir)", strProjectDir);
            }
            // $(OutDir) and $(TargetDir) both map to the raw "OutputPath" property of the active
            // configuration.
            if (strPath.Contains("$(OutDir)") || strPath.Contains("$(TargetDir)"))
            {
                string strOutDir;
                if (!SolutionUtil.GetOutputPath(project, dte, out strOutDir))
                {
                    return false;
                }
                strPath = strPath.Replace("$(OutDir)", strOutDir);
                strPath = strPath.Replace("$(TargetDir)", strOutDir);
            }
            if (strPath.Contains("$(PlatformName)"))
            {
                string strPlatformName;
                if (!SolutionUtil.GetPlatformName(project, dte, out strPlatformName))
                {
                    return false;
                }
                strPath = strPath.Replace("$(PlatformName)", strPlatformName);
            }
            // $(TargetName) is taken as the project name, so a target name set differently in the
            // project is not reflected here.
            if (strPath.Contains("$(ProjectName)") || strPath.Contains("$(TargetName)"))
            {
                string strProjectName;
                if (!SolutionUtil.GetProjectName(project, dte, out strProjectName))
                {
                    return false;
                }
                strPath = strPath.Replace("$(ProjectName)", strProjectName);
                strPath = strPath.Replace("$(TargetName)", strProjectName);
            }
            if (strPath.Contains("$(SolutionDir)"))
            {
                string strSolutionDir;
                SolutionUtil.GetSolutionDir(dte, out strSolutionDir);
                strPath = strPath.Replace("$(SolutionDir)", strSolutionDir);
            }
            // This step runs last because the earlier splits of $(TargetFileName) and
            // $(TargetPath) can produce $(TargetExt); the extension is always taken as ".exe".
            if (strPath.Contains("$(TargetExt)"))
            {
                strPath = strPath.Replace("$(TargetExt)", ".exe");
            }

            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetActiveFullOutputFile(EnvDTE80.DTE2 dte, out string strFullOutputFile)
        {
            EnvDTE.Project project = GetActiveProject(dte);
            if (project == null)
            {
                strFullOutputFile = null;
                return false;
            }

            string strOutputFile;
            if (!SolutionUtil.GetOutputFile(project, dte, out strOutputFile))
            {
                strFullOutputFile = null;
                return false;
            }

            return SolutionUtil.GetFullOutputFile(project, dte, strOutputFile, out strFullOutputFile);
        }

        //-----------------------------------------------------------------------------
        public static bool GetFullOutputFile(EnvDTE.Project project, EnvDTE80.DTE2 dte, string strOutputFile, out string strFullOutputFile)
        {
            if (!SolutionUtil.ReplaceMacrosInPath(project, dte, ref strOutputFile))
            {
                strFullOutputFile = null;
                return false;
            }

            strOutputFile = strOutputFile.Replace('/', '\\');

            //prepend the project directory if necessary
            int firstSep = strOutputFile.IndexOf("\\");
            // Only a path with no separator at all is prefixed, so "app.exe" becomes project
            // directory + "app.exe", while "..\bin\app.exe" or an absolute path is returned
            // unchanged.
            if (firstSep < 0)
            {
                string strProjectDir = string.Empty;
                if (!SolutionUtil.GetProjectDir(project, dte, out strProjectDir))
                {
                    strFullOutputFile = strOutputFile;
                    return false;
                }

                strOutputFile = strProjectDir + strOutputFile;
            }

            strFullOutputFile = strOutputFile;
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetFullProjectDir(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strFullProjectDir)
        {
            string strProjectDir;
            if (!SolutionUtil.GetProjectDir(project, dte, out strProjectDir))
            {
                strFullProjectDir = null;
                return false;
            }

            if (!SolutionUtil.ReplaceMacrosInPath(project, dte, ref strProjectDir))
            {
                strFullProjectDir = null;
                return false;
            }

            strFullProjectDir = strProjectDir;

            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetSessionDir(EnvDTE.Project project, EnvDTE80.DTE2 dte, String strSessionName, out string strSessionDir)
        {
            if (!SolutionUtil.GetFullProjectDir(project, dte, out strSessionDir))
            {
                return false;
            }

            strSessionDir = strSessionDir + @"\ProfilerOutput\" + strSessionName + @"\";

            if (!Directory.Exists(strSessionDir))
            {
                Directory.CreateDirectory(strSessionDir);
                // Checks again after CreateDirectory so that a folder that still does not exist is
                // reported as false.
                if (!Directory.Exists(strSessionDir))
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    string[] filePaths = Directory.GetFiles(strSessionDir);
                    foreach (string filePath in filePaths)
                    {
                        // EndsWith is case-sensitive here, so a file ending ".HTML" is not
                        // deleted.
                        if (filePath.EndsWith(".html") ||
                            filePath.EndsWith(".js") ||
                            filePath.EndsWith(".css") ||
                            filePath.EndsWith(".atp") ||
                            filePath.EndsWith(".csv") ||
                            filePath.EndsWith(".occupancy") ||
                            filePath.EndsWith(".perfmarker") ||
                            filePath.EndsWith(".st") ||
                            filePath.EndsWith(".il") ||
                            filePath.EndsWith(".cl") ||
                            filePath.EndsWith(".isa") ||
                            filePath.EndsWith(".asm"))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Deletion errors are only written to standard error; the method still returns
                    // true and some older files may remain.
                    Console.Error.WriteLine(exp.Message);
                    Console.Error.WriteLine(exp.StackTrace);
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up the first startup project and prepares its session folder through
        /// GetSessionDir; false with null output when no startup project is set.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1#", Justification = "Work at presentation layer.")]
        //-----------------------------------------------------------------------------
        public static bool GetActiveSessionDir(EnvDTE80.DTE2 dte, String strSessionName, out string strSessionDir)
        {
            EnvDTE.Project project = SolutionUtil.GetActiveProject(dte);
            if (project == null)
            {
                strSessionDir = null;
                return false;
            }

            return SolutionUtil.GetSessionDir(project, dte, strSessionName, out strSessionDir);
        }

        //-----------------------------------------------------------------------------
        public static bool BuildActiveProject(EnvDTE80.DTE2 dte)
        {
            Array projs = (Array)dte.Solution.SolutionBuild.StartupProjects;
            String strPlatformName = null;

            if (projs == null)
            {
                return false;
            }

            String strProj = projs.GetValue(0).ToString();

            EnvDTE.Project activeProject = SolutionUtil.GetProject(dte.Solution, strProj);
            // The platform comes from the project's active configuration, while the configuration
            // name below comes from the solution's active configuration.
            SolutionUtil.GetPlatformName(activeProject, dte, out strPlatformName);

            // build the startup project and wait for the build to finish
            dte.Solution.SolutionBuild.BuildProject(dte.Solution.SolutionBuild.ActiveConfiguration.Name + "|" + strPlatformName, strProj, true);

            // LastBuildInfo counts the projects that failed in the last build, so 0 means every
            // built project succeeded.
            return (dte.Solution.SolutionBuild.BuildState == vsBuildState.vsBuildStateDone && dte.Solution.SolutionBuild.LastBuildInfo == 0);
        }

        //-----------------------------------------------------------------------------
        public static bool IsActiveProjectDirty(EnvDTE80.DTE2 dte)
        {
            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetDebugSettings(EnvDTE80.DTE2 dte, out string strCommand, out string strCommandArguments, out string strEnvironment, out bool mergeEnvironment)
        {
            Array projs = (Array)dte.Solution.SolutionBuild.StartupProjects;
            if (projs == null)
            {
                strCommand = null;
                strCommandArguments = null;
                strEnvironment = null;
                mergeEnvironment = false;
                return false;
            }

            String strProj = projs.GetValue(0).ToString();
            EnvDTE.Project project = SolutionUtil.GetProject(dte.Solution, strProj);

            if (!IsVCProj(project.FullName))
            {
                strCommand = null;
                strCommandArguments = null;
                strEnvironment = null;
                mergeEnvironment = false;
                return false;
            }
            VCProject vcProject = (VCProject)project.Object;
            IVCCollection vcConfigs = (IVCCollection)vcProject.Configurations;

            VCConfiguration cfg;
            if (SolutionUtil.FindProjectConfig(project.ConfigurationManager.ActiveConfiguration.ConfigurationName, project.ConfigurationManager.ActiveConfiguration.PlatformName, vcConfigs, out cfg))
            {
                VCDebugSettings debugSettings = (VCDebugSettings)cfg.DebugSettings;

                // An empty command, or one that cannot be expanded, becomes an empty string rather
                // than null, so callers can tell "no command" from "no configuration".
                if (string.IsNullOrEmpty(debugSettings.Command) || !SolutionUtil.GetFullOutputFile(project, dte, debugSettings.Command, out strCommand))
                {
                    strCommand = string.Empty;
                }

                strCommandArguments = debugSettings.CommandArguments;

                if (!string.IsNullOrEmpty(debugSettings.Environment))
                {
                    // Environment variables written as %NAME% are expanded before build macros; if
                    // macro expansion fails the whole environment becomes empty.
                    strEnvironment = Environment.ExpandEnvironmentVariables(debugSettings.Environment);
                    if (!SolutionUtil.ReplaceMacrosInPath(project, dte, ref strEnvironment))
                    {
                        strEnvironment = string.Empty;
                    }
                }
                else
                {
                    strEnvironment = string.Empty;
                }

                mergeEnvironment = debugSettings.EnvironmentMerge;
            }
            else
            {
                strCommand = null;
                strCommandArguments = null;
                strEnvironment = null;
                mergeEnvironment = false;
                return false;
            }

            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetWorkingDir(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strWorkingDir)
        {
            strWorkingDir = project.ConfigurationManager.ActiveConfiguration.Properties.Item("WorkingDirectory").Value.ToString();

            string strWDir = strWorkingDir;
            // Expansion works on a copy, so on failure strWorkingDir still holds the unexpanded
            // property value while false is returned.
            if (!SolutionUtil.ReplaceMacrosInPath(project, dte, ref strWDir))
            {
                return false;
            }

            strWorkingDir = strWDir;
            if (strWorkingDir.StartsWith("..") || string.IsNullOrEmpty(strWorkingDir.Trim()))
            {
                string strProjectDir;
                if (SolutionUtil.GetFullProjectDir(project, dte, out strProjectDir))
                {
                    strWorkingDir = strProjectDir + strWorkingDir;
                }
            }

            // Only one trailing backslash is removed, so a project directory "X\" yields "X".
            if (strWorkingDir.EndsWith(@"\"))
            {
                strWorkingDir = strWorkingDir.Remove(strWorkingDir.Length - 1);
            }

            return true;
        }

        //-----------------------------------------------------------------------------
        public static bool GetActiveWorkingDir(EnvDTE80.DTE2 dte, out string strWorkingDir)
        {
            EnvDTE.Project project = SolutionUtil.GetActiveProject(dte);
            if (project == null)
            {
                strWorkingDir = null;
                return false;
            }

            return SolutionUtil.GetWorkingDir(project, dte, out strWorkingDir);
        }

        //-----------------------------------------------------------------------------
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0#", Justification = "Work at presentation.")]
        public static EnvDTE.Project GetActiveProject(EnvDTE80.DTE2 dte)
        {
            Array projs = (Array)dte.Solution.SolutionBuild.StartupProjects;
            if (projs == null)
            {
                return null;
            }

            String strProj = projs.GetValue(0).ToString();

            return SolutionUtil.GetProject(dte.Solution, strProj);
        }

        //-----------------------------------------------------------------------------
        private static bool IsVCProj(string name)
        {
            // NOTE: we're only checking extensions
            if (name.IndexOf("vcproj") >= 0 || name.IndexOf("vcxproj") >= 0)
            {
                // Any full name containing "vcproj" or "vcxproj" anywhere counts, not only as the
                // file extension.
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        private static void GetSubProjectDirs(EnvDTE.Project proj, EnvDTE80.DTE2 dte, ref List<ProjectProperty> projDirList)
        {
            if (IsVCProj(proj.FullName))
            {
                string strProjectFullPath;
                if (SolutionUtil.GetFullProjectDir(proj, dte, out strProjectFullPath))
                {
                    ProjectProperty projProp = new ProjectProperty();
                    projProp.Name = proj.Name;
                    projProp.Property = strProjectFullPath;
                    projDirList.Add(projProp);
                    return;
                }
            }
            else
            {
                foreach (EnvDTE.ProjectItem item in proj.ProjectItems)
                {
                    if (item.SubProject != null)
                    {
                        GetSubProjectDirs(item.SubProject, dte, ref projDirList);
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        private static bool GetOutputFile(EnvDTE.Project project, EnvDTE80.DTE2 dte, out string strOutputFile)
        {
            if (!IsVCProj(project.FullName))
            {
                strOutputFile = string.Empty;
                return false;
            }

            VCProject vcProject = (VCProject)project.Object;
            IVCCollection vcConfigs = (IVCCollection)vcProject.Configurations;
            VCConfiguration cfg;
            if (!SolutionUtil.FindProjectConfig(project.ConfigurationManager.ActiveConfiguration.ConfigurationName, project.ConfigurationManager.ActiveConfiguration.PlatformName, vcConfigs, out cfg))
            {
                strOutputFile = null;
                return false;
            }

            IVCCollection vcTools = (IVCCollection)cfg.Tools;
            // Only the tool named "VCLinkerTool" is looked up; a configuration without a linker
            // gives false.
            VCLinkerTool vcLinker = (VCLinkerTool)vcTools.Item("VCLinkerTool");
            if (vcLinker == null)
            {
                strOutputFile = null;
                return false;
            }

            strOutputFile = vcLinker.OutputFile;

            string strProjectDir;
            // A leading ".." is resolved against the full project directory here, so the later
            // separator check in GetFullOutputFile does not prefix it again.
            if (strOutputFile.StartsWith("..") && GetFullProjectDir(project, dte, out strProjectDir))
            {
                strOutputFile = strProjectDir + strOutputFile;
            }

            return true;
        }
    }
}
