/*
 * Keeps a set of OpenCL API function types read from and written to a text file, with one function
 * name per line. LoadAPIFilterFile clears the set and then adds each recognised line. Save writes
 * the current set back over the file. The filter counts as enabled only while the set holds at
 * least one entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace LorbeVan.CLProfiler
{
    public class CLAPIFilterManager
    {
        /// <summary>
        /// Used as a set: only the keys matter, and every value is null.
        /// </summary>
        private Dictionary<CL_FUNC_TYPE, Object> apiFilterSet = new Dictionary<CL_FUNC_TYPE, Object>();

        public CLAPIFilterManager(string filename)
        {
            this.APIFilterFile = filename;
        }

        #region Public Properties

        /// <summary>
        /// An empty filter file, or a load that fails before any entry is added, leaves the filter
        /// disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.apiFilterSet.Count > 0;
            }
        }

        public string APIFilterFile
        {
            get;
            private set;
        }

        #endregion

        #region Public Functions

        public bool LoadAPIFilterFile()
        {
            try {
                // The set is cleared before the file is opened, so a failed open leaves it empty,
                // and a read error part way through leaves only the lines read so far. Either
                // failure returns false.
                this.Clear();
                using (StreamReader readFile = new StreamReader(this.APIFilterFile))
                {
                    while (!readFile.EndOfStream)
                    {
                        string line = readFile.ReadLine();
                        if (!String.IsNullOrEmpty(line))
                        {
                            // Lines mapped to Unknown are dropped, so an unrecognised line does
                            // not stop the load.
                            CL_FUNC_TYPE apiType = CLAPIDefs.Instance.ToCLAPIType(line);
                            if (apiType != CL_FUNC_TYPE.Unknown)
                            {
                                this.AddAPI(apiType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                System.Console.Error.WriteLine(ex.StackTrace);
                return false;
            }

            return true;
        }

        public void Save()
        {
            try {
                // Passing false overwrites the file. Entries are written in dictionary key order,
                // which is not guaranteed to match the order they were loaded in.
                using (StreamWriter writeFile = new StreamWriter(this.APIFilterFile, false))
                {
                    foreach (CL_FUNC_TYPE type in this.apiFilterSet.Keys)
                    {
                        writeFile.WriteLine(type.ToString());
                    }
                }
            }
            catch (Exception ex) 
            {
                System.Console.Error.WriteLine(ex.StackTrace);
                // Unlike the load, a failed save is shown to the user and is not reported to the
                // caller.
                MessageBox.Show(string.Format("Unable to save the API filter list: {0}", ex.Message), "APP Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Clear()
        {
            this.apiFilterSet.Clear();
        }

        public void AddAPI(CL_FUNC_TYPE api)
        {
            // Duplicates are ignored, so a name repeated in the file is stored once.
            if (!this.apiFilterSet.ContainsKey(api))
            {
                this.apiFilterSet.Add(api, null);
            }
        }

        public bool IsInFilterList(CL_FUNC_TYPE type)
        {
            return this.apiFilterSet.ContainsKey(type);
        }


        #endregion

    }
}
