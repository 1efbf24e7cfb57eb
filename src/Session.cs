/*
 * Represents one profiler output file, together with the side files written beside it, and parses
 * that file in two stages. The constructor records the paths, gathers side files through the
 * overridable SearchForAdditionalFiles and IsAdditionalFile, and reads the leading property header
 * into Properties; that header also sets ExeName, the version numbers and the display name. Load
 * later reads the optional .occupancy table into OccupancyTable and the lines after the header
 * into DataArray, skipping the header by the count kept in propertyLinesCount.
 * UpdatePropertiesSection writes Properties back over the header and re-reads it when a key was
 * added. ProfileType sets the header syntax throughout: '#'-prefixed lines for performance files,
 * and every line before the first '='-prefixed line for API traces.
 */
#pragma warning disable 1591		// disable Missing XML comments warning (in generated code)
namespace LorbeVan.CLProfiler
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Xml.Serialization;
	using System.Resources;

	/// <remarks/>
    public class Session
    {
        /// <remarks/>
        private const string DISPLAYNAME = "DisplayName";

        /// <remarks/>
        private List<string> additionalFiles;

        /// <remarks/>
        private bool isPropertySectionLoaded;

        /// <remarks/>
        private int propertyLinesCount;

        /// <remarks/>
        private bool propertyAdded;

        /// <remarks/>
        private string displayName;

        /// <remarks/>
        public Session(string strName, string strWorkingDirectory, string strOutputDirectory, string strOutputFile, string strProjName, ProfileType profileType)
        {
            Name = strName;
            // The display name starts as the session name; a DisplayName entry in the header
            // replaces it once LoadProperties runs below.
            displayName = strName;
            WorkingDirectory = strWorkingDirectory;
            OutputDirectory = strOutputDirectory;
            OutputFileName = strOutputFile;
            ProfileType = profileType;
            ExeName = string.Empty;
            // The list and the two dictionaries must exist before the calls at the end of the
            // constructor, which add to them.
            additionalFiles = new List<string>();
            OccupancyTable = new Dictionary<uint, List<OccupancyInfo>>();
            ProjectName = strProjName;
            IsLoaded = false;
            Properties = new OrderedDictionary();
            propertyLinesCount = 0;
            isPropertySectionLoaded = false;
            // -1 means no TraceFileVersion has been parsed yet; AddProperty overwrites both values
            // only when parsing succeeds.
            VersionMajor = VersionMinor = -1;
            // This call is virtual, so a derived override runs here before the derived constructor
            // body and must not depend on anything that body sets. An exception from
            // Directory.GetFiles in the base implementation is not caught and leaves the
            // constructor.
            SearchForAdditionalFiles();
            // Reads only the header of OutputFileName; data lines wait for Load. A missing or
            // unreadable file is caught inside and leaves the header marked as not loaded.
            LoadProperties();
        }

        /// <remarks/>
        public string Name
        {
            get;
            private set;
        }

        /// <remarks/>
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                // Only a real change touches Properties, so assigning the current name does
                // nothing.
                if (displayName != value)
                {
                    displayName = value;
                    if (Properties.Contains(DISPLAYNAME))
                    {
                        // An existing key is updated in place and keeps its position in the
                        // written header.
                        Properties[DISPLAYNAME] = value;
                    }
                    else
                    {
                        Properties.Add(DISPLAYNAME, value);
                        // A new key is appended at the end, and this flag makes
                        // UpdatePropertiesSection reload the header after writing it.
                        propertyAdded = true;
                    }
                }

            }

        }

        /// <remarks/>
        public string ExeName
        {
            get;
            private set;
        }

        /// <remarks/>
        public bool IsLoaded
        {
            get;
            private set;
        }

        /// <remarks/>
        public string ProjectName
        {
            get;
            private set;
        }

        /// <remarks/>
        public string WorkingDirectory
        {
            get;
            private set;
        }

        /// <remarks/>
        public string OutputDirectory
        {
            get;
            private set;
        }

        /// <remarks/>
        public string OutputFileName
        {
            get;
            private set;
        }

        /// <remarks/>
        public string[] DataArray
        {
            get;
            private set;
        }

        /// <remarks/>
        public ProfileType ProfileType
        {
            get;
            private set;
        }

        /// <remarks/>
        public string OccupancyFile
        {
            get;
            private set;
        }

        /// <remarks/>
        public OrderedDictionary Properties
        {
            get;
            private set;
        }

        /// <remarks/>
        public int VersionMajor
        {
            get;
            private set;
        }

        /// <remarks/>
        public int VersionMinor
        {
            get;
            private set;
        }

        /// <remarks/>
        public string GroupName
        {
            get
            {
                    // Only sessions without a project derive a group name from the executable; all
                    // others return ProjectName as given.
                    if (ProjectName == SessionManager.UNKNOWNPROJECT)
                    {
                        if (!isPropertySectionLoaded)
                        {
                            // ExeName comes from the Application header entry, so the header is
                            // read first if that has not happened yet.
                            LoadProperties();
                        }

                        if (ExeName != string.Empty)
                        {
                            string strExeName = ExeName;
                            // Example: ExeName "Viewer.EXE" matches case-insensitively and becomes
                            // "Viewer", while "run.sh" is returned unchanged.
                            if (strExeName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                            {
                                strExeName = strExeName.Substring(0, strExeName.Length - (".exe".Length));
                            }

                            return strExeName;
                        }
                        else
                        {
                            return SessionManager.UNKNOWNPROJECT;
                        }
                    }
                    else
                    {
                        return ProjectName;
                    }
            }
        }

        /// <remarks/>
        public Dictionary<uint, List<OccupancyInfo>> OccupancyTable
        {
            get;
            private set;
        }
        /// <remarks/>
        public static bool ParseVersionString(string versionStr, out int majorVersion, out int minorVersion)
        {
            int idx = 0;
            try
            {
                // Example: "2.5.1" gives major 2 from the text before the first dot, then minor 5
                // from "5.1" up to its dot; "2.5" takes minor 5 from the whole remainder.
                idx = versionStr.IndexOf('.');
                // With no dot IndexOf returns -1 and Substring throws, so input such as "3", null
                // or non-numeric text ends up in the catch.
                majorVersion = Convert.ToInt32(versionStr.Substring(0, idx));
                versionStr = versionStr.Substring(idx + 1);
                idx = versionStr.IndexOf('.');
                if (idx != -1)
                {
                    minorVersion = Convert.ToInt32(versionStr.Substring(0, idx));
                }
                else
                {
                    minorVersion = Convert.ToInt32(versionStr);
                }
            }
            catch
            {
                // Both outputs are 0 on failure; a caller that wants to keep earlier values must
                // check the return value, as AddProperty does.
                majorVersion = minorVersion = 0;
                return false;
            }

            return true;
        }
        /// <remarks/>
        public virtual void SearchForAdditionalFiles()
        {
            // OutputDirectory is joined directly to the base name, so it needs a trailing
            // separator for this path to fall inside the directory; OccupancyFile is empty when no
            // file exists there.
            OccupancyFile = OutputDirectory + Path.GetFileNameWithoutExtension(OutputFileName) + ".occupancy";
            if (!File.Exists(OccupancyFile))
            {
                OccupancyFile = string.Empty;
            }
            else
            {
                AddAdditionalFile(OccupancyFile);
            }

            // Only top-level files are listed. Each is tested by the overridable IsAdditionalFile,
            // and AddAdditionalFile drops repeats such as the occupancy file added above.
            string[] files = Directory.GetFiles(OutputDirectory);
            foreach (string file in files)
            {
                if (IsAdditionalFile(file))
                {
                    AddAdditionalFile(file);
                }
            }
        }
        /// <remarks/>
        public string DeleteSessionFiles()
        {
            string strErrMsg = string.Empty;
            try
            {
                // Util.RemoveAFile reports failure as text. The messages for the main file and for
                // each side file are concatenated, so the result is empty when no removal reported
                // anything.
                string fileErrorMsg = Util.RemoveAFile(OutputFileName);
                if (!string.IsNullOrEmpty(fileErrorMsg.Trim()))
                {
                    //This means there is an error
                    strErrMsg += fileErrorMsg;
                }

                foreach (string additionalFile in additionalFiles)
                {
                    fileErrorMsg = Util.RemoveAFile(additionalFile);
                    if (!string.IsNullOrEmpty(fileErrorMsg.Trim()))
                    {
                        //This means there is an error
                        strErrMsg += fileErrorMsg;
                    }
                }

                return strErrMsg;
            }
            catch
            {
                // An exception stops the loop and returns the messages gathered so far; side files
                // after that point are not attempted.
                return strErrMsg;
            }
        }

        /// <remarks/>
        public void AddAdditionalFile(string file)
        {
            string backSlashFile = Util.ToBackSlash(file);
            // Duplicates are found on the normalized path using exact, case-sensitive string
            // equality.
            if (!additionalFiles.Contains(backSlashFile))
            {
                additionalFiles.Add(backSlashFile);
            }
        }

        /// <remarks/>
        public bool UpdatePropertiesSection(ref string errorMessage)
        {
            try
            {
                errorMessage = string.Empty;
                string strProp = string.Empty;
                if (ProfileType == ProfileType.ptPerformance)
                {
                    // Performance headers put '#' before every property line; API trace headers
                    // are written without a prefix.
                    strProp = "#";
                }

                string tmpFileName = Path.GetTempFileName();
                using (StreamReader sr = new StreamReader(OutputFileName))
                {
                    using (StreamWriter sw = new StreamWriter(tmpFileName))
                    {
                        foreach (DictionaryEntry entry in Properties)
                        {
                            // An entry with an empty key is written as a line holding only the
                            // prefix, which LoadProperties reads back as the empty-key entry;
                            // every other entry becomes key=value.
                            sw.WriteLine(strProp + ((string)entry.Key == string.Empty ? string.Empty : entry.Key + "=" + entry.Value));
                        }

                        string line = string.Empty;
                        // Skips the old header. For a performance file, reading stops at the first
                        // non-empty line that does not start with '#'; for an API trace, it stops
                        // at the first line starting with '='.
                        while (!sr.EndOfStream)
                        {
                            line = sr.ReadLine();
                            if ((ProfileType == ProfileType.ptPerformance && line != string.Empty && line[0] != '#') ||
                                (ProfileType == ProfileType.ptAPITrace && line != string.Empty && line[0] == '='))
                            {
                                break;
                            }
                        }

                        if (line != string.Empty)
                        {
                            // The line that ended the header was already consumed by the loop, so
                            // it is written here before the rest of the file is copied unchanged.
                            sw.WriteLine(line);
                        }

                        while (!sr.EndOfStream)
                        {
                            sw.WriteLine(sr.ReadLine());
                        }
                    }
                }

                // The new content is built in a temporary file while the original is still being
                // read, then copied over it, and the temporary file is removed. A failure before
                // this point leaves the original file unchanged.
                File.Copy(tmpFileName, OutputFileName, true);
                File.Delete(tmpFileName);

                if (propertyAdded)
                {
                    // A newly added key changes the header layout, so Properties and
                    // propertyLinesCount are reloaded from the rewritten file. Changes to existing
                    // keys keep the in-memory state as it is.
                    ResetProperties();
                }

                return true;
            }
            catch (Exception exc)
            {
                errorMessage = exc.Message;
                return false;
            }
        }

        /// <remarks/>
        public virtual bool Load(out string error)
        {
            error = string.Empty;
            // A successful load is cached. After a failed one, IsLoaded stays false and the next
            // call reads everything again.
            if (IsLoaded)
            {
                return true;
            }

            bool ret = true;
            // The occupancy table is read first; its result does not affect the value Load
            // returns.
            LoadOccupancyFile();

            List<string> dataAry = new List<string>();
            if (!isPropertySectionLoaded)
            {
                LoadProperties();
            }

            try
            {
                using (StreamReader sr = new StreamReader(OutputFileName))
                {
                    // Skips the header lines counted by LoadProperties. The line that ended the
                    // header was not counted, so it becomes the first data line.
                    for (int i = 0; i < propertyLinesCount; i++)
                    {
                        sr.ReadLine();
                    }

                    // Other profile types leave DataArray empty.
                    if (ProfileType == ProfileType.ptAPITrace || ProfileType == ProfileType.ptPerformance)
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Blank lines are dropped, so positions in DataArray do not match
                                // file line numbers.
                                dataAry.Add(line);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                ret = false;
            }

            // DataArray is set even on failure and then holds the lines read before the exception.
            DataArray = dataAry.ToArray();
            IsLoaded = ret;

            return ret;
        }

        /// <remarks/>
        protected virtual bool IsAdditionalFile(string fileName)
        {
            // Matches the end of the full path, case-sensitively; derived classes check their own
            // patterns first and fall back to this.
            if (fileName.EndsWith("_Occupancy.html") || fileName.EndsWith(".js") || fileName.EndsWith(".css"))
            {
                return true;
            }

            return false;
        }

        /// <remarks/>
        private bool LoadProperties()
        {
            if (isPropertySectionLoaded)
            {
                return true;
            }

            try
            {
                // Reads from the start of the file on each call; the flag checked above stops a
                // re-read once the end of the header has been found.
                using (StreamReader sr = new StreamReader(OutputFileName))
                {
                    if (ProfileType == ProfileType.ptAPITrace)
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // For API traces, every line before the first one starting with '=' is
                            // a property line and is kept with its full text.
                            if (line == string.Empty || line[0] != '=')
                            {
                                AddProperty(line);
                                propertyLinesCount++;
                            }
                            else
                            {
                                // The flag is set only when a line that ends the header is found.
                                // A file made only of header lines, or one that is missing or
                                // unreadable, returns false and leaves the flag unset.
                                isPropertySectionLoaded = true;
                                return true;
                            }
                        }
                    }
                    else if (ProfileType == ProfileType.ptPerformance)
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line == string.Empty || line[0] == '#')
                            {
                                // Strips the '#', so "#Application=C:\bin\app.exe" is stored under
                                // the key Application; blank lines pass through as empty strings.
                                string str = line == string.Empty ? line : line.Substring(1);
                                AddProperty(str);
                                propertyLinesCount++;
                            }
                            else
                            {
                                isPropertySectionLoaded = true;
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        private void ResetProperties()
        {
            // Clears everything derived from the header so that LoadProperties, which returns
            // early while the flag is set, reads it again from disk.
            Properties.Clear();
            isPropertySectionLoaded = false;
            propertyLinesCount = 0;
            propertyAdded = false;
            LoadProperties();
        }
        private void AddProperty(string input)
        {
            // Adding input to the ordered list
            string[] keyValue = input.Split(new char[] { '=' }, 2);
            string key = string.Empty;
            string value = string.Empty;

            // Only text containing '=' yields a key. Blank lines and lines without '=' all map to
            // the empty key with an empty value, so they collapse into one entry. Example:
            // "Application=C:\a=b\x.exe" splits once into the key "Application" and the value
            // "C:\a=b\x.exe".
            if (keyValue.Length == 2)
            {
                key = keyValue[0].Trim();
                value = keyValue[1];
            }

            // Assigning by key replaces the value of a repeated key at its first position instead
            // of adding a second entry.
            Properties[key] = value;

            //set ExeName using Application property
            switch (key)
            {
                case  "Application":
                {
                    // Properties keeps the original text, and only ExeName uses the normalized
                    // copy. Example: "C:\Tools\app.exe" becomes "C:/Tools/app.exe", which gives
                    // ExeName "app.exe".
                    value = value.Replace('\\', '/');
                    int index = value.LastIndexOf('/');
                    if (index >= 0)
                    {
                        ExeName = value.Substring(index + 1);
                    }
                    else
                    {
                        ExeName = value;
                    }

                    break;
                }

                case "TraceFileVersion":
                {
                    int majorVersion;
                    int minorVersion;
                    if (!ParseVersionString(value, out majorVersion, out minorVersion))
                    {
                        // An unparsable version leaves VersionMajor and VersionMinor at their
                        // previous values, which are -1 if never set.
                        break;
                    }

                    VersionMajor = majorVersion;
                    VersionMinor = minorVersion;
                    break;
                }

                case DISPLAYNAME:
                {
                    // Sets the field directly instead of going through DisplayName, so loading
                    // never marks a property as added.
                    displayName = value;
                    break;
                }

                default:
                {
                    break;
                }
            }
        }

        /// <remarks/>
        private bool LoadOccupancyFile()
        {
            // Here a backslash is placed between OutputDirectory and the base name. A missing file
            // leaves OccupancyTable untouched and returns false.
            string occupancyFile = OutputDirectory + "\\" + Path.GetFileNameWithoutExtension(OutputFileName) + ".occupancy";

            if (!File.Exists(occupancyFile))
            {
                return false;
            }

            // The file is registered as a side file before parsing, so it is deleted with the
            // session even when its contents fail to parse.
            AddAdditionalFile(occupancyFile);

            try
            {
                using (StreamReader sr = new StreamReader(occupancyFile))
                {
                    bool inHeader = true;
                    while ((inHeader) && (!sr.EndOfStream))
                    {
                        string line = sr.ReadLine();
                        // Blank lines and '#'-prefixed lines make up the header.
                        if (line == string.Empty || line[0] == '#')
                        {
                            int propVersionMajor;
                            int propVersionMinor;

                            string str = line == string.Empty ? line : line.Substring(1);
                            string[] keyValue = str.Split('=');
                            if ((keyValue.Length == 2) && (keyValue[0].Trim() == "ProfilerVersion"))
                            {
                                ParseVersionString(keyValue[1], out propVersionMajor, out propVersionMinor);
                            }
                        }
                        else
                        {
                            // The first other line ends the header and is consumed without being
                            // parsed, so row parsing starts on the line after it.
                            inHeader = false;
                        }
                    }

                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            char[] separators = { ',' };
                            // Empty entries are removed, so an empty field shifts the count and
                            // fails the 24-field check below.
                            string[] fields = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                            if (fields.Length != 24)
                            {
                                // Parsing is all-or-nothing: any malformed row clears the rows
                                // already collected and returns false.
                                OccupancyTable.Clear();
                                return false;
                            }

                            uint threadId;
                            uint computeUnits;
                            uint maxWavesPerComputeUnit;
                            uint maxWGPerComputeUnit;
                            uint maxVGPRs;
                            uint maxSGPRs;
                            uint maxLDS;
                            uint usedVGPRs;
                            uint usedSGPRs;
                            uint usedLDS;
                            uint wavefrontSize;
                            uint workGroupSize;
                            uint wavesPerWorkGroup;
                            uint maxWorkGroupSize;
                            uint maxWavesPerWorkGroup;
                            uint globalWorkSize;
                            uint maxGlobalWorkSize;
                            uint wavesLimitedByVGPR;
                            uint wavesLimitedBySGPR;
                            uint wavesLimitedByLDS;
                            uint wavesLimitedByWorkgroup;
                            double occupancy;

                            string kernelName = fields[1];
                            string deviceName = fields[2];

                            // The integers are parsed with the current culture, while occupancy
                            // uses the invariant culture, so "0.75" reads as 0.75 in any locale.
                            if (uint.TryParse(fields[0], out threadId) &&
                                uint.TryParse(fields[3], out computeUnits) &&
                                uint.TryParse(fields[4], out maxWavesPerComputeUnit) &&
                                uint.TryParse(fields[5], out maxWGPerComputeUnit) &&
                                uint.TryParse(fields[6], out maxVGPRs) &&
                                uint.TryParse(fields[7], out maxSGPRs) &&
                                uint.TryParse(fields[8], out maxLDS) &&
                                uint.TryParse(fields[9], out usedVGPRs) &&
                                uint.TryParse(fields[10], out usedSGPRs) &&
                                uint.TryParse(fields[11], out usedLDS) &&
                                uint.TryParse(fields[12], out wavefrontSize) &&
                                uint.TryParse(fields[13], out workGroupSize) &&
                                uint.TryParse(fields[14], out wavesPerWorkGroup) &&
                                uint.TryParse(fields[15], out maxWorkGroupSize) &&
                                uint.TryParse(fields[16], out maxWavesPerWorkGroup) &&
                                uint.TryParse(fields[17], out globalWorkSize) &&
                                uint.TryParse(fields[18], out maxGlobalWorkSize) &&
                                uint.TryParse(fields[19], out wavesLimitedByVGPR) &&
                                uint.TryParse(fields[20], out wavesLimitedBySGPR) &&
                                uint.TryParse(fields[21], out wavesLimitedByLDS) &&
                                uint.TryParse(fields[22], out wavesLimitedByWorkgroup) &&
                                double.TryParse(fields[23], NumberStyles.Float, CultureInfo.InvariantCulture, out occupancy))
                            {
                                OccupancyInfo oi = new OccupancyInfo(threadId, kernelName, deviceName, computeUnits, maxWavesPerComputeUnit, maxWGPerComputeUnit, maxVGPRs, maxSGPRs, maxLDS, usedVGPRs, usedSGPRs, usedLDS, wavefrontSize, workGroupSize, wavesPerWorkGroup, maxWorkGroupSize, maxWavesPerWorkGroup, globalWorkSize, maxGlobalWorkSize, wavesLimitedByVGPR, wavesLimitedBySGPR, wavesLimitedByLDS, wavesLimitedByWorkgroup, occupancy);
                                // Rows are grouped by thread id and keep their file order within
                                // each group.
                                if (OccupancyTable.ContainsKey(threadId))
                                {
                                    OccupancyTable[threadId].Add(oi);
                                }
                                else
                                {
                                    List<OccupancyInfo> entries = new List<OccupancyInfo>();
                                    entries.Add(oi);
                                    OccupancyTable.Add(threadId, entries);
                                }
                            }
                            else
                            {
                                OccupancyTable.Clear();
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A read error also discards every row parsed before it.
                OccupancyTable.Clear();
                return false;
            }

            return true;
        }
    }
}
