#pragma warning disable 1591		// disable Missing XML comments warning (in generated code)
namespace LorbeVan.CLProfiler
{
    using System.IO;

    /// <summary>
    /// object to hold kernel occupancy information. This info is present in .occupancy object
    /// </summary>
    public class OccupancyInfo
    {
        public OccupancyInfo(uint threadId, string kernelName, string deviceName, uint computeUnits, uint maxWavesPerComputeUnit, uint maxWGPerComputeUnit, uint maxVGPRs, uint maxSGPRs, uint maxLDS, uint usedVGPRs, uint usedSGPRs, uint usedLDS, uint wavefrontSize, uint workGroupSize, uint wavesPerWorkGroup, uint maxWorkGroupSize, uint maxWavesPerWorkGroup, uint globalWorkSize, uint maxGlobalWorkSize, uint wavesLimitedByVGPR, uint wavesLimitedBySGPR, uint wavesLimitedByLDS, uint wavesLimitedByWorkgroup, double occupancy)
        {
            ThreadId = threadId;
            KernelName = kernelName;
            DeviceName = deviceName;
            ComputeUnits = computeUnits;
            MaxWavesPerComputeUnit = maxWavesPerComputeUnit;
            MaxWGPerComputeUnit = maxWGPerComputeUnit;
            MaxVGPRs = maxVGPRs;
            MaxSGPRs = maxSGPRs;
            MaxLDS = maxLDS;
            UsedVGPRs = usedVGPRs;
            UsedSGPRs = usedSGPRs;
            UsedLDS = usedLDS;
            WavefrontSize = wavefrontSize;
            WorkGroupSize = workGroupSize;
            WavesPerWorkGroup = wavesPerWorkGroup;
            MaxWorkGroupSize = maxWorkGroupSize;
            MaxWavesPerWorkGroup = maxWavesPerWorkGroup;
            GlobalWorkSize = globalWorkSize;
            MaxGlobalWorkSize= maxGlobalWorkSize;
            WavesLimitedByVGPR = wavesLimitedByVGPR;
            WavesLimitedBySGPR = wavesLimitedBySGPR;
            WavesLimitedByLDS = wavesLimitedByLDS;
            WavesLimitedByWorkgroup = wavesLimitedByWorkgroup;
            Occupancy = occupancy;
        }

        #region public read only properties

        /// <summary>
        /// thread id in which kernel was executed
        /// </summary>
        public uint ThreadId
        {
            get;
            private set;
        }

        /// <summary>
        /// name of the kernel
        /// </summary>
        public string KernelName
        {
            get;
            private set;
        }

        /// <summary>
        /// name of the device
        /// </summary>
        public string DeviceName
        {
            get;
            private set;
        }
        
        /// <summary>
        /// no of compute units on the device
        /// </summary>
        public uint ComputeUnits
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Maximum number of waves that can be run per Compute Unit, for the given hardware.
        /// </summary>
        public uint MaxWavesPerComputeUnit
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum number of work-groups that can be run per compute unit.
        /// </summary>
        public uint MaxWGPerComputeUnit
        {
            get;
            private set;
        }

        /// <summary>
        /// number of registers per work-item for the given architecture. These register are private to the work-item.
        /// </summary>
        public uint MaxVGPRs
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum number of scalar registers per wavefront for the given architecture
        /// </summary>
        public uint MaxSGPRs
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum LDS in bytes per work-group for the given architecture.
        /// </summary>
        public uint MaxLDS
        {
            get;
            private set;
        }

        /// <summary>
        /// allocated number of registers per work-item for the given architecture. These register are private to the work-item.
        /// </summary>
        public uint UsedVGPRs
        {
            get;
            private set;
        }

        /// <summary>
        /// Allocated number of scalar registers per wavefront for the given architecture.
        /// </summary>
        public uint UsedSGPRs
        {
            get;
            private set;
        }

        /// <summary>
        /// Allocated LDS in bytes per work-group for the given architecture.
        /// </summary>
        public uint UsedLDS
        {
            get;
            private set;
        }

        /// <summary>
        /// Total number of work-items per wavefront.
        /// </summary>
        public uint WavefrontSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Number of work-items per work-group as specified in the kernel call.
        /// </summary>
        public uint WorkGroupSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Number of wavefronts per work-group.
        /// </summary>
        public uint WavesPerWorkGroup
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum number of work-items in a work-group for the given architecture.
        /// </summary>
        public uint MaxWorkGroupSize
        {
            get;
            private set;
        }
        /// <summary>
        /// Max number of wavefronts possible in a work-group for the given architecture.
        /// </summary>
        public uint MaxWavesPerWorkGroup
        {
            get;
            private set;
        }

