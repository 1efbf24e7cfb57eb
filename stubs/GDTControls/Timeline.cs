/*
 * Stand-in, written from the project's callers, for the outside control library that can't be had
 * here: the timeline model (branches, items, tooltip lines).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;

namespace AMD.GDTControls.Timeline
{
    /// <summary>The name/value lines of an item's hover tooltip.</summary>
    public class TimelineItemToolTip
    {
        internal readonly List<KeyValuePair<string, string>> Lines = new List<KeyValuePair<string, string>>();

        public void Add(string name, string value)
        {
            Lines.Add(new KeyValuePair<string, string>(name ?? string.Empty, value ?? string.Empty));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> line in Lines)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }

                sb.Append(line.Key).Append(": ").Append(line.Value);
            }

            return sb.ToString();
        }
    }

    /// <summary>A row of the timeline, possibly with sub-branches under it.</summary>
    public class TimelineBranch
    {
        private readonly List<TimelineBranch> subBranches = new List<TimelineBranch>();
        private readonly List<TimelineItem> items = new List<TimelineItem>();
        private TimelineControl control;

        /// <summary>Records the control only: the caller adds the branch with AddBranch or AddSubBranch.</summary>
        public TimelineBranch(TimelineControl control)
        {
            this.control = control;
            Text = string.Empty;
            Expanded = true;
            SubBranches = subBranches.AsReadOnly();
            TimelineItems = items.AsReadOnly();
        }

        /// <summary>Records the parent only: the caller adds the branch with AddSubBranch.</summary>
        public TimelineBranch(TimelineBranch parent)
            : this((TimelineControl)null)
        {
            Parent = parent;
        }

        public string Text { get; set; }

        public TimelineBranch Parent { get; private set; }

        public ReadOnlyCollection<TimelineBranch> SubBranches { get; private set; }

        /// <summary>The items in the order they were added.</summary>
        public ReadOnlyCollection<TimelineItem> TimelineItems { get; private set; }

        /// <summary>Top pixel (client coordinates) of the branch's row, set when the control lays out.</summary>
        public int Y { get; internal set; }

        internal bool Expanded { get; set; }

        internal int Depth { get; set; }

        internal bool Shown { get; set; }

        internal TimelineControl ParentControl
        {
            get
            {
                return Parent != null ? Parent.ParentControl : control;
            }
        }

        internal void AttachTo(TimelineControl owner)
        {
            control = owner;
            Parent = null;
        }

        public void AddSubBranch(TimelineBranch branch)
        {
            if (branch == null)
            {
                return;
            }

            branch.Parent = this;
            subBranches.Add(branch);
            Changed();
        }

        public void AddTimelineItem(TimelineItem item)
        {
            if (item == null)
            {
                return;
            }

            item.Parent = this;
            items.Add(item);
            Changed();
        }

        private void Changed()
        {
            TimelineControl owner = ParentControl;
            if (owner != null)
            {
                owner.ContentChanged();
            }
        }
    }

    /// <summary>A block on a branch's row, from StartTime to EndTime (absolute nanoseconds).</summary>
    public class TimelineItem
    {
        /// <summary>Records the parent only: the caller adds the item with AddTimelineItem.</summary>
        public TimelineItem(TimelineBranch parent, ulong startTime, ulong endTime)
        {
            Parent = parent;
            StartTime = startTime;
            EndTime = endTime;
            Text = string.Empty;
            BlockColor = Color.FromArgb(90, 90, 90);
            FontColor = Color.White;
            Propagatable = true;
        }

        public ulong StartTime { get; protected set; }

        public ulong EndTime { get; protected set; }

        public string Text { get; set; }

        public Color BlockColor { get; set; }

        public Color FontColor { get; set; }

        /// <summary>Whether the item's time range counts for the control's range (StartTime).</summary>
        public bool Propagatable { get; set; }

        public TimelineBranch Parent { get; internal set; }

        public TimelineControl ParentControl
        {
            get
            {
                return Parent != null ? Parent.ParentControl : null;
            }
        }

        /// <summary>Draws the item in client coordinates: a block on its branch's row with its text.</summary>
        public virtual void Draw(Graphics g)
        {
            TimelineControl owner = ParentControl;
            if (owner != null)
            {
                owner.DrawItemBlock(g, this);
            }
        }

        public virtual void GetToolTipItems(TimelineItemToolTip tooltip)
        {
            TimelineControl owner = ParentControl;
            ulong origin = owner != null ? owner.StartTime : 0;
            tooltip.Add("Name", Text);
            tooltip.Add("Start Time", FormatMilliseconds(StartTime, origin));
            tooltip.Add("End Time", FormatMilliseconds(EndTime, origin));
            tooltip.Add("Duration", GetDurationString(EndTime >= StartTime ? EndTime - StartTime : 0));
        }

        public virtual TimelineItem GetTimelineItemToFocus()
        {
            return this;
        }

        /// <summary>A duration in nanoseconds, with a unit that suits it.</summary>
        public string GetDurationString(ulong duration)
        {
            if (duration < 1000UL)
            {
                return string.Format("{0} nanosecond", duration);
            }

            if (duration < 1000000UL)
            {
                return string.Format("{0} microsecond", (duration / 1e3).ToString("F3"));
            }

            if (duration < 1000000000UL)
            {
                return string.Format("{0} millisecond", (duration / 1e6).ToString("F3"));
            }

            return string.Format("{0} second", (duration / 1e9).ToString("F3"));
        }

        private static string FormatMilliseconds(ulong time, ulong origin)
        {
            double ms = ((double)time - (double)origin) / 1e6;
            return string.Format("{0} millisecond", ms.ToString("F3"));
        }
    }
}
