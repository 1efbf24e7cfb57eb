/*
 * Stand-in for ATI.ADL, the wrapper of the AMD display-driver library (a device these machines do
 * not have). Only the members ADLUtil calls. No driver library is present here, so every entry
 * point stays null, as the wrapper leaves them when the driver library cannot be loaded; ADLUtil
 * then finds no adapter and CounterManager falls back to its default family.
 */
using System;
using System.Runtime.InteropServices;

namespace ATI.ADL
{
    /// <summary>Allocation callback handed to ADL_Main_Control_Create.</summary>
    public delegate IntPtr ADL_Main_Memory_Alloc(int size);

    public delegate int ADL_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters);
    public delegate int ADL_Main_Control_Destroy();
    public delegate int ADL_Adapter_NumberOfAdapters_Get(ref int numAdapters);
    public delegate int ADL_Adapter_AdapterInfo_Get(IntPtr info, int inputSize);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLAdapterInfo
    {
        int Size;
        public int AdapterIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public string UDID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLAdapterInfoArray
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADL.ADL_MAX_ADAPTERS)]
        public ADLAdapterInfo[] ADLAdapterInfo;
    }

    public static class ADL
    {
        public const int ADL_OK = 0;
        public const int ADL_MAX_PATH = 256;
        public const int ADL_MAX_ADAPTERS = 40;

        /// <summary>No driver library here: the entry points stay null.</summary>
        public static ADL_Main_Control_Create ADL_Main_Control_Create = null;
        public static ADL_Main_Control_Destroy ADL_Main_Control_Destroy = null;
        public static ADL_Adapter_NumberOfAdapters_Get ADL_Adapter_NumberOfAdapters_Get = null;
        public static ADL_Adapter_AdapterInfo_Get ADL_Adapter_AdapterInfo_Get = null;

        public static ADL_Main_Memory_Alloc ADL_Main_Memory_Alloc = Marshal.AllocCoTaskMem;
    }
}