        /// <summary>
        /// Total number of work-items in the global work size specified for the kernel call.
        /// </summary>
        public uint GlobalWorkSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum number of work-items in a global work size for the given architecture.
        /// </summary>
        public uint MaxGlobalWorkSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Maximum number of waves allowed for each Compute Unit limited  by VGPRs.
        /// </summary>
        public uint WavesLimitedByVGPR
        {
            get;
            private set;
        }
        /// <summary>
        /// Maximum number of waves allowed for each Compute Unit limited  by SGPRs
        /// </summary>
        public uint WavesLimitedBySGPR
        {
            get;
            private set;
        }
        /// <summary>
        /// Maximum number of waves possule based on LDS Usage
        /// </summary>
        public uint WavesLimitedByLDS
        {
            get;
            private set;
        }

        /// <summary>
        /// Max number of waves allowed for each Compute Unit based on the workgroup size.
        /// </summary>
        public uint WavesLimitedByWorkgroup
        {
            get;
            private set;
        }

        /// <summary>
        /// kernel occupancy 
        /// </summary>
        public double Occupancy
        {
            get;
            private set;
        }
        #endregion

           #region public methods

        public string SaveToTempFile(int callIndex)
        {
            string tmpFile = Path.GetTempFileName();
            try
            {
                using (StreamWriter sw = new StreamWriter(tmpFile, false))
                {
                    sw.WriteLine(string.Format("{0}={1}", "ThreadID", ThreadId));
                    sw.WriteLine(string.Format("{0}={1}", "CallIndex", callIndex));
                    sw.WriteLine(string.Format("{0}={1}", "KernelName", KernelName));
                    sw.WriteLine(string.Format("{0}={1}", "DeviceName", DeviceName));

                    sw.WriteLine(string.Format("{0}={1}", "ComputeUnits", ComputeUnits));
                    sw.WriteLine(string.Format("{0}={1}", "MaxWavesPerComputeUnit", MaxWavesPerComputeUnit));
                    sw.WriteLine(string.Format("{0}={1}", "MaxWorkGroupPerComputeUnit", MaxWGPerComputeUnit));
                    sw.WriteLine(string.Format("{0}={1}", "MaxVGPRs", MaxVGPRs));
                    sw.WriteLine(string.Format("{0}={1}", "MaxSGPRs", MaxSGPRs));
                    sw.WriteLine(string.Format("{0}={1}", "MaxLDS", MaxLDS));
                    sw.WriteLine(string.Format("{0}={1}", "UsedVGPRs", UsedVGPRs));
                    sw.WriteLine(string.Format("{0}={1}", "UsedSGPRs", UsedSGPRs));
                    sw.WriteLine(string.Format("{0}={1}", "UsedLDS", UsedLDS));
                    sw.WriteLine(string.Format("{0}={1}", "WavefrontSize", WavefrontSize));
                    sw.WriteLine(string.Format("{0}={1}", "WorkGroupSize", WorkGroupSize));
                    sw.WriteLine(string.Format("{0}={1}", "WavesPerWorkGroup", WavesPerWorkGroup));
                    sw.WriteLine(string.Format("{0}={1}", "MaxWorkGroupSize", MaxWorkGroupSize));
                    sw.WriteLine(string.Format("{0}={1}", "MaxWavesPerWorkGroup", MaxWavesPerWorkGroup));
                    sw.WriteLine(string.Format("{0}={1}", "GlobalWorkSize", GlobalWorkSize));
                    sw.WriteLine(string.Format("{0}={1}", "MaxGlobalWorkSize", MaxGlobalWorkSize));
                    sw.WriteLine(string.Format("{0}={1}", "WavesLimitedByVGPR", WavesLimitedByVGPR));
                    sw.WriteLine(string.Format("{0}={1}", "WavesLimitedBySGPR", WavesLimitedBySGPR));
                    sw.WriteLine(string.Format("{0}={1}", "WavesLimitedByLDS", WavesLimitedByLDS));
                    sw.WriteLine(string.Format("{0}={1}", "WavesLimitedByWorkgroup", WavesLimitedByWorkgroup));
                    sw.WriteLine(string.Format("{0}={1}", "Occupancy", Occupancy));

                    sw.Close();
                }
            }
            catch
            {
                tmpFile = string.Empty;
            }

            return tmpFile;
        }
        #endregion
    }
}
