/*
 * A process-wide singleton holding the profiler's options, stored as "key=value" lines in
 * settings.sptmp under Util.ProfilerAppDataDir. The constructor builds defaults and the updater,
 * then calls Load. Load either writes the defaults through Save when the file is missing, or
 * routes each line by prefix to APITraceOptions.Load or GeneralOptions.Load, then loads the API
 * filter file. Save writes both option sets to the one file, saves the updater profile, and raises
 * SettingChangedEvent. The two display options raise their own DisplayOptionsChanged event on
 * every set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.IO;
using System.Threading;
using EnvDTE80;
using System.Reflection;
using System.Diagnostics;
using EnvDTE;

namespace LorbeVan.CLProfiler
{
    public class GlobalSettings
    {
        private string updaterConfigPath;
        /// <summary>
        /// The field initializer runs the constructor, and with it Load, on the first use of the
        /// class.
        /// </summary>
        private static GlobalSettings instance = new GlobalSettings();
        static public GlobalSettings Instance { get { return instance; } }

        public string ConfigFile { get; private set; }

        public AMDUpdater Updater { get; private set; }

        private GlobalSettings()
        {
            TraceOptions = new APITraceOptions();
            settingChanged = null;


            GeneralOpt = new GeneralOptions();

            
            ConfigFile = Util.ProfilerAppDataDir + "settings.sptmp";
            updaterConfigPath = Util.ProfilerAppDataDir + "config.xml";

            Updater = new AMDUpdater(updaterConfigPath, "http://updates.example/assets/update.xml", Assembly.GetExecutingAssembly());
               

            // Must come after TraceOptions, GeneralOpt and Updater are set, because Load may call
            // Save, and Save uses all three.
            Load();
        }

        event OnSettingChangedEventHandler settingChanged;
        /// <summary>
        /// Subscriptions are serialized under a lock on this instance; the event is raised only at
        /// the end of a successful Save.
        /// </summary>
        public event OnSettingChangedEventHandler SettingChangedEvent
        {
            add
            {
                lock (this)
                {
                    settingChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    settingChanged -= value;
                }
            }
        }

        public GeneralOptions GeneralOpt { get; private set; }
        public APITraceOptions TraceOptions { get; private set; }


        public class APITraceOptions
        {
            public const uint MinTimeoutInterval = 1;
            public const uint DefaultTimeoutInterval = 100;
            /// <summary>
            /// Equals uint.MaxValue, so in Load only the lower clamp can ever change a parsed
            /// interval.
            /// </summary>
            public const uint MaxTimeoutInterval = uint.MaxValue;
            public const uint DefaultMaxAPIs = 1000000;

            event EventHandler displayOptionsChanged;

            /// <summary>
            /// Every rule starts enabled, because the CLAPIRule constructor sets Enabled to true.
            /// </summary>
            public APITraceOptions()
            {
                Mode = APITraceMode.Normal;
                GenerateSummaryPage = true;
                QueryRetStat = false;
                CollapseClGetEventInfo = true;
                GenerateSymInfo = false;
                UseVisualEffects = true;
                PivotMouseTracking = true;
                MaxAPICalls = DefaultMaxAPIs;


                // Save writes the rules in list order, and Load finds each rule by its full Name,
                // so the order need not match the file.
                Rules = new List<CLAPIRule>();
                FilterManager = new CLAPIFilterManager(Util.ProfilerAppDataDir + "apifilter.txt");

                Rules.Add(new CLAPIRule("RefTracker", "Detect resource leaks", "Track the reference count for all OpenCL objects, and report any objects which are never released.", CLAPIRule.RulesType.Warning));
                Rules.Add(new CLAPIRule("BlockingWrite", "Detect unnecessary blocking writes", "Detect unnecessary blocking write operations.", CLAPIRule.RulesType.BestPractice));
                Rules.Add(new CLAPIRule("BadWorkGroupSize", "Detect non-optimized work size", "Detect clEnqueueNDRangeKernel calls which specify a global or local workgroup size which is non-optimal for AMD Hardware.", CLAPIRule.RulesType.BestPractice));
                Rules.Add(new CLAPIRule("RetCodeAnalyzer", "Detect failed API calls", "Detect OpenCL API calls that do not return CL_SUCCESS.\n Some of the return codes may not be detected unless \"Always show API error codes\" option is checked.", CLAPIRule.RulesType.Error));
                Rules.Add(new CLAPIRule("DataTransferAnalyzer", "Detect non-optimized data transfer", "1. Detect Non-Fusion APU access to Device-Visible Host Memory directly.\n2. Detect Host-Visible Device Memory read back to CPU directly.", CLAPIRule.RulesType.BestPractice));
                Rules.Add(new CLAPIRule("SyncAnalyzer", "Detect redundant synchronization", "Detect redundant synchronization which results in low host and device utilization.", CLAPIRule.RulesType.BestPractice));
                Rules.Add(new CLAPIRule("DeprecatedFunctionAnalyzer", "Detect deprecated API calls", "Detect calls to OpenCL API functions that have been deprecated in recent versions of OpenCL", CLAPIRule.RulesType.Warning));



                TimeoutInterval = DefaultTimeoutInterval;


            }








            //Get invoked when setting changed
            public event EventHandler DisplayOptionsChanged
            {
                add
                {
                    lock (this)
                    {
                        displayOptionsChanged += value;
                    }
                }
                remove
                {
                    lock (this)
                    {
                        displayOptionsChanged -= value;
                    }
                }
            }

            public APITraceMode Mode { get; set; }
            public uint TimeoutInterval { get; set; }
            public uint MaxAPICalls { get; set; }

            public enum APITraceMode
            {
                TimeOut,
                Normal
            }

            public List<CLAPIRule> Rules { get; set; }

            public bool GenerateSummaryPage { get; set; }
            public bool QueryRetStat { get; set; }
            public bool GenerateSymInfo { get; set; }
            public bool CollapseClGetEventInfo { get; set; }

            public CLAPIFilterManager FilterManager { get; private set; }

            private bool useVisualEffects;
            /// <summary>
            /// The setter raises the event even when the value is unchanged, so every Load of this
            /// key notifies subscribers. In the constructor there are no subscribers yet.
            /// </summary>
            public bool UseVisualEffects
            {
                get { return useVisualEffects; }
                set
                {
                    useVisualEffects = value;
                    //Trigger setting changed event
                    if (displayOptionsChanged != null)
                        displayOptionsChanged(this, null);
                }
            }

            private bool pivotMouseTracking;
            public bool PivotMouseTracking
            {
                get { return pivotMouseTracking; }
                set
                {
                    pivotMouseTracking = value;
                    //Trigger setting changed event
                    if (displayOptionsChanged != null)
                        displayOptionsChanged(this, null);
                }
            }

            /// <summary>
            /// setting must hold at least two elements; GlobalSettings.Load passes only exact
            /// two-part lines. Booleans compare case-sensitively against Boolean.TrueString
            /// ("True"), so "true" reads as false.
            /// </summary>
            public void Load(string[] setting)
            {
                switch (setting[0])
                {
                    // The mode is stored as a boolean: "True" selects TimeOut and any other text
                    // selects Normal.
                    case "APITrace.Timeout": Mode = setting[1] == Boolean.TrueString ? APITraceMode.TimeOut : APITraceMode.Normal;
                        return;
                    case "APITrace.TimeoutInterval":
                        uint interval;
                        // Text that is not an unsigned integer leaves the current interval
                        // unchanged; 0 becomes MinTimeoutInterval (1).
                        if (!uint.TryParse(setting[1], out interval)) return;

                        if (interval < MinTimeoutInterval)
                            interval = MinTimeoutInterval;
                        else if (interval > MaxTimeoutInterval)
                            interval = MaxTimeoutInterval;

                        TimeoutInterval = interval;
                        return;
                    case "APITrace.MaxAPIs":
                        uint maxapi;
                        if (!uint.TryParse(setting[1], out maxapi))
                            return;
                        MaxAPICalls = maxapi;
                        return;

                    case "APITrace.SumPage":
                        GenerateSummaryPage = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    case "APITrace.QueryRetStat":
                        QueryRetStat = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    case "APITrace.CollapseClGetEventInfo":
                        CollapseClGetEventInfo = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    case "APITrace.UseVisualEffects":
                        UseVisualEffects = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    case "APITrace.PivotMouseTracking":
                        PivotMouseTracking = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    case "APITrace.SymInfo":
                        GenerateSymInfo = (setting[1] == Boolean.TrueString) ? true : false;
                        return;

                    default:
                        // Any other key is matched against the rule names, such as
                        // "APITrace.APIRules.RefTracker"; a key matching no rule is ignored.
                        foreach (CLAPIRule rule in Rules)
                        {
                            if (rule.Name == setting[0])
                                rule.Enabled = (setting[1] == Boolean.TrueString) ? true : false;
                        }
                        break;
                }
            }

            /// <summary>
            /// Each key written here matches a case in Load, and bool.ToString gives "True" or
            /// "False", so a saved file reads back to the same values.
            /// </summary>
            public void Save(StreamWriter sw)
            {
                sw.WriteLine("APITrace.Timeout={0}", Mode == APITraceMode.TimeOut);
                sw.WriteLine("APITrace.TimeoutInterval={0}", TimeoutInterval);
                sw.WriteLine("APITrace.MaxAPIs={0}", MaxAPICalls);
                sw.WriteLine("APITrace.SumPage={0}", GenerateSummaryPage);
                sw.WriteLine("APITrace.QueryRetStat={0}", QueryRetStat);
                sw.WriteLine("APITrace.CollapseClGetEventInfo={0}", CollapseClGetEventInfo);
                sw.WriteLine("APITrace.UseVisualEffects={0}", UseVisualEffects);
                sw.WriteLine("APITrace.PivotMouseTracking={0}", PivotMouseTracking);
                sw.WriteLine("APITrace.SymInfo={0}", GenerateSymInfo);
                foreach (CLAPIRule rule in Rules)
                {
                    sw.WriteLine("{0}={1}", rule.Name, rule.Enabled.ToString());
                }

                // The filter list is saved by its own manager to apifilter.txt, not to this
                // writer.
                FilterManager.Save();
            }

        }
        public class CLAPIRule
        {
            public string Name { get; private set; }
            public string DisplayName { get; set; }
            public string Description { get; private set; }
            public bool Enabled { get; set; }
            public RulesType Type { get; private set; }

            public enum RulesType
            {
                Warning = 0,
                Error = 1,
                BestPractice = 2,
            }

            public static string GetRuleTypeString(RulesType type)
            {
                switch (type)
                {
                    case RulesType.Warning:
                        return "Warnings";
                    case RulesType.Error:
                        return "Errors";
                    case RulesType.BestPractice:
                        return "Best Practices";
                    default:
                        // Any value outside the three members returns its enum name or number.
                        return type.ToString();

                }


            }

            public CLAPIRule(string name, string displayName, string description, RulesType type)
            {
                // The prefix makes rule lines start with "APITrace.", so GlobalSettings.Load
                // routes them to APITraceOptions.Load, where the default case matches them.
                // RefTracker is saved as "APITrace.APIRules.RefTracker=True".
                Name = "APITrace.APIRules." + name;
                Enabled = true;
                Type = type;
                Description = description;
                DisplayName = displayName;

            }
        }

        public class GeneralOptions
        {
            public enum DeleteSessionFileOption
            {
                Always = 0,
                Never,
                Ask
            }

            public GeneralOptions()
            {
                DelOption = DeleteSessionFileOption.Never;
                GenerateOccupancy = true;
            }
            public DeleteSessionFileOption DelOption { get; set; }
            public bool ShowDetailDeletion { get; set; }
            public bool ShowProfileSetting { get; set; }
            public bool GenerateOccupancy { get; set; }

            public void Save(StreamWriter sw)
            {

                // DelOption is written as its member name, for example "Never", which Enum.Parse
                // in Load reads back.
                sw.WriteLine("GeneralOptions.DelOption={0}", DelOption);
                sw.WriteLine("GeneralOptions.ShowDetailDeletion={0}", ShowDetailDeletion.ToString());
                sw.WriteLine("GeneralOptions.ShowProfileSetting={0}", ShowProfileSetting.ToString());
                sw.WriteLine("GeneralOptions.Occupancy={0}", GenerateOccupancy);
                
            }
            public void Load(string[] setting)
            {
                // Keys not listed are ignored; Enum.Parse throws ArgumentException for text that
                // is not a member name.
                switch (setting[0])
                {
                    case "GeneralOptions.DelOption":
                        DelOption = (DeleteSessionFileOption)Enum.Parse(typeof(DeleteSessionFileOption), setting[1]);
                        break;
                    case "GeneralOptions.ShowDetailDeletion":
                        ShowDetailDeletion = (setting[1]=="True")?true:false;
                        break;
                    case "GeneralOptions.ShowProfileSetting":
                        ShowProfileSetting = (setting[1] == "True") ? true : false;
                        break;
                    case "GeneralOptions.Occupancy":
                        GenerateOccupancy = (setting[1] == "True") ? true : false;
                        break;

                }

            }

        }

        /// <summary>
        /// The file is overwritten, not appended. If a write throws, the error is shown and the
        /// method returns, so the updater profile is not saved and no event is raised; the using
        /// block still closes the file.
        /// </summary>
        public void Save()
        {

            using (StreamWriter sw = new StreamWriter(ConfigFile, false))
            {
                try
                {
                    TraceOptions.Save(sw);
                    GeneralOpt.Save(sw);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.StackTrace);
                    MessageBox.Show(string.Format("Unable to save the settings: {0}", e.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            Updater.SaveUserProfile();

            if (settingChanged != null)
                settingChanged(this);
        }


        public void Load()
        {
            // With no file, the defaults are written and the method returns, so LoadAPIFilterFile
            // below is not called on this path.
            if (!File.Exists(ConfigFile))
            {

                //Create Default Setting
                Save();
                return;
            }

            using (StreamReader sr = new StreamReader(ConfigFile))
            {
                while (!sr.EndOfStream)
                {

                    string lineVal = sr.ReadLine();

                    if (String.IsNullOrEmpty(lineVal))
                        continue;

                    // The split uses every '=', so a line such as "a=b=c" has three parts and is
                    // skipped; lines without a known prefix are also skipped.
                    string[] setting = lineVal.Split(new char[] { '=' });
                    if (setting.Length != 2)
                        continue;


                    if (setting[0].StartsWith("APITrace."))
                        TraceOptions.Load(setting);
                    else if (setting[0].StartsWith("GeneralOptions."))
                        GeneralOpt.Load(setting);




                }
            }

            TraceOptions.FilterManager.LoadAPIFilterFile();
        }
    }

}
