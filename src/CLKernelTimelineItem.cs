#region File Description
/*
* CLKernelTimelineItem.cs
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using AMD.GDTControls.Timeline;

    //! @brief OpenCL kernel execution item on the timeline
    public class CLKernelTimelineItem : CLTimelineItem
    {
        //! @brief Constructor for the kernel timeline item
        //!
        //! @param parent A reference to parent branch
        //! @param seqID sequence ID
        //! @param startTime start time of the kernel on the device
        //! @param endTime end time of the kernel on the device
        public CLKernelTimelineItem(TimelineBranch parent, int seqID, ulong startTime, ulong endTime) :
            base(parent, seqID, startTime, endTime)
        {
            GlobalWorkSize = string.Empty;
            LocalWorkSize = string.Empty;
            KernelOccupancy = null;
        }

        //! @brief Global work size of the dispatch
        public string GlobalWorkSize { get; set; }

        //! @brief Local work size of the dispatch
        public string LocalWorkSize { get; set; }

        //! @brief Occupancy of the kernel, null when none was recorded
        public OccupancyInfo KernelOccupancy { get; set; }

        public override void GetToolTipItems(TimelineItemToolTip tooltip)
        {
            base.GetToolTipItems(tooltip);
            tooltip.Add("Global Work Size", GlobalWorkSize);
            tooltip.Add("Local Work Size", LocalWorkSize);
        }
    }
}
