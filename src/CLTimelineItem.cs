#region File Description
/*
* CLTimelineItem.cs
*/
#endregion

namespace LorbeVan.CLProfiler
{
    using System;
    using AMD.GDTControls.Timeline;
    using AMD.GDTControls.TraceView;

    //! @brief OpenCL GPU Timeline Item
    public class CLTimelineItem : AMD.GDTControls.TraceView.APITimelineItem
    {
        //! @brief Constructor for the timeline item
        //!
        //! @param parent A reference to parent branch
        //! @param seqID sequence ID
        //! @param startTime start time of the timeline item
        //! @param endTime end time of the timeline item
        public CLTimelineItem(TimelineBranch parent, int seqID, ulong startTime, ulong endTime) :
            base(parent, seqID, startTime, endTime)
        {
            DeviceType = "Unknown";
            CommandType = "Unknown";
            CPUItem = null;
            SubmitTime = QueuedTime = 0;

        }

        //! @brief Device Type
        public string DeviceType { get; set; }

        //! @brief Command Type
        public string CommandType { get; set; }

        //! @brief Time in nanoseconds when the command is submitted to the device queue
        public UInt64 SubmitTime { get; set; }

        //! @brief Time in nanoseconds when the command is queued
        public UInt64 QueuedTime { get; set; }

        //! @brief Item on the parent trace view
        public TimelineItem CPUItem { get; set; }

        public override void GetToolTipItems(TimelineItemToolTip tooltip)
        {
            tooltip.Add("Name", Text);
            tooltip.Add("Device", DeviceType);
            tooltip.Add("Command Type", CommandType);
            // SubmitTime and QueuedTime are absolute time, and it is quite common that they are not 
            // starting from zero. It's worth to be cautious about this and make it easier to understand.
            double timeInMilliSecond = (QueuedTime - this.ParentControl.StartTime) / 1e6;
            string stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("Queued Time", string.Format("{0} millisecond", stringTime));
            timeInMilliSecond = (SubmitTime - this.ParentControl.StartTime) / 1e6;
            stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("Submit Time", string.Format("{0} millisecond", stringTime));
            timeInMilliSecond = (StartTime - this.ParentControl.StartTime) / 1e6;
            stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("Start Time", string.Format("{0} millisecond", stringTime));
            timeInMilliSecond = (EndTime - this.ParentControl.StartTime) / 1e6;
            stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("End Time", string.Format("{0} millisecond", stringTime));
            string potentialImageData = Text.ToLower();
            ulong timerDifference = EndTime - StartTime;
            string durationString;
            if (potentialImageData.IndexOf("image") >= 0 && timerDifference < 1000UL)
            {
                durationString = "NA";
            }
            else
            {
                durationString = GetDurationString(timerDifference);
            }
            tooltip.Add("Duration", durationString);
            tooltip.Add("clEnqueue API Name", CPUItem.Text);
            timeInMilliSecond = (CPUItem.StartTime - this.ParentControl.StartTime) / 1e6;
            stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("clEnqueue API Start Time", string.Format("{0} millisecond", stringTime));
            timeInMilliSecond = (CPUItem.EndTime - this.ParentControl.StartTime) / 1e6;
            stringTime = timeInMilliSecond.ToString("F3");
            tooltip.Add("clEnqueue API End Time", string.Format("{0} millisecond", stringTime));
            timerDifference = CPUItem.EndTime - CPUItem.StartTime;
            tooltip.Add("clEnqueue API Duration", GetDurationString(timerDifference));
            tooltip.Add("clEnqueue Call Index", APIIndex.ToString());
        }

        public override TimelineItem GetTimelineItemToFocus()
        {
            return CPUItem;
        }
    }
}
