/*
 * Builds the catalogue of profiler counters and their descriptions for one hardware family, and
 * keeps per-counter display and capture flags. The family comes from an environment variable or,
 * if that is absent, from an ADLUtil query. It then decides which family table fills the
 * description dictionary and the counter groups. The constructor builds everything in a fixed
 * order: descriptions, display names, hardware names, then capture flags from the default file,
 * then groups. Index-based accessors read and write the parallel name and flag lists.
 * GenerateCounterFile and LoadFromDefault share a format of one counter name per line.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace LorbeVan.CLProfiler
{
    public class CounterManager
    {
        /// <summary>
        /// Upper bound on names written by GenerateCounterFile, applied only when its stopAfterMax
        /// argument is true.
        /// </summary>
        public const int MAXSELECTEDCOUNTERS = 640;
        
        /// <summary>
        /// Values matched exactly, case included, against the APPProfilerHardwareFamily environment
        /// variable; any other value falls through to the ADL query.
        /// </summary>
        private const string EGFAMILYENVVARVALUE = "Evergreen";
        private const string NIFAMILYENVVARVALUE = "NorthernIslands";
        private const string SIFAMILYENVVARVALUE = "SouthernIslands";

        private static CounterManager instance;

        private ADLUtil.HardwareFamily counterHardwareFamily;

        /// <summary>
        /// The steps depend on each other: counterData must be filled before the name lists are
        /// derived from it. counterNamesHW must exist before LoadFromDefault can map saved names
        /// onto it.
        /// </summary>
        private CounterManager()
        {
            // check to see if the HW family environment variable is set
            string strHWFamily = System.Environment.GetEnvironmentVariable("APPProfilerHardwareFamily");
            // An environment override wins over detection, so a counter set can be chosen without
            // that hardware being present.
            if (strHWFamily == CounterManager.EGFAMILYENVVARVALUE)
            {
                counterHardwareFamily = ADLUtil.HardwareFamily.EVERGREENFAMILY;
            }
            else if (strHWFamily == CounterManager.NIFAMILYENVVARVALUE)
            {
                counterHardwareFamily = ADLUtil.HardwareFamily.NORTHERNISLANDSFAMILY;
            }
            else if (strHWFamily == CounterManager.SIFAMILYENVVARVALUE)
            {
                counterHardwareFamily = ADLUtil.HardwareFamily.SOUTHERNISLANDSFAMILY;
            }
            else
            {
                // if not, use adl to query that value
                counterHardwareFamily = ADLUtil.GetAdapterFamilies();
            }

            // Fills counterData with the family's counters plus the non-hardware kernel
            // properties.
            SetupCounterData();

            counterNames = GetAllCounterNames();

            // Every display name starts visible; counterDisplayOption is index-aligned with
            // counterNames.
            for (int i = 0; i < counterNames.Count; i++)
            {
                counterDisplayOption.Add(true);
            }
            

            counterNamesHW = GetAllCounterNamesHW();
            // On a missing or unreadable default file every hardware counter is selected for
            // capture. Otherwise LoadFromDefault has already appended one flag per hardware name.
            if (!LoadFromDefault())
            {
                for(int i = 0; i < counterNamesHW.Count; i++)
                {
                    counterCaptureOptionHW.Add(true);
                }
            }
            SetupCounterGroup();
        }

        static public CounterManager Instance
        {
            get
            {
                // Uses lazy initialization.  Note: this is not thread safe.
                if (instance == null)
                {
                    instance = new CounterManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Looks up the description and puts each sentence on its own line. For example "Time
        /// spent. Lower is better." becomes "Time spent.\nLower is better.". Unknown names yield an
        /// empty string rather than false or null.
        /// </summary>
        public string GetCounterDesc(string counterName)
        {
            string desc;
            if (counterData.TryGetValue(counterName, out desc))
            {
                string oldToken = ". ";
                string newToken = ".\n";
                if (desc.Contains(oldToken)) desc = desc.Replace(oldToken, newToken);
                return desc;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks are on the bare key: a prefix of "LDS" or "ALUStalled", or "Path" anywhere in the
        /// name. GetAllCounterNames uses this to add the HD 5000 series note to display names.
        /// </summary>
        public bool IsEvergreenCounterName(string counterName)
        {
            if (counterName.StartsWith("LDS") ||
                counterName.StartsWith("ALUStalled") || 
                counterName.Contains("Path"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The names listed here are exactly the thirteen entries SetupCounterData adds after the
        /// family table. The hardware list is therefore the family table's keys only, and every
        /// other name counts as hardware.
        /// </summary>
        public bool IsHWCounterName(string counterName)
        {
            switch (counterName)
            {
                case "ThreadGroup":
                case "ExecutionOrder":
                case "ThreadID":
                case "CallIndex" :
                case "GlobalWorkSize":
                case "WorkGroupSize":
                case "Time":
                case "LocalMemSize":
                case "VGPRs":
                case "SGPRs":
                case "ScratchRegs":
                case "FCStacks":
                case "KernelOccupancy":
                    return false;
                default:
                    return true;
            }
        }

        public int GetCounterCount()
        {
            return counterNames.Count;
        }

        /// <summary>
        /// Indexes the display list, so the name may carry the " (requires at least HD 5000
        /// series)" suffix. On an out-of-range index it returns false with an empty name.
        /// </summary>
        public bool GetCounterName(int index, out string counterName)
        {
            if (index >= 0 && index < counterNames.Count)
            {
                counterName = counterNames[index];
                return true;
            }

            counterName = string.Empty;
            return false;
        }

        /// <summary>
        /// The index refers to counterNames, not counterNamesHW; the two lists have different
        /// lengths and orders.
        /// </summary>
        public bool SetCounterDisplay(int index, bool display)
        {
            if (index >= 0 && index < counterDisplayOption.Count)
            {
                counterDisplayOption[index] = display;
                return true;
            }

            return false;
        }

        public bool GetCounterDisplay(int index, out bool displayOut)
        {
            if (index >= 0 && index < counterDisplayOption.Count)
            {
                displayOut = counterDisplayOption[index];
                return true;
            }

            displayOut = false;
            return false;
        }

        public int GetHWCounterCount()
        {
            return counterNamesHW.Count();
        }

        /// <summary>
        /// Indexes the hardware list, whose names are plain keys without a suffix, matching what
        /// the counter file stores.
        /// </summary>
        public bool GetHWCounterName(int index, out string strHWCounterName)
        {
            if (index >= 0 && index < counterNamesHW.Count)
            {
                strHWCounterName = counterNamesHW[index];
                return true;
            }

            strHWCounterName = string.Empty;
            return false;
        }

        public bool SetHWCounterCapture(int index, bool capture)
        {
            if (index >= 0 && index < counterCaptureOptionHW.Count)
            {
                counterCaptureOptionHW[index] = capture;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search for an exact, case-sensitive match; the first match wins. On no match it
        /// returns false with index -1.
        /// </summary>
        public bool GetHWCounterIndexFromName(string strCounter, out int index)
        {
            for(int i = 0; i < counterNamesHW.Count;i++)
            {
                if (strCounter == counterNamesHW[i])
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// Name-based form of the index setter, used where only the counter name is known. A name
        /// not in the hardware list changes nothing and returns false.
        /// </summary>
        public bool SetHWCounterCapture(string strCounter, bool capture)
        {
            int index = -1;
            if (GetHWCounterIndexFromName(strCounter, out index) && index >= 0 && index < counterCaptureOptionHW.Count)
            {
                counterCaptureOptionHW[index] = capture;
                return true;
            }

            return false;
        }

        public bool GetHWCounterCapture(int index, out bool captureOut)
        {
            if (index >= 0 && index < counterCaptureOptionHW.Count)
            {
                captureOut = counterCaptureOptionHW[index];
                return true;
            }

            captureOut = false;
            return false;
        }

        /// <summary>
        /// Writes the names of captured hardware counters in list order, one per line. With
        /// stopAfterMax, 700 selected counters produce a file holding the first 640 of them. Any
        /// exception, such as a bad path or a denied write, is swallowed and reported as false.
        /// </summary>
        public bool GenerateCounterFile(string strCounterFile, bool stopAfterMax)
        {
            try
            {
                using (TextWriter textwriter = new StreamWriter(strCounterFile))
                {
                    int capturedCount = 0;

                    for (int i = 0; i < counterNamesHW.Count; i++)
                    {
                        // The cap is checked before each counter, so the loop stops as soon as 640
                        // names are written.
                        if (stopAfterMax && capturedCount >= MAXSELECTEDCOUNTERS)
                        {
                            break;
                        }
                        if (counterCaptureOptionHW[i])
                        {
                            textwriter.WriteLine(counterNamesHW[i]);
                            capturedCount++;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes every selected counter with no cap, so LoadFromDefault restores the full
        /// selection; the success flag is discarded.
        /// </summary>
        public void SaveToDefault()
        {
            GenerateCounterFile(defaultCounterFile, false);
        }

        public int GetHWCounterGroupCount()
        {
            return counterGroupHW.Count();
        }

        /// <summary>
        /// On an out-of-range index it returns false with a null name, unlike the empty string used
        /// by the name accessors.
        /// </summary>
        public bool GetHWCounterGroupName(int index, out string strCounterGroupName)
        {
            if (index >= 0 && index < counterGroupHW.Count())
            {
                strCounterGroupName = counterGroupHW.ElementAt(index).Name;
                return true;
            }

            strCounterGroupName = null;
            return false;
        }

        public int GetHWCounterCountInGroup(int index)
        {
            if (index >= 0 && index < counterGroupHW.Count())
            {
                return counterGroupHW.ElementAt(index).GetCount();
            }

            return 0;
        }

        /// <summary>
        /// Only the group index is checked here; the counter index is passed to the group's own
        /// GetCounterName.
        /// </summary>
        public bool GetHWCounterNameInGroup(int groupIndex, int counterIndex, out string counterName)
        {
            if (groupIndex >= 0 && groupIndex < counterGroupHW.Count())
            {
                return counterGroupHW.ElementAt(groupIndex).GetCounterName(counterIndex, out counterName);
            }

            counterName = null;
            return false;
        }

        /// <summary>
        /// The family value is tested as bit flags, with Southern Islands first. A value with both
        /// the Southern and Northern Islands bits therefore gets the Southern Islands table. A
        /// value with neither bit, Evergreen included, gets the Evergreen table.
        /// </summary>
        private void SetupCounterData()
        {
            if ((counterHardwareFamily & ADLUtil.HardwareFamily.SOUTHERNISLANDSFAMILY) ==
                ADLUtil.HardwareFamily.SOUTHERNISLANDSFAMILY)
            {
                SouthernIslandsCounters.GetPublicCounterData(ref counterData);
            }
            else if ((counterHardwareFamily & ADLUtil.HardwareFamily.NORTHERNISLANDSFAMILY) ==
                ADLUtil.HardwareFamily.NORTHERNISLANDSFAMILY)
            {
                NorthernIslandsCounters.GetPublicCounterData(ref counterData);
            }
            else
            {
                EvergreenCounters.GetPublicCounterData(ref counterData);
            }

            // Dictionary.Add throws on a duplicate key, so none of these names may already appear
            // in a family table, or construction fails.
            counterData.Add("ExecutionOrder", "The order of execution for the kernel dispatch operations in the program.");
            counterData.Add("ThreadID", "The thread ID of the host thread that made the OpenCL API call that initiated the kernel dispatch operation.");
            counterData.Add("CallIndex", "The call index of the OpenCL API call that initiated the kernel dispatch operation.");
            counterData.Add("ThreadGroup", "The size of Thread Group.");
            counterData.Add("GlobalWorkSize", "The global work-item size of the kernel.");
            counterData.Add("WorkGroupSize", "The work-group size of the kernel.");
            counterData.Add("Time", "The time spent executing the kernel in milliseconds (does not include the kernel setup time).");
            counterData.Add("LocalMemSize", "The amount of local memory (LDS for GPU) in bytes being used by the kernel.");
            counterData.Add("VGPRs", "The number of general purpose vector registers used by the kernel (valid only for GPU devices).");
            counterData.Add("SGPRs", "The number of general purpose scalar registers used by the kernel (valid only for AMD Radeon HD 7000 series GPU devices based on Graphics Core Next Architecture/Southern Islands or newer).");
            counterData.Add("ScratchRegs", "The number of scratch registers used by the kernel (valid only for GPU devices). If non zero, this is typically the main bottleneck. To reduce this number, reduce the number of GPRs used by the kernel.");
            counterData.Add("FCStacks", "The size of the flow control stack used by the kernel (valid only for AMD Radeon HD 6000 series GPU devices or older). This number may affect the number of wavefronts in-flight. To reduce the stack size, reduce the amount of flow control nesting in the kernel.");
            // This text already has an explicit newline; GetCounterDesc only changes ". "
            // sequences.
            counterData.Add("KernelOccupancy", "The kernel occupancy (valid only for GPU devices). This is an estimate of the number of in-flight wavefronts on a compute unit as a percentage\nof the theoretical maximum number of wavefronts that the compute unit can support.");
        }

        /// <summary>
        /// Uses the same flag precedence as SetupCounterData, so groups and descriptions always
        /// come from the same family.
        /// </summary>
        private void SetupCounterGroup()
        {
            if ((counterHardwareFamily & ADLUtil.HardwareFamily.SOUTHERNISLANDSFAMILY) ==
                ADLUtil.HardwareFamily.SOUTHERNISLANDSFAMILY)
            {
                SouthernIslandsCounters.GetPublicCounterGroupData(ref counterGroupHW);
                return;
            }
            else if ((counterHardwareFamily & ADLUtil.HardwareFamily.NORTHERNISLANDSFAMILY) ==
                ADLUtil.HardwareFamily.NORTHERNISLANDSFAMILY)
            {
                NorthernIslandsCounters.GetPublicCounterGroupData(ref counterGroupHW);
                return;
            }
            else
            {
                EvergreenCounters.GetPublicCounterGroupData(ref counterGroupHW);
            }
        }

        /// <summary>
        /// Built in one pass over counterData, so entry i here and flag i in counterDisplayOption
        /// refer to the same counter.
        /// </summary>
        private List<string> GetAllCounterNames()
        {
            List<string> listCounters = new List<string>();

            foreach (KeyValuePair<string, string> pair in counterData)
            {
                if (IsEvergreenCounterName(pair.Key))
                {
                    listCounters.Add(pair.Key + " (requires at least HD 5000 series)");
                }
                else
                {
                    listCounters.Add(pair.Key);
                }
            }

            return listCounters;
        }

        /// <summary>
        /// Built in one pass over counterData, keeping only hardware counters, so entry i lines up
        /// with capture flag i.
        /// </summary>
        private List<string> GetAllCounterNamesHW()
        {
            List<string> listCounters = new List<string>();

            foreach (KeyValuePair<string, string> pair in counterData)
            {
                if (IsHWCounterName(pair.Key))
                {
                    listCounters.Add(pair.Key);
                }
            }

            return listCounters;
        }

        /// <summary>
        /// Sets each hardware counter's capture flag to whether its exact name appears on some
        /// non-blank line of the file. Names in the file that the current hardware list lacks are
        /// ignored. For hardware names [A, B, C] and a file holding "C" and "A", the flags become
        /// [true, false, true].
        /// </summary>
        private bool LoadFromDefault()
        {
            try
            {
                if (!File.Exists(defaultCounterFile))
                {
                    return false;
                }

                List<string> lines = new List<string>();
                using (TextReader textreader = new StreamReader(defaultCounterFile))
                {
                    while (textreader.Peek() >= 0)
                    {
                        string strLine = textreader.ReadLine();
                        if (!string.IsNullOrEmpty(strLine))
                        {
                            lines.Add(strLine);
                        }
                    }
                }
                // During construction the flag list is empty, so every flag is appended. If called
                // again, existing flags are overwritten in place.
                int count = counterCaptureOptionHW.Count();

                for (int i = 0; i < counterNamesHW.Count; i++)
                {
                    bool capture = !(lines.IndexOf(counterNamesHW[i]) == -1);
                    if (i >= count)
                    {
                        counterCaptureOptionHW.Add(capture);
                    }
                    else
                    {
                        counterCaptureOptionHW[i] = capture;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        Dictionary<string, string> counterData = new Dictionary<string, string>();
        List<string> counterNames = new List<string>();
        List<bool> counterDisplayOption = new List<bool>();
        List<string> counterNamesHW = new List<string>();
        List<bool> counterCaptureOptionHW = new List<bool>();
        List<CounterGroup> counterGroupHW = new List<CounterGroup>();
        /// <summary>
        /// Directory and file name are joined by plain concatenation, with no separator added.
        /// </summary>
        string defaultCounterFile = Util.ProfilerAppDataDir + "DefaultCounters.csl";
    }
}
