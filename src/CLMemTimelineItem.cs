/*
 * Represents a memory-operation bar on the timeline that carries a byte count, and formats that
 * count and a rate derived from it for the hover tooltip. GetToolTipItems first lets the base
 * class add its entries. It then appends a rate computed from the item's start and end times and
 * DataTransferInByte, and a size string produced by the static GetTransferSizeStr.
 */
using AMD.GDTControls.Timeline;
using System;
using System.Text;

namespace LorbeVan.CLProfiler
{
    public class CLMemTimelineItem : CLTimelineItem
    {
        /// <summary>
        /// Byte count of the transfer; it stays 0 unless assigned after construction, and it feeds
        /// both the rate and the size rows of the tooltip.
        /// </summary>
        public ulong DataTransferInByte { get; set; }

        public CLMemTimelineItem(TimelineBranch parent, int seqID, ulong startTime, ulong endTime)
            : base(parent, seqID, startTime, endTime)
        {
            DataTransferInByte = 0;
        }

        /// <summary>
        /// Picks the largest of GB, MB or KB that the size strictly exceeds and divides by it, so
        /// exactly 1024 bytes prints as "1024 Byte". For example, 1536 with "F3" gives 1536 / 1024
        /// = 1.5, which prints as "1.500 KB". The byte case prints the raw integer and ignores
        /// format.
        /// </summary>
        public static string GetTransferSizeStr(ulong transferInByte, string format)
        {
            double value = 0.0;
            StringBuilder stringBuilder = new StringBuilder();
            ulong KBInByte = 1024;
            ulong MBInByte = 1024 * 1024;
            ulong GBInByte = 1024 * 1024 * 1024;
            if (transferInByte > GBInByte)
            {
                value = (double)transferInByte / (double)GBInByte;
                stringBuilder.Append(value.ToString(format));
                stringBuilder.Append(" GB");
            }
            else if (transferInByte > MBInByte)
            {
                value = (double)transferInByte / (double)MBInByte;
                stringBuilder.Append(value.ToString(format));
                stringBuilder.Append(" MB");
            }
            else if (transferInByte > KBInByte)
            {
                value = (double)transferInByte / (double)KBInByte;
                stringBuilder.Append(value.ToString(format));
                stringBuilder.Append(" KB");
            }
            else
            {
                value = transferInByte;
                stringBuilder.Append(transferInByte);
                stringBuilder.Append(" Byte");
            }

            return stringBuilder.ToString();
        }

        public override void GetToolTipItems(AMD.GDTControls.Timeline.TimelineItemToolTip tooltip)
        {
            base.GetToolTipItems(tooltip);
            ulong KBInByte = 1024; ulong MBInByte = 1024 * 1024; ulong GBInByte = 1024 * 1024 * 1024;

            // The factor 0.000000001 treats the timestamps as nanoseconds. For example, 2,097,152
            // bytes over 1,000,000 ns is 0.001 s, or 2,097,152,000 B/s; that exceeds the GB
            // threshold of 1,073,741,824 and shows as "1.953 GB/s".
            ulong duration = EndTime - StartTime;
            double secondTime = (double)duration * 0.000000001;
            double transferRate = (double)DataTransferInByte / secondTime;

            string text = Text.ToLower();
            string strTransferRate = string.Empty;
            // Lowercasing Text makes the match case-insensitive, so image and map operations
            // lasting under 1000 ns show "NA" instead of a rate.
            if ((text.IndexOf("image") >= 0 || text.IndexOf("map") >= 0) && duration < 1000)
            {
                strTransferRate = "NA";
            }
            else if (transferRate > GBInByte)
            {
                transferRate = transferRate / GBInByte;
                strTransferRate = string.Format("{0} GB/s", transferRate.ToString("F3"));
            }
            else if (transferRate > MBInByte)
            {
                transferRate = transferRate / MBInByte;
                strTransferRate = string.Format("{0} MB/s", transferRate.ToString("F3"));
            }
            else if (transferRate > KBInByte)
            {
                transferRate = transferRate / KBInByte;
                strTransferRate = string.Format("{0} KB/s", transferRate.ToString("F3"));
            }
            else
            {
                strTransferRate = string.Format("{0} Byte/s", transferRate.ToString("F3"));
            }
            tooltip.Add("Transfer Rate", strTransferRate);
            tooltip.Add("Transfer Size", GetTransferSizeStr(DataTransferInByte, "F3"));
        }
    }
}
