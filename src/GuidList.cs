#region File Description
/*
* Provides a single location to find GUIDs that are needed for various reasons.
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using System;

    //! @brief Static holder for the GUIDs used in the project
    public static class GuidList
    {
        //! @brief the GUID that holds this project together
        public const string GuidCLProfilerPkgString = "8f386c9b-57e6-492f-8738-d7179f53b15c";

        //! @brief the GUId that describes the menu command set
        public const string GuidCLProfilerCmdSetString = "ceb679ab-9c74-4c40-82ee-fd2b7686c486";

        //! @brief tool windows are persistent through their GUID
        public const string GuidToolWindowPersistanceString = "cf6fa0dc-b7cf-441f-a3e8-19812763ee6c";

        //! @brief session window GUID
        public const string GuidSessionWindowString = "2CC9A506-A0E1-48c0-A5BF-8B625D323C0F";

        //! @brief timeline window GUID
        public const string GuidTimelineWindowString = "F8F5813C-97AE-49cf-8A7A-2CC6BE5A3DB5";

        //! @brief session explorer window GUID
        public const string GuidSessionExplorerWindowString = "cf6fa0dc-b7cf-441f-a3e8-19812763ee6c";

        //! @brief code viewer window GUID
        public const string GuidCodeViewerWindowString = "1EEC0756-93DB-4641-A2E0-EE299D448AB5";

        //! @brief Kernel Occupancy window GUID
        public const string GuidKernelOccupancyWindowString = "876B9FA8-6C67-472f-89C8-BF3D48ECB9FB";

        //! @brief used to wrap the GUID as a System.GUID, so we can use it elsewhere in the code
        public static readonly Guid GuidCLProfilerCmdSet = new Guid(GuidCLProfilerCmdSetString);
    }
}
