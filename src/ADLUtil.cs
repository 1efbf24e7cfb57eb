/*
 * Finds the display adapters on the system through the ADL library and sorts them into hardware
 * families. GetAdapters opens an ADL session, reads the adapter count and the adapter info array,
 * and takes the hex device ID out of each adapter's UDID. It then closes the session and returns
 * the distinct IDs. GetAdapterFamilies looks up each ID in two fixed lists that the static
 * constructor fills and combines one flag per ID. The two static lists are the only state kept
 * between calls, because each GetAdapters call creates and destroys its own ADL session.
 */
using System;
using System.Collections.Generic;
using ATI.ADL;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LorbeVan.CLProfiler
{
    public static class ADLUtil
    {

        /// <summary>
        /// Device IDs that GetAdapterFamilies maps to SOUTHERNISLANDSFAMILY; only the static
        /// constructor adds to this list.
        /// </summary>
        static System.Collections.Generic.List<int> hardwareFamilySI = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Device IDs that GetAdapterFamilies maps to NORTHERNISLANDSFAMILY; only the static
        /// constructor adds to this list.
        /// </summary>
        static System.Collections.Generic.List<int> hardwareFamilyNI = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Runs once, before any static member is used, so both lists are full before
        /// GetAdapterFamilies reads them.
        /// </summary>
        static ADLUtil()
        {
            // not adding these to resx as they're not going to change that often.
            #region deviceFamilies

            // Southern Islands Devices
            hardwareFamilySI.Add(0x6798);
            hardwareFamilySI.Add(0x6799);
            hardwareFamilySI.Add(0x679A);
            hardwareFamilySI.Add(0x6818);
            hardwareFamilySI.Add(0x6819);
            hardwareFamilySI.Add(0x6838);
            hardwareFamilySI.Add(0x6839);
            hardwareFamilySI.Add(0x683B);
            hardwareFamilySI.Add(0x683D);
            hardwareFamilySI.Add(0x683F);

            // Northern Islands Devices
            hardwareFamilyNI.Add(0x6718);
            hardwareFamilyNI.Add(0x6719);
            hardwareFamilyNI.Add(0x671C);
            hardwareFamilyNI.Add(0x671D);
            hardwareFamilyNI.Add(0x671F);
            hardwareFamilyNI.Add(0x6700);
            hardwareFamilyNI.Add(0x6701);
            hardwareFamilyNI.Add(0x6702);
            hardwareFamilyNI.Add(0x6703);
            hardwareFamilyNI.Add(0x6704);
            hardwareFamilyNI.Add(0x6705);
            hardwareFamilyNI.Add(0x6706);
            hardwareFamilyNI.Add(0x6707);
            hardwareFamilyNI.Add(0x9900);
            hardwareFamilyNI.Add(0x9901);
            hardwareFamilyNI.Add(0x9907);
            hardwareFamilyNI.Add(0x9908);
            hardwareFamilyNI.Add(0x9909);
            hardwareFamilyNI.Add(0x9903);
            hardwareFamilyNI.Add(0x9904);
            hardwareFamilyNI.Add(0x9905);
            hardwareFamilyNI.Add(0x9906);
            hardwareFamilyNI.Add(0x9990);
            hardwareFamilyNI.Add(0x9991);
            hardwareFamilyNI.Add(0x9992);
            hardwareFamilyNI.Add(0x9993);
            hardwareFamilyNI.Add(0x9994);
            #endregion
        }

        /// <summary>
        /// Each family is a separate bit, so families found together combine, e.g. EVERGREENFAMILY
        /// | SOUTHERNISLANDSFAMILY = 0x1 | 0x4 = 0x5.
        /// </summary>
        [Flags]
        public enum HardwareFamily
        {
            NONE = 0x0,
            EVERGREENFAMILY = 0x1,
            NORTHERNISLANDSFAMILY = 0x2,
            SOUTHERNISLANDSFAMILY = 0x4
        }

        /// <summary>
        /// Detects which hardware families are present on the system.
        /// </summary>        
        /// <returns>
        /// A combination of the families found, NONE if no adapter was found.
        /// </returns>   
        public static HardwareFamily GetAdapterFamilies()
        {                     
            // Stays NONE when GetAdapters returns an empty list, for example when the ADL session
            // could not be created.
            HardwareFamily hwfamily = HardwareFamily.NONE;

            System.Collections.Generic.List<int> devices = GetAdapters();

            foreach (int id in devices)
            {
                // The Southern Islands list is checked first, so an ID is tested against the
                // Northern Islands list only when it is not in the Southern Islands list.
                if (ADLUtil.hardwareFamilySI.IndexOf(id) != -1)
                {
                    hwfamily |= HardwareFamily.SOUTHERNISLANDSFAMILY;
                } 
                else if (ADLUtil.hardwareFamilyNI.IndexOf(id) != -1)
                {
                    hwfamily |= HardwareFamily.NORTHERNISLANDSFAMILY;
                }
                else
                {
                    // Any ID in neither list counts as Evergreen, so every adapter ID returned by
                    // GetAdapters sets at least one flag.
                    hwfamily |= HardwareFamily.EVERGREENFAMILY;
                }
            }
            
            return hwfamily;
        }

        /// <summary>
        /// Returns the distinct device IDs of the adapters ADL reports, parsed from hex. The list
        /// is empty when ADL cannot be created, reports no adapters or the info call fails.
        /// </summary>
        public static System.Collections.Generic.List<int> GetAdapters()
        {
            // Stays -1 if the Create entry point is null, so the ADL_OK check below skips all the
            // adapter queries.
            int result = -1;
            int lpNumAdapters = 0;
            System.Collections.Generic.List<int> devices = new System.Collections.Generic.List<int>();

            // Each ADL entry point is checked for null before it is called, so missing functions
            // lead to an empty result and no exception.
            if (ADL.ADL_Main_Control_Create != null)
            {
                result = ADL.ADL_Main_Control_Create(ADL.ADL_Main_Memory_Alloc, 1);
            }

            if (result == ADL.ADL_OK)
            {
                if (ADL.ADL_Adapter_NumberOfAdapters_Get != null)
                {
                    ADL.ADL_Adapter_NumberOfAdapters_Get(ref lpNumAdapters);
                }

                // If the count query is missing or reports zero, no buffer is allocated, and the
                // session is still destroyed below.
                if (0 < lpNumAdapters)
                {
                    ADLAdapterInfoArray lpAdapterInfoArray = new ADLAdapterInfoArray();

                    if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                    {
                        IntPtr buffer = IntPtr.Zero;
                        // The whole array struct is marshalled into unmanaged memory of its full
                        // size, so ADL fills the buffer and PtrToStructure copies it back.
                        int size = System.Runtime.InteropServices.Marshal.SizeOf(lpAdapterInfoArray);
                        buffer = Marshal.AllocCoTaskMem(size);
                        Marshal.StructureToPtr(lpAdapterInfoArray, buffer, false);

                        if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                        {
                            result = ADL.ADL_Adapter_AdapterInfo_Get(buffer, size);
                            if (result == ADL.ADL_OK)
                            {
                                lpAdapterInfoArray = (ADLAdapterInfoArray)System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, lpAdapterInfoArray.GetType());

                                for (int i = 0; i < lpNumAdapters; i++)
                                {
                                    if (result == ADL.ADL_OK)
                                    {
                                        string uniqueDeviceID = lpAdapterInfoArray.ADLAdapterInfo[i].UDID;
                                        // Keeps the text after "DEV_", then cuts it at the next
                                        // "&"; e.g. "PCI_VEN_1234&DEV_ABCD&SUBSYS_..." gives
                                        // "ABCD", parsed below as 0xABCD.
                                        uniqueDeviceID = uniqueDeviceID.Substring(uniqueDeviceID.IndexOf("DEV_") + 4);
                                        uniqueDeviceID = uniqueDeviceID.Substring(0, uniqueDeviceID.IndexOf("&"));

                                        int deviceID;
                                        // Text that is not valid hex is skipped. Several adapters
                                        // with the same device ID add only one entry, because of
                                        // the IndexOf check.
                                        if (Int32.TryParse(uniqueDeviceID, System.Globalization.NumberStyles.HexNumber, null, out deviceID))
                                        {
                                            if (devices.IndexOf(deviceID) == -1)
                                            {
                                                devices.Add(deviceID);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The buffer is freed whether or not AdapterInfo_Get succeeded.
                        if (IntPtr.Zero != buffer)
                        {
                            Marshal.FreeCoTaskMem(buffer);
                        }
                    }
                }

                // Reached only when Create returned ADL_OK, so the session is destroyed only if it
                // was opened.
                if (ADL.ADL_Main_Control_Destroy != null)
                {
                    ADL.ADL_Main_Control_Destroy();
                }
            }

            return devices;
        }
    }
}
