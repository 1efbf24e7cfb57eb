#region File Description
/*
* CLEnqueueAPITimelineItem.cs
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using AMD.GDTControls.Timeline;
    using AMD.GDTControls.TraceView;

    //! @brief Timeline item for Enqueue calls
    public class CLEnqueueAPITimelineItem : APITimelineItem
    {
        //! @brief Constructor
        //!
        //! @param parent A reference to parent branch
        //! @param item The corresponding GPU timeline item
        //! @param seqid Sequence ID
        //! @param startTime Start time of the command
        //! @param endTime End time of the command
        public CLEnqueueAPITimelineItem(TimelineBranch parent, CLTimelineItem item,
            int seqid, ulong startTime, ulong endTime)
            : base(parent, seqid, startTime, endTime)
        {
            GPUItem = item;
        }

        //! @brief Constructor
        //!
        //! @param obj An object of same type
        //! @param item The corresponding GPU timeline item
        public CLEnqueueAPITimelineItem(APITimelineItem obj, CLTimelineItem item)
            : base(obj.Parent, obj.APIIndex, obj.StartTime, obj.EndTime)
        {
            GPUItem = item;
            Text = obj.Text;
            BlockColor = obj.BlockColor;
            FontColor = obj.FontColor;
        }

        public CLTimelineItem GPUItem { get; private set; }
    }
}
