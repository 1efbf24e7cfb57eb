/*
 * Supplies a fixed set of hardware performance counters: one method fills a name-to-description
 * dictionary, and the other arranges the same names into three display groups. Both work on
 * caller-owned collections passed by ref and only add to them, never replacing them. The caller
 * must therefore pass non-null instances, and the two methods can be called in either order. Each
 * of the 18 names appears in exactly one group, spelled the same as its dictionary key.
 */
using System.Collections.Generic;

using Microsoft.VisualStudio.Shell.Interop;

using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    public class SouthernIslandsCounters
    {
        /// <summary>
        /// Adds 18 entries keyed by counter name. Dictionary.Add throws ArgumentException when a
        /// key is already present. Calling this twice on the same dictionary, or on one already
        /// holding any of these names, therefore stops partway and leaves the entries added before
        /// the duplicate in place.
        /// </summary>
        public static void GetPublicCounterData(ref Dictionary<string, string> counterData)
        {
            counterData.Add("Wavefronts", "Total wavefronts.");
            counterData.Add("VALUInsts", "The average number of vector ALU instructions executed per work-item (affected by flow control).");
            counterData.Add("SALUInsts", "The average number of scalar ALU instructions executed per work-item (affected by flow control).");
            counterData.Add("VFetchInsts", "The average number of vector fetch instructions from the video memory executed per work-item (affected by flow control).");
            counterData.Add("SFetchInsts", "The average number of scalar fetch instructions from the video memory executed per work-item (affected by flow control).");
            counterData.Add("VWriteInsts", "The average number of vector write instructions to the video memory executed per work-item (affected by flow control).");
            counterData.Add("LDSInsts", "The average number of instructions to/from the LDS executed per work-item (affected by flow control).");
            counterData.Add("VALUUtilization", "The percentage of active vector ALU threads in a wave. A lower number can mean either more thread divergence in a wave or that the work-group size is not a multiple of 64. Value range: 0% (bad), 100% (ideal - no thread divergence).");
            counterData.Add("VALUBusy", "The percentage of GPUTime vector ALU instructions are processed. Value range: 0% (bad) to 100% (optimal).");
            counterData.Add("SALUBusy", "The percentage of GPUTime scalar ALU instructions are processed. Value range: 0% (bad) to 100% (optimal).");
            counterData.Add("FetchSize", "The total kilobytes fetched from the video memory. This is measured with all extra fetches and any cache or memory effects taken into account.");
            counterData.Add("CacheHit", "The percentage of fetch, write, atomic, and other instructions that hit the data cache. Value range: 0% (no hit) to 100% (optimal).");
            counterData.Add("MemUnitBusy", "The percentage of GPUTime the memory unit is active. The result includes the stall time (MemUnitStalled). This is measured with all extra fetches and writes and any cache or memory effects taken into account. Value range: 0% to 100% (fetch-bound).");
            counterData.Add("MemUnitStalled", "The percentage of GPUTime the memory unit is stalled. Try reduce the number or size of fetches and writes if possible. Value range: 0% (optimal) to 100% (bad).");
            counterData.Add("WriteUnitStalled", "The percentage of GPUTime the Write unit is stalled. Value range: 0% to 100% (bad).");
            counterData.Add("LDSBankConflict", "The percentage of GPUTime LDS is stalled by bank conflicts. Value range: 0% (optimal) to 100% (bad).");
            counterData.Add("WriteSize", "The total kilobytes written to the video memory. This is measured with all extra fetches and any cache or memory effects taken into account.");
            counterData.Add("GDSInsts", "The average number of instructions to/from the GDS executed per work-item (affected by flow control). This counter is a subset of the VALUInsts counter.");
        }

        /// <summary>
        /// Appends the groups General, GlobalMemory and LocalMemory in that order, and each group
        /// holds its counter names in the order they are added. Existing list contents are kept.
        /// List.Add does not check for duplicates, so a second call appends another full set of
        /// three groups.
        /// </summary>
        public static void GetPublicCounterGroupData(ref List<CounterGroup> counterGroups)
        {
            CounterGroup group = new CounterGroup("General");
            group.AddCounterName("Wavefronts");
            group.AddCounterName("VALUInsts");
            group.AddCounterName("SALUInsts");
            group.AddCounterName("VFetchInsts");
            group.AddCounterName("SFetchInsts");
            group.AddCounterName("VWriteInsts");
            group.AddCounterName("VALUUtilization");
            group.AddCounterName("VALUBusy");
            group.AddCounterName("SALUBusy");
            group.AddCounterName("GDSInsts");
            counterGroups.Add(group);

            // The variable is reassigned only after the previous group has been added, which
            // leaves that group in the list untouched, so each list entry is a distinct
            // CounterGroup.
            group = new CounterGroup("GlobalMemory");
            group.AddCounterName("FetchSize");
            group.AddCounterName("CacheHit");
            group.AddCounterName("MemUnitBusy");
            group.AddCounterName("MemUnitStalled");
            group.AddCounterName("WriteUnitStalled");
            group.AddCounterName("WriteSize");
            counterGroups.Add(group);

            // LDSInsts and LDSBankConflict sit among the other counters in the description list,
            // but they are grouped here together, apart from the General instruction counters.
            group = new CounterGroup("LocalMemory");
            group.AddCounterName("LDSInsts");
            group.AddCounterName("LDSBankConflict");
            counterGroups.Add(group);
        }
    }	
}
