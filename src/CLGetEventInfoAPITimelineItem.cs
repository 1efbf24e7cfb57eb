#region File Description
/*
* CLGetEventInfoAPITimelineItem.cs
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using AMD.GDTControls.Timeline;
    using AMD.GDTControls.TraceView;

    //! @brief Timeline item for a clGetEventInfo call, which shares the API index of the call before it
    public class CLGetEventInfoAPITimelineItem : APITimelineItem
    {
        //! @brief Constructor
        //!
        //! @param parent A reference to parent branch
        //! @param seqid Sequence ID
        //! @param startTime Start time of the call
        //! @param endTime End time of the call
        public CLGetEventInfoAPITimelineItem(TimelineBranch parent, int seqid, ulong startTime, ulong endTime)
            : base(parent, seqid, startTime, endTime)
        {
        }
    }
}
