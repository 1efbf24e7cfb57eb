/*
 * Specializes Session for API trace output by adding a per-thread table of call-site symbols read
 * from a sibling .st file. The base constructor gathers side files through the
 * SearchForAdditionalFiles override, which records the .st and .clperfmarker paths. Only after
 * that does the constructor body create SymbolTable. Load fills SymbolTable from the symbol file
 * before the base class reads the trace itself, and GetSymbolEntry looks up one entry by thread id
 * and position.
 */
#pragma warning disable 1591		// disable Missing XML comments warning (in generated code)
namespace LorbeVan.CLProfiler
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class TraceSession : Session
    {
        public TraceSession(string strName, string strWorkingDirectory, string strOutputDirectory, string strOutputFile, string strProjName)
            : base(strName, strWorkingDirectory, strOutputDirectory, strOutputFile, strProjName, ProfileType.ptAPITrace)
        {
            // This is created after the base constructor has already run the override below, so
            // that override must not touch SymbolTable.
            SymbolTable = new Dictionary<uint, List<SymbolInfo>>();
        }

        public string SymbolFile
        {
            get;
            private set;
        }

        public string PerfMarkerFile
        {
            get;
            private set;
        }
        
        public Dictionary<uint, List<SymbolInfo>> SymbolTable
        {
            get;
            private set;
        }
        
        public override void SearchForAdditionalFiles()
        {
            // The base search runs outside the try, so its exceptions still propagate; only
            // failures in the checks below are ignored.
            base.SearchForAdditionalFiles();
            try
            {
                // Both side-file paths use the output file's base name inside OutputDirectory. A
                // missing file leaves the property empty, which makes LoadSymbolFile return at
                // once.
                SymbolFile = OutputDirectory + "\\" + Path.GetFileNameWithoutExtension(OutputFileName) + ".st";
                if (!File.Exists(SymbolFile))
                {
                    SymbolFile = string.Empty;
                }
                else
                {
                    AddAdditionalFile(SymbolFile);
                }

                PerfMarkerFile = OutputDirectory + "\\" + Path.GetFileNameWithoutExtension(OutputFileName) + ".clperfmarker";
                if (!File.Exists(PerfMarkerFile))
                {
                    PerfMarkerFile = string.Empty;
                }
                else
                {
                    AddAdditionalFile(PerfMarkerFile);
                }

            }
            catch
            {
            }
        }

        public SymbolInfo GetSymbolEntry(uint tid, int idx)
        {
            if (SymbolTable.ContainsKey(tid))
            {
                List<SymbolInfo> syms = SymbolTable[tid];

                // Returns null for an unknown thread or for an index at or past the end; a
                // negative index passes this test and makes the list indexer throw.
                if (syms.Count > idx)
                {
                    return syms[idx];
                }
            }

            return null;
        }
        public override bool Load(out string error)
        {
            error = string.Empty;
            // The result of reading the symbol file is not checked; error and the return value
            // come from base.Load alone.
            LoadSymbolFile();
            return base.Load(out error);
        }

        protected override bool IsAdditionalFile(string fileName)
        {
            // An IndexOf greater than zero requires the name to start after the first character,
            // which any full path satisfies; the match is case-sensitive and can fall anywhere in
            // the path.
            if (fileName.IndexOf("APISummary.html") > 0)
            {
                return  true;
            }

            if (fileName.IndexOf("BestPractices.html") > 0)
            {
                return true;
            }

            if (fileName.IndexOf("ContextSummary.html") > 0)
            {
                return true;
            }

            if (fileName.IndexOf("KernelSummary.html") > 0)
            {
                return true;
            }

            if (fileName.IndexOf("Top10DataTransferSummary.html") > 0)
            {
                return true;
            }

            if (fileName.IndexOf("Top10KernelSummary.html") > 0)
            {
                return true;
            }


            return base.IsAdditionalFile(fileName);
        }

        protected bool LoadSymbolFile()
        {
            if (string.IsNullOrEmpty(SymbolFile))
            {
                return false;
            }

            try
            {
                using (StreamReader sr = new StreamReader(SymbolFile))
                {
                    string line = sr.ReadLine();
                    // The first line must exactly equal a fixed banner, and the second must split
                    // on '=' into exactly two parts; otherwise nothing is loaded.
                    if (line != "=====AMD APP Profiler Stack trace Output=====")
                    {
                        return false;
                    }

                    if (!sr.EndOfStream)
                    {
                        string versionLine = sr.ReadLine();
                        string[] versionTokens = versionLine.Split('=');
                        if (versionTokens.Length == 2)
                        {
                            int majorVersion;
                            int minorVersion;
                            ParseVersionString(versionTokens[1], out majorVersion, out minorVersion);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Each block is a thread id line, then a call count line, then that many entry
                    // lines. Blank lines are skipped only between blocks.
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            uint threadId;
                            uint callCount;
                            if (!uint.TryParse(line, out threadId))
                            {
                                // A non-numeric thread id or count clears every block loaded so
                                // far and returns false.
                                SymbolTable.Clear();
                                return false;
                            }

                            line = sr.ReadLine();
                            if (!uint.TryParse(line, out callCount))
                            {
                                SymbolTable.Clear();
                                return false;
                            }

                            List<SymbolInfo> symList = new List<SymbolInfo>();
                            SymbolTable.Add(threadId, symList);

                            for (int i = 0; i < callCount; i++)
                            {
                                line = sr.ReadLine();
                                char[] separators = { '\t', ' ' };
                                string[] fields = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                                SymbolInfo si = null;
                                if (fields.Length == 4)
                                {
                                    int linenum;
                                    if (!int.TryParse(fields[2], out linenum))
                                    {
                                        si = new SymbolInfo(string.Empty, string.Empty, string.Empty, 0);
                                        symList.Add(si);
                                        continue;
                                    }
                                    else
                                    {
                                        si = new SymbolInfo(fields[0], fields[1], fields[3], linenum);
                                        symList.Add(si);
                                    }
                                }
                                else
                                {
                                    si = new SymbolInfo(string.Empty, string.Empty, string.Empty, 0);
                                    symList.Add(si);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Exceptions, such as a block that ends early or a repeated thread id, are ignored,
            // and the method still returns true with the blocks added before them.
            return true;
        }
    }
}
