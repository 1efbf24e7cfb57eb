/*
 * Supplies the help text and the grouping for one fixed set of 18 hardware performance counters.
 * GetPublicCounterData adds a name-to-description entry for each counter to the caller's
 * dictionary. GetPublicCounterGroupData adds three named groups that list those same names to the
 * caller's list. The two methods share no state. They are tied only by the counter name strings,
 * which are spelled the same in both, so each described counter falls into exactly one group.
 * Either method may be called first, and both append to what the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// Has only static methods and no fields, so every call rebuilds the same entries from literals
    /// and nothing is kept between calls.
    /// </summary>
    public class NorthernIslandsCounters
    {
        /// <summary>
        /// Adds 18 entries keyed by counter name. Dictionary.Add throws ArgumentException when a
        /// key is already present, so the dictionary must not hold any of these names. A second
        /// call on the same dictionary fails at "Wavefronts" before adding anything, while a clash
        /// partway through leaves the earlier entries in place. A null dictionary throws at the
        /// first Add.
        /// </summary>
        public static void GetPublicCounterData(ref Dictionary<string, string> counterData)
        {
            // General
            counterData.Add(
                "Wavefronts",
                "Total wavefronts.");

            // ALUInsts, FetchInsts and WriteInsts are described as per-work-item averages, while
            // Wavefronts is a total, so the text carries the unit shown to users.
            counterData.Add(
                "ALUInsts",
                "The average number of ALU instructions executed per work-item (affected by flow control).");

            counterData.Add(
                "FetchInsts",
                "The average number of Fetch instructions from the video memory executed per work-item (affected by flow control).");

            counterData.Add(
                "WriteInsts",
                "The average number of Write instructions to the video memory executed per work-item (affected by flow control).");

            // The two LDS instruction counters are described here among the general ones, but
            // GetPublicCounterGroupData places them in the LocalMemory group with LDSBankConflict.
            counterData.Add(
                "LDSFetchInsts",
                "The average number of Fetch instructions from the LDS executed per work-item (affected by flow control). " +
                "This counter is a subset of the ALUInsts counter.");

            counterData.Add(
                "LDSWriteInsts",
                "The average number of Write instructions to the LDS executed per work-item (affected by flow control). " +
                "This counter is a subset of the ALUInsts counter.");

            counterData.Add(
                "ALUBusy",
                "The percentage of GPUTime ALU instructions are processed. " +
                "Value range: 0% (bad) to 100% (optimal).");

            counterData.Add(
                "ALUFetchRatio",
                "The ratio of ALU to Fetch instructions. If the number of Fetch instruction is zero, then one will be used instead.");

            counterData.Add(
                "ALUPacking",
                "The ALU vector packing efficiency (in percentage). This value indicates how well the Shader Compiler packs the scalar or vector ALU in your kernel to the 5-way VLIW instructions. " +
                "Value range: 0% (bad) to 100% (optimal). Values below 70 percent indicate that ALU dependency chains may be preventing full utilization of the processor.");

            // Global memory
            counterData.Add(
                "FetchSize",
                "The total kilobytes fetched from the video memory. This is measured with all extra fetches and " +
                "any cache or memory effects taken into account.");

            counterData.Add(
                "CacheHit",
                "The percentage of fetches from the video memory that hit the data cache. " +
                "Value range: 0% (no hit) to 100% (optimal).");

            counterData.Add(
                "FetchUnitBusy",
                "The percentage of GPUTime the Fetch unit is active. The result includes the stall time (FetchUnitStalled). " +
                "This is measured with all extra fetches and any cache or memory effects taken into account. Value range: 0% to 100% (fetch-bound).");

            counterData.Add(
                "FetchUnitStalled",
                "The percentage of GPUTime the Fetch unit is stalled. Try reduce the number of fetches or " +
                "reducing the amount per fetch if possible. Value range: 0% (optimal) to 100% (bad).");

            counterData.Add(
                "WriteUnitStalled",
                "The percentage of GPUTime the Write unit is stalled. Value range: 0% to 100% (bad).");

            counterData.Add(
                "FastPath",
                "The total kilobytes written to the video memory through the FastPath which only supports basic operations: " +
                "no atomics or sub-32 bit types. This is an optimized path in the hardware.");

            counterData.Add(
                "CompletePath",
                "The total kilobytes written to the video memory through the CompletePath which supports atomics and sub-32 bit types (byte, short). " +
                "This number includes bytes for load, store and atomics operations on the buffer. This number may indicate a big performance impact " +
                "(higher number equals lower performance). If possible, remove the usage of this Path by moving atomics to the local memory or partition the kernel.");

            counterData.Add(
                "PathUtilization",
                "The percentage of bytes written through the FastPath or CompletePath compared to the total number of bytes transferred over the bus. " +
                "To increase the path utilization, use the FastPath. Value range: 0% (bad) to 100% (optimal).");

            // Local memory
            counterData.Add(
                "LDSBankConflict",
                "The percentage of GPUTime LDS is stalled by bank conflicts. Value range: 0% (optimal) to 100% (bad).");
        }

        /// <summary>
        /// Appends three groups in a fixed order: General (7 names), GlobalMemory (8) and
        /// LocalMemory (3). Their 18 names match the keys added by GetPublicCounterData. The list
        /// is only appended to and never cleared, so a second call adds the same three groups
        /// again. One local variable is reused, but each group is a new CounterGroup, so the list
        /// gets three distinct objects.
        /// </summary>
        public static void GetPublicCounterGroupData(ref List<CounterGroup> counterGroups)
        {
            // General
            CounterGroup group = new CounterGroup("General");
            group.AddCounterName("Wavefronts");
            group.AddCounterName("ALUInsts");
            group.AddCounterName("FetchInsts");
            group.AddCounterName("WriteInsts");
            group.AddCounterName("ALUBusy");
            group.AddCounterName("ALUFetchRatio");
            group.AddCounterName("ALUPacking");
            counterGroups.Add(group);

            // Global Memory
            group = new CounterGroup("GlobalMemory");
            group.AddCounterName("FetchSize");
            group.AddCounterName("CacheHit");
            group.AddCounterName("FetchUnitBusy");
            group.AddCounterName("FetchUnitStalled");
            group.AddCounterName("WriteUnitStalled");
            group.AddCounterName("FastPath");
            group.AddCounterName("CompletePath");
            group.AddCounterName("PathUtilization");
            counterGroups.Add(group);

            // Local Memory
            group = new CounterGroup("LocalMemory");
            group.AddCounterName("LDSFetchInsts");
            group.AddCounterName("LDSWriteInsts");
            group.AddCounterName("LDSBankConflict");
            counterGroups.Add(group);
        }
    }
}
