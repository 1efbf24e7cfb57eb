/*
 * Supplies a fixed set of eighteen counter names with their descriptions, and sorts the same names
 * into three named groups. GetPublicCounterData fills a dictionary owned by the caller, keyed by
 * counter name. GetPublicCounterGroupData appends CounterGroup objects that list those names. The
 * two methods share no state and are tied together only by identical name strings. Each of the
 * eighteen names lands in exactly one group, so a renamed or added counter must be changed in both
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeVan.CLProfiler
{
   public class EvergreenCounters
   {
      /// <summary>
      /// Adds entries to the caller's dictionary in place. Dictionary.Add throws ArgumentException
      /// on a key already present, so the dictionary must hold none of these names, and a second
      /// call on the same dictionary fails at the first entry.
      /// </summary>
      static public void GetPublicCounterData(ref Dictionary<string, string> counterData)
      {
         // The six per-work-item instruction counters come first; the two LDS ones among them are
         // placed in the LocalMemory group, not General, by GetPublicCounterGroupData.
         counterData.Add("Wavefronts", "Total wavefronts.");
         counterData.Add("ALUInsts", "The average number of ALU instructions executed per work-item (affected by flow control).");
         counterData.Add("FetchInsts", "The average number of Fetch instructions from the video memory executed per work-item (affected by flow control).");
         counterData.Add("WriteInsts", "The average number of Write instructions to the video memory executed per work-item (affected by flow control).");
         counterData.Add("LDSFetchInsts", "The average number of Fetch instructions from the LDS executed per work-item (affected by flow control). This counter is a subset of the ALUInsts counter.");
         counterData.Add("LDSWriteInsts", "The average number Write instructions to the LDS executed per work-item (affected by flow control). This counter is a subset of the ALUInsts counter.");

         counterData.Add("ALUBusy", "The percentage of GPUTime ALU instructions are processed. Value range: 0% (bad) to 100% (optimal).");
         counterData.Add("ALUFetchRatio", "The ratio of ALU to Fetch instructions. If the number of Fetch instruction is zero, then one will be used instead.");
         counterData.Add("ALUPacking", "The ALU vector packing efficiency (in percentage). This value indicates how well the Shader Compiler packs the scalar or vector ALU in your kernel to the 5-way VLIW instructions. Value range: 0% (bad) to 100% (optimal). Values below 70 percent indicate that ALU dependency chains may be preventing full utilization of the processor.");

         // These eight memory-traffic counters make up the GlobalMemory group, in the same order.
         counterData.Add("FetchSize", "The total kilobytes fetched from the video memory. This is measured with all extra fetches and any cache or memory effects taken into account.");
         counterData.Add("CacheHit", "The percentage of fetches from the video memory that hit the data cache. Value range: 0% (no hit) to 100% (optimal).");
         counterData.Add("FetchUnitBusy", "The percentage of GPUTime the Fetch unit is active. The result includes the stall time (FetchUnitStalled). This is measured with all extra fetches and any cache or memory effects taken into account. Value range: 0% to 100% (fetch-bound).");
         counterData.Add("FetchUnitStalled", "The percentage of GPUTime the Fetch unit is stalled. Try reduce the number of fetches or reducing the amount per fetch if possible. Value range: 0% (optimal) to 100% (bad).");
         counterData.Add("WriteUnitStalled", "The percentage of GPUTime the Write unit is stalled. Value range: 0% to 100% (bad).");
         counterData.Add("FastPath", "The total kilobytes written to the video memory through the FastPath which only supports basic operations: no atomics or sub-32 bit types. This is an optimized path in the hardware.");
         counterData.Add("CompletePath", "The total kilobytes written to the video memory through the CompletePath which supports atomics and sub-32 bit types (byte, short). This number includes bytes for load, store and atomics operations on the buffer. This number may indicate a big performance impact (higher number equals lower performance). If possible, remove the usage of this Path by moving atomics to the local memory or partition the kernel.");
         counterData.Add("PathUtilization", "The percentage of bytes written through the FastPath or CompletePath compared to the total number of bytes transferred over the bus. To increase the path utilization, use the FastPath. Value range: 0% (bad) to 100% (optimal).");

         // Registered last, but grouped with the two LDS instruction counters under LocalMemory.
         counterData.Add("LDSBankConflict", "The percentage of GPUTime LDS is stalled by bank conflicts. Value range: 0% (optimal) to 100% (bad).");
      }

      /// <summary>
      /// Appends three groups to the caller's list, General, GlobalMemory and LocalMemory in that
      /// order, without clearing it, so a second call adds another three groups with the same
      /// names. Each name passed to AddCounterName must be spelled exactly as a key in
      /// GetPublicCounterData.
      /// </summary>
      static public void GetPublicCounterGroupData(ref List<CounterGroup> counterGroups)
      {
         // General counters
         CounterGroup counterGroup = new CounterGroup("General");
         counterGroup.AddCounterName("Wavefronts");
         counterGroup.AddCounterName("ALUInsts");
         counterGroup.AddCounterName("FetchInsts");
         counterGroup.AddCounterName("WriteInsts");
         counterGroup.AddCounterName("ALUBusy");
         counterGroup.AddCounterName("ALUFetchRatio");
         counterGroup.AddCounterName("ALUPacking");
         // The group is added only after its names are filled in, and the variable is then reused.
         // Each new CounterGroup is a separate object, so the group already added keeps its names.
         counterGroups.Add(counterGroup);

         // Global Memory counters
         counterGroup = new CounterGroup("GlobalMemory");
         counterGroup.AddCounterName("FetchSize");
         counterGroup.AddCounterName("CacheHit");
         counterGroup.AddCounterName("FetchUnitBusy");
         counterGroup.AddCounterName("FetchUnitStalled");
         counterGroup.AddCounterName("WriteUnitStalled");
         counterGroup.AddCounterName("FastPath");
         counterGroup.AddCounterName("CompletePath");
         counterGroup.AddCounterName("PathUtilization");
         counterGroups.Add(counterGroup);

         // Local Memory counters
         counterGroup = new CounterGroup("LocalMemory");
         // These are the LDS counters that GetPublicCounterData registers in two places: right
         // after WriteInsts, and at the very end.
         counterGroup.AddCounterName("LDSFetchInsts");
         counterGroup.AddCounterName("LDSWriteInsts");
         counterGroup.AddCounterName("LDSBankConflict");
         counterGroups.Add(counterGroup);
      }
   }
}
