/*
 * Keeps the identifiers in separate ranges, with buttons at 0x100–0x105, tool windows at
 * 0x800–0x804 and the toolbar at 0x1000, so no two share a value.
 */
namespace LorbeVan.CLProfiler
{
    public static class PkgCmdIDList
    {
        /// <summary>
        /// Button values don't follow declaration order; Clear holds the lowest, 0x100.
        /// </summary>
        public const int PlayButtonID = 0x0101;
        public const int APITraceButtonID = 0x104;
        public const int ClearButtonID = 0x0100;
        public const int ImportButtonID = 0x105;
        public const int SettingsButtonID = 0x102;
        public const int HelpButtonID = 0x103;

        public const int SessionExplorerWindowID = 0x800;
        public const int SessionWindowID = 0x801;
        public const int CodeViewerWindowID = 0x802;
        public const int TimelineWindowID = 0x803;
        public const int KernelOccupancyWindowID = 0x804;

        public const int ToolbarID = 0x1000;
    };
}
