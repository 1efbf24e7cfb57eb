/*
 * Holds a group name and an ordered list of counter names, which are read back by index with a
 * bounds check.
 */
using System.Collections.Generic;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// A named group of hardware counters, in the order they were added.
    /// </summary>
    public class CounterGroup
    {
        private List<string> counterNames = new List<string>();

        public CounterGroup(string name)
        {
            Name = name;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Each call appends, and duplicates are not checked.
        /// </summary>
        public void AddCounterName(string counterName)
        {
            counterNames.Add(counterName);
        }

        public int GetCount()
        {
            return counterNames.Count;
        }

        /// <summary>
        /// For an index below 0, or at or past GetCount(), this sets the name to empty and returns
        /// false instead of throwing.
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
    }
}
