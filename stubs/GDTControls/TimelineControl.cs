/*
 * Stand-in, written from the project's callers, for the outside control library that can't be had
 * here: the timeline control (branch tree, blocks, time ruler, zoom, scrolling, hover tooltip).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace AMD.GDTControls.Timeline
{
    /// <summary>
    /// Draws branches as rows (titles in a left column, sub-branches indented) and items as blocks at
    /// their time. Times are absolute nanoseconds; the view shows [rangeStart + viewOffset,
    /// rangeStart + viewOffset + VisibleDuration] across RowWidth pixels.
    /// </summary>
    public class TimelineControl : Control
    {
        private const int RulerHeight = 26;
        private const int IndentWidth = 14;
        private const double MinVisibleDuration = 100.0;
        private const double WheelZoomStep = 1.25;

        private static readonly Dictionary<Type, bool> defaultDrawTypes = new Dictionary<Type, bool>();
        private readonly List<TimelineBranch> branches = new List<TimelineBranch>();
        private readonly List<TimelineBranch> rows = new List<TimelineBranch>();
        private readonly HScrollBar hScroll;
        private readonly VScrollBar vScroll;
        private readonly StringFormat blockFormat;
        private readonly StringFormat titleFormat;
        private bool visualEffects = true;
        private bool pivotMouseTracking;
        private bool layoutDirty = true;
        private bool updatingScrollBars;
        private ulong rangeStart;
        private ulong rangeEnd;
        private bool hasRange;
        private double zoom = 1.0;
        private double viewOffset;
        private double hScrollScale = 1.0;
        private int vOffset;
        private int rowWidth = 1;
        private Point mouse = new Point(-1, -1);
        private Point toolTipAnchor;
        private TimelineItem hoverItem;
        private TimelineItemToolTip hoverToolTip;
        private TimelineItem focusItem;
        private TimelineItem focusPartner;
        private bool dragging;
        private int dragStartX;
        private double dragStartOffset;

        public TimelineControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            DoubleBuffered = true;
            BackColor = System.Drawing.Color.White;
            TitleWidth = 170;
            RowHeight = 22;
            TimelineSectionTopSpace = 3;
            Pen0 = new Pen(System.Drawing.Color.Black);

            blockFormat = new StringFormat(StringFormatFlags.NoWrap);
            blockFormat.LineAlignment = StringAlignment.Center;
            blockFormat.Trimming = StringTrimming.EllipsisCharacter;
            titleFormat = new StringFormat(blockFormat);

            hScroll = new HScrollBar();
            hScroll.ValueChanged += new EventHandler(HScroll_ValueChanged);
            vScroll = new VScrollBar();
            vScroll.Visible = false;
            vScroll.ValueChanged += new EventHandler(VScroll_ValueChanged);
            Controls.Add(hScroll);
            Controls.Add(vScroll);
        }

        /// <summary>Width of the title column on the left.</summary>
        public int TitleWidth { get; set; }

        /// <summary>Height of one branch row.</summary>
        public int RowHeight { get; set; }

        /// <summary>Space between the top of a row and the top of its blocks.</summary>
        public int TimelineSectionTopSpace { get; set; }

        /// <summary>Width of the area right of the title column where the blocks are drawn.</summary>
        public int RowWidth
        {
            get
            {
                EnsureLayout();
                return rowWidth;
            }
        }

        /// <summary>A pen for items to draw with (they set its colour).</summary>
        public Pen Pen0 { get; private set; }

        /// <summary>Shaded (gradient) blocks when true, flat blocks when false.</summary>
        public bool VisualEffects
        {
            get
            {
                return visualEffects;
            }

            set
            {
                visualEffects = value;
                Invalidate();
            }
        }

        /// <summary>When true a vertical line follows the mouse, with its time on the ruler.</summary>
        public bool PivotMouseTracking
        {
            get
            {
                return pivotMouseTracking;
            }

            set
            {
                pivotMouseTracking = value;
                Invalidate();
            }
        }

        /// <summary>The earliest start of the items whose Propagatable is true (0 when there are none).</summary>
        public ulong StartTime
        {
            get
            {
                EnsureLayout();
                return hasRange ? rangeStart : 0;
            }
        }

        private double TotalDuration
        {
            get
            {
                return hasRange ? Math.Max((double)(rangeEnd - rangeStart), MinVisibleDuration) : 1e6;
            }
        }

        private double VisibleDuration
        {
            get
            {
                return TotalDuration / zoom;
            }
        }

        private double MaxZoom
        {
            get
            {
                return Math.Max(1.0, TotalDuration / MinVisibleDuration);
            }
        }

        private int RowsBottom
        {
            get
            {
                return ClientSize.Height - hScroll.Height;
            }
        }

        public void AddBranch(TimelineBranch branch)
        {
            if (branch == null)
            {
                return;
            }

            branch.AttachTo(this);
            branches.Add(branch);
            ContentChanged();
        }

        /// <summary>The first branch whose Text is the name, searching sub-branches depth first.</summary>
        public TimelineBranch GetBranchByName(string name, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (TimelineBranch branch in branches)
            {
                TimelineBranch found = FindBranch(branch, name, comparison);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Zooms and scrolls so that the item fills the view, and highlights it together with the item
        /// it focuses on (GetTimelineItemToFocus), whose row is also scrolled into view.
        /// </summary>
        public void ZoomIn(TimelineItem item)
        {
            if (item == null)
            {
                return;
            }

            TimelineItem focus = item.GetTimelineItemToFocus() ?? item;
            focusItem = item;
            focusPartner = focus != item ? focus : null;

            ExpandTo(focus.Parent);
            ExpandTo(item.Parent);
            EnsureLayout();

            ulong end = Math.Max(item.EndTime, item.StartTime);
            double duration = end - item.StartTime;
            double margin = Math.Max(duration * 0.05, 5);
            zoom = Clamp(TotalDuration / (duration + 2 * margin), 1.0, MaxZoom);
            viewOffset = unchecked((long)(item.StartTime - rangeStart)) - margin;
            ClampView();

            ScrollRowIntoView(focus.Parent);
            ScrollRowIntoView(item.Parent);
            UpdateScrollBars();
            Invalidate();
        }

        /// <summary>The x pixel of an absolute time, relative to the left of the row area (add TitleWidth for client coordinates).</summary>
        public int ToGUIPositionX(ulong time)
        {
            EnsureLayout();
            double relative = unchecked((long)(time - rangeStart));
            double x = (relative - viewOffset) * rowWidth / VisibleDuration;
            return (int)Clamp(Math.Round(x), -1000000, 1000000);
        }

        internal void ContentChanged()
        {
            layoutDirty = true;
            Invalidate();
        }

        internal void ClearBranches()
        {
            branches.Clear();
            rows.Clear();
            hoverItem = null;
            hoverToolTip = null;
            focusItem = null;
            focusPartner = null;
            zoom = 1.0;
            viewOffset = 0;
            vOffset = 0;
            ContentChanged();
        }

        /// <summary>The default drawing of an item: a block on its branch's row, its text clipped to the block.</summary>
        internal void DrawItemBlock(Graphics g, TimelineItem item)
        {
            TimelineBranch parent = item.Parent;
            if (parent != null && parent.Shown)
            {
                int lastPixel = int.MinValue;
                DrawBlock(g, item, parent.Y, false, ref lastPixel);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            EnsureLayout();
            Graphics g = e.Graphics;
            int width = ClientSize.Width;
            int bottom = RowsBottom;
            Rectangle rowArea = new Rectangle(TitleWidth, RulerHeight, rowWidth, Math.Max(0, bottom - RulerHeight));

            g.Clear(BackColor);
            DrawRowBackgrounds(g, rowArea);
            DrawGridLines(g, rowArea);

            Region oldClip = g.Clip;
            g.SetClip(rowArea);
            foreach (TimelineBranch branch in rows)
            {
                if (branch.Y + RowHeight < RulerHeight || branch.Y > bottom)
                {
                    continue;
                }

                int lastPixel = int.MinValue;
                foreach (TimelineItem item in branch.TimelineItems)
                {
                    if (UsesDefaultDraw(item))
                    {
                        DrawBlock(g, item, branch.Y, false, ref lastPixel);
                    }
                    else
                    {
                        item.Draw(g);
                    }
                }

                if (!branch.Expanded)
                {
                    lastPixel = int.MinValue;
                    DrawCollapsedItems(g, branch, branch.Y, ref lastPixel);
                }
            }

            g.Clip = oldClip;
            DrawTitles(g, bottom);
            DrawRuler(g, width);
            DrawPivot(g, rowArea);
            DrawToolTip(g);
            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            layoutDirty = true;
            EnsureLayout();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The wheel goes to the focused control: take the focus when the form has it, but not from a text box.
            Form form = FindForm();
            if (!Focused && form != null && form.ContainsFocus && !(form.ActiveControl is TextBoxBase))
            {
                Focus();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            EnsureLayout();
            TimelineBranch branch = RowAt(e.Y);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (e.X < TitleWidth)
            {
                if (branch != null && branch.SubBranches.Count > 0)
                {
                    branch.Expanded = !branch.Expanded;
                    ContentChanged();
                }

                return;
            }

            TimelineItem item = ItemAt(e.X, e.Y);
            if (item != null)
            {
                focusItem = item;
                focusPartner = null;
                Invalidate();
            }

            dragging = true;
            dragStartX = e.X;
            dragStartOffset = viewOffset;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TimelineItem item = ItemAt(e.X, e.Y);
            if (item != null)
            {
                ZoomIn(item);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mouse = e.Location;
            bool dragMoved = dragging && e.Button == MouseButtons.Left;
            if (dragMoved)
            {
                viewOffset = dragStartOffset - (e.X - dragStartX) * VisibleDuration / rowWidth;
                ClampView();
                UpdateScrollBars();
            }

            bool hoverChanged = SetHoverItem(dragMoved ? null : ItemAt(e.X, e.Y));
            if (dragMoved || hoverChanged || pivotMouseTracking)
            {
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouse = new Point(-1, -1);
            dragging = false;
            SetHoverItem(null);
            Invalidate();
        }

        /// <summary>The wheel zooms around the mouse over the rows, and scrolls vertically over the titles.</summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            EnsureLayout();
            if (e.X < TitleWidth)
            {
                SetVerticalOffset(vOffset - Math.Sign(e.Delta) * 3 * RowHeight);
                return;
            }

            double mouseX = Clamp(e.X - TitleWidth, 0, rowWidth);
            double timeAtMouse = viewOffset + mouseX * VisibleDuration / rowWidth;
            zoom = Clamp(zoom * Math.Pow(WheelZoomStep, e.Delta / 120.0), 1.0, MaxZoom);
            viewOffset = timeAtMouse - mouseX * VisibleDuration / rowWidth;
            ClampView();
            UpdateScrollBars();
            SetHoverItem(ItemAt(e.X, e.Y));
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Pen0.Dispose();
                blockFormat.Dispose();
                titleFormat.Dispose();
            }

            base.Dispose(disposing);
        }

        private static TimelineBranch FindBranch(TimelineBranch branch, string name, StringComparison comparison)
        {
            if (string.Equals(branch.Text, name, comparison))
            {
                return branch;
            }

            foreach (TimelineBranch sub in branch.SubBranches)
            {
                TimelineBranch found = FindBranch(sub, name, comparison);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        private static System.Drawing.Color Blend(System.Drawing.Color color, System.Drawing.Color with, double amount)
        {
            return System.Drawing.Color.FromArgb(
                (int)(color.R + (with.R - color.R) * amount),
                (int)(color.G + (with.G - color.G) * amount),
                (int)(color.B + (with.B - color.B) * amount));
        }

        /// <summary>Recomputes the time range, the visible rows and the scroll bars when something changed.</summary>
        private void EnsureLayout()
        {
            if (!layoutDirty)
            {
                return;
            }

            layoutDirty = false;
            hasRange = false;
            rangeStart = ulong.MaxValue;
            rangeEnd = 0;
            rows.Clear();
            foreach (TimelineBranch branch in branches)
            {
                Collect(branch, 0, true);
            }

            if (!hasRange)
            {
                rangeStart = 0;
                rangeEnd = 0;
            }

            int available = Math.Max(0, RowsBottom - RulerHeight);
            int contentHeight = rows.Count * RowHeight;
            bool needVertical = contentHeight > available;
            rowWidth = Math.Max(1, ClientSize.Width - TitleWidth - (needVertical ? vScroll.Width : 0));
            zoom = Clamp(zoom, 1.0, MaxZoom);
            vOffset = Math.Max(0, Math.Min(vOffset, contentHeight - available));
            ClampView();
            PlaceRows();

            updatingScrollBars = true;
            hScroll.Bounds = new Rectangle(TitleWidth, ClientSize.Height - hScroll.Height, rowWidth, hScroll.Height);
            vScroll.Bounds = new Rectangle(ClientSize.Width - vScroll.Width, RulerHeight, vScroll.Width, available);
            if (vScroll.Visible != needVertical)
            {
                vScroll.Visible = needVertical;
            }

            updatingScrollBars = false;
            UpdateScrollBars();
        }

        private void Collect(TimelineBranch branch, int depth, bool shown)
        {
            branch.Depth = depth;
            branch.Shown = shown;
            if (shown)
            {
                rows.Add(branch);
            }

            foreach (TimelineItem item in branch.TimelineItems)
            {
                if (item.Propagatable)
                {
                    hasRange = true;
                    rangeStart = Math.Min(rangeStart, item.StartTime);
                    rangeEnd = Math.Max(rangeEnd, Math.Max(item.StartTime, item.EndTime));
                }
            }

            foreach (TimelineBranch sub in branch.SubBranches)
            {
                Collect(sub, depth + 1, shown && branch.Expanded);
            }
        }

        private void PlaceRows()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Y = RulerHeight + i * RowHeight - vOffset;
            }
        }

        private void ClampView()
        {
            viewOffset = Clamp(viewOffset, 0, TotalDuration - VisibleDuration);
        }

        private void UpdateScrollBars()
        {
            updatingScrollBars = true;
            double virtualWidth = rowWidth * zoom;
            hScrollScale = Math.Max(1.0, virtualWidth / 1e9);
            int large = Math.Max(1, (int)(rowWidth / hScrollScale));
            int maximum = Math.Max(large - 1, (int)(virtualWidth / hScrollScale) - 1);
            int value = (int)(viewOffset / VisibleDuration * rowWidth / hScrollScale);
            hScroll.Minimum = 0;
            hScroll.Maximum = maximum;
            hScroll.LargeChange = large;
            hScroll.SmallChange = Math.Max(1, large / 10);
            hScroll.Value = Math.Max(0, Math.Min(value, maximum - large + 1));
            hScroll.Enabled = zoom > 1.0;

            int available = Math.Max(1, RowsBottom - RulerHeight);
            int contentHeight = rows.Count * RowHeight;
            vScroll.Minimum = 0;
            vScroll.Maximum = Math.Max(0, contentHeight - 1);
            vScroll.LargeChange = available;
            vScroll.SmallChange = RowHeight;
            vScroll.Value = Math.Max(0, Math.Min(vOffset, Math.Max(0, contentHeight - available)));
            updatingScrollBars = false;
        }

        private void HScroll_ValueChanged(object sender, EventArgs e)
        {
            if (updatingScrollBars)
            {
                return;
            }

            viewOffset = hScroll.Value * hScrollScale * VisibleDuration / rowWidth;
            ClampView();
            Invalidate();
        }

        private void VScroll_ValueChanged(object sender, EventArgs e)
        {
            if (!updatingScrollBars)
            {
                SetVerticalOffset(vScroll.Value);
            }
        }

        private void SetVerticalOffset(int offset)
        {
            int available = Math.Max(0, RowsBottom - RulerHeight);
            vOffset = Math.Max(0, Math.Min(offset, rows.Count * RowHeight - available));
            PlaceRows();
            UpdateScrollBars();
            Invalidate();
        }

        private void ExpandTo(TimelineBranch branch)
        {
            for (TimelineBranch b = branch != null ? branch.Parent : null; b != null; b = b.Parent)
            {
                if (!b.Expanded)
                {
                    b.Expanded = true;
                    layoutDirty = true;
                }
            }
        }

        private void ScrollRowIntoView(TimelineBranch branch)
        {
            int index = branch != null ? rows.IndexOf(branch) : -1;
            if (index < 0)
            {
                return;
            }

            int available = Math.Max(RowHeight, RowsBottom - RulerHeight);
            int top = index * RowHeight;
            if (top < vOffset)
            {
                SetVerticalOffset(top);
            }
            else if (top + RowHeight > vOffset + available)
            {
                SetVerticalOffset(top + RowHeight - available);
            }
        }

        private TimelineBranch RowAt(int y)
        {
            if (y < RulerHeight || y >= RowsBottom)
            {
                return null;
            }

            int index = (y - RulerHeight + vOffset) / RowHeight;
            return index >= 0 && index < rows.Count ? rows[index] : null;
        }

        private TimelineItem ItemAt(int x, int y)
        {
            EnsureLayout();
            TimelineBranch branch = RowAt(y);
            if (branch == null || x < TitleWidth || x >= TitleWidth + rowWidth)
            {
                return null;
            }

            TimelineItem found = HitItem(branch, x);
            if (found == null && !branch.Expanded)
            {
                foreach (TimelineBranch sub in branch.SubBranches)
                {
                    found = HitDescendants(sub, x);
                    if (found != null)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        private TimelineItem HitDescendants(TimelineBranch branch, int x)
        {
            TimelineItem found = HitItem(branch, x);
            for (int i = 0; found == null && i < branch.SubBranches.Count; i++)
            {
                found = HitDescendants(branch.SubBranches[i], x);
            }

            return found;
        }

        private TimelineItem HitItem(TimelineBranch branch, int x)
        {
            for (int i = branch.TimelineItems.Count - 1; i >= 0; i--)
            {
                TimelineItem item = branch.TimelineItems[i];
                if (!item.Propagatable)
                {
                    continue;
                }

                int x1 = TitleWidth + ToGUIPositionX(item.StartTime);
                int x2 = Math.Max(x1 + 1, TitleWidth + ToGUIPositionX(item.EndTime));
                if (x >= x1 - 1 && x <= x2)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>Sets the hovered item and collects its tooltip, anchored at the mouse; true when it changed.</summary>
        private bool SetHoverItem(TimelineItem item)
        {
            if (item == hoverItem)
            {
                return false;
            }

            hoverItem = item;
            hoverToolTip = null;
            toolTipAnchor = mouse;
            if (item != null)
            {
                hoverToolTip = new TimelineItemToolTip();
                item.GetToolTipItems(hoverToolTip);
            }

            return true;
        }

        /// <summary>Whether the item's type keeps the default Draw, so that the control may draw it (and skip it) itself.</summary>
        private static bool UsesDefaultDraw(TimelineItem item)
        {
            Type type = item.GetType();
            bool result;
            if (!defaultDrawTypes.TryGetValue(type, out result))
            {
                MethodInfo draw = type.GetMethod("Draw", new Type[] { typeof(Graphics) });
                result = draw != null && draw.DeclaringType == typeof(TimelineItem);
                defaultDrawTypes[type] = result;
            }

            return result;
        }

        /// <summary>Draws a block; a block one pixel wide on the pixel lastPixel already painted is skipped.</summary>
        private void DrawBlock(Graphics g, TimelineItem item, int rowY, bool faint, ref int lastPixel)
        {
            int left = TitleWidth;
            int right = TitleWidth + rowWidth;
            int x1 = left + ToGUIPositionX(item.StartTime);
            int x2 = Math.Max(x1 + 1, left + ToGUIPositionX(item.EndTime));
            if (x2 < left || x1 > right)
            {
                return;
            }

            bool thin = x2 - x1 <= 1;
            if (thin && x1 == lastPixel && item != focusItem && item != focusPartner)
            {
                return;
            }

            lastPixel = thin ? x1 : int.MinValue;

            x1 = Math.Max(x1, left - 2);
            x2 = Math.Min(x2, right + 2);
            int top = rowY + TimelineSectionTopSpace;
            int height = Math.Max(1, RowHeight - 2 * TimelineSectionTopSpace);
            Rectangle block = new Rectangle(x1, top, Math.Max(1, x2 - x1), height);
            System.Drawing.Color color = faint ? Blend(item.BlockColor, System.Drawing.Color.White, 0.55) : item.BlockColor;

            if (visualEffects && block.Width > 2)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(block,
                    Blend(color, System.Drawing.Color.White, 0.5), Blend(color, System.Drawing.Color.Black, 0.2), LinearGradientMode.Vertical))
                {
                    g.FillRectangle(brush, block);
                }

                using (Pen border = new Pen(Blend(color, System.Drawing.Color.Black, 0.4)))
                {
                    g.DrawRectangle(border, block.X, block.Y, block.Width - 1, block.Height - 1);
                }
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, block);
                }
            }

            if (!faint && (item == focusItem || item == focusPartner))
            {
                using (Pen highlight = new Pen(System.Drawing.Color.Orange, 2))
                {
                    g.DrawRectangle(highlight, block.X - 1, block.Y - 1, block.Width + 1, block.Height + 1);
                }
            }

            if (!faint && block.Width > 12 && !string.IsNullOrEmpty(item.Text))
            {
                int textLeft = Math.Max(block.X, left) + 2;
                int textRight = Math.Min(block.Right, right) - 2;
                if (textRight - textLeft > 8)
                {
                    RectangleF textRect = new RectangleF(textLeft, block.Y, textRight - textLeft, block.Height);
                    using (SolidBrush textBrush = new SolidBrush(item.FontColor))
                    {
                        g.DrawString(item.Text, Font, textBrush, textRect, blockFormat);
                    }
                }
            }
        }

        private void DrawCollapsedItems(Graphics g, TimelineBranch branch, int rowY, ref int lastPixel)
        {
            foreach (TimelineBranch sub in branch.SubBranches)
            {
                foreach (TimelineItem item in sub.TimelineItems)
                {
                    if (item.Propagatable)
                    {
                        DrawBlock(g, item, rowY, true, ref lastPixel);
                    }
                }

                DrawCollapsedItems(g, sub, rowY, ref lastPixel);
            }
        }

        private void DrawRowBackgrounds(Graphics g, Rectangle rowArea)
        {
            using (SolidBrush stripe = new SolidBrush(System.Drawing.Color.FromArgb(244, 246, 250)))
            using (Pen line = new Pen(System.Drawing.Color.FromArgb(225, 228, 235)))
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    int y = rows[i].Y;
                    if (y + RowHeight < RulerHeight || y > rowArea.Bottom)
                    {
                        continue;
                    }

                    if (i % 2 == 1)
                    {
                        g.FillRectangle(stripe, rowArea.X, y, rowArea.Width, RowHeight);
                    }

                    g.DrawLine(line, rowArea.X, y + RowHeight - 1, rowArea.Right, y + RowHeight - 1);
                }
            }
        }

        private void DrawTitles(Graphics g, int bottom)
        {
            Rectangle titleArea = new Rectangle(0, RulerHeight, TitleWidth, Math.Max(0, bottom - RulerHeight));
            using (SolidBrush back = new SolidBrush(System.Drawing.Color.FromArgb(236, 238, 242)))
            {
                g.FillRectangle(back, 0, RulerHeight, TitleWidth, ClientSize.Height - RulerHeight);
            }

            Region oldClip = g.Clip;
            g.SetClip(titleArea);
            using (Font bold = new Font(Font, FontStyle.Bold))
            using (Pen line = new Pen(System.Drawing.Color.FromArgb(215, 218, 225)))
            using (Pen glyph = new Pen(System.Drawing.Color.DimGray))
            using (SolidBrush text = new SolidBrush(ForeColor))
            {
                foreach (TimelineBranch branch in rows)
                {
                    int y = branch.Y;
                    if (y + RowHeight < RulerHeight || y > bottom)
                    {
                        continue;
                    }

                    int x = 4 + branch.Depth * IndentWidth;
                    if (branch.SubBranches.Count > 0)
                    {
                        int boxTop = y + (RowHeight - 9) / 2;
                        g.FillRectangle(Brushes.White, x, boxTop, 8, 8);
                        g.DrawRectangle(glyph, x, boxTop, 8, 8);
                        g.DrawLine(glyph, x + 2, boxTop + 4, x + 6, boxTop + 4);
                        if (!branch.Expanded)
                        {
                            g.DrawLine(glyph, x + 4, boxTop + 2, x + 4, boxTop + 6);
                        }
                    }

                    x += 12;
                    RectangleF textRect = new RectangleF(x, y, Math.Max(1, TitleWidth - x - 4), RowHeight);
                    g.DrawString(branch.Text, branch.Depth == 0 ? bold : Font, text, textRect, titleFormat);
                    g.DrawLine(line, 0, y + RowHeight - 1, TitleWidth, y + RowHeight - 1);
                }
            }

            g.Clip = oldClip;
            g.DrawLine(Pens.Gray, TitleWidth - 1, RulerHeight, TitleWidth - 1, ClientSize.Height);
        }

        private double TickStep(out double unit, out string unitName)
        {
            double raw = VisibleDuration / rowWidth * 100;
            double power = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(raw, 1))));
            double step = raw <= power ? power : (raw <= 2 * power ? 2 * power : (raw <= 5 * power ? 5 * power : 10 * power));
            step = Math.Max(1, step);
            if (step < 1e2)
            {
                unit = 1;
                unitName = "ns";
            }
            else if (step < 1e5)
            {
                unit = 1e3;
                unitName = "\u00b5s";
            }
            else if (step < 1e8)
            {
                unit = 1e6;
                unitName = "ms";
            }
            else
            {
                unit = 1e9;
                unitName = "s";
            }

            return step;
        }

        private string FormatRelativeTime(double relative, double step)
        {
            double unit;
            string unitName;
            TickStep(out unit, out unitName);
            int decimals = (int)Math.Max(0, Math.Ceiling(-Math.Log10(step / unit) - 1e-9));
            return (relative / unit).ToString("F" + decimals) + " " + unitName;
        }

        private void DrawGridLines(Graphics g, Rectangle rowArea)
        {
            double unit;
            string unitName;
            double step = TickStep(out unit, out unitName);
            double first = Math.Ceiling(viewOffset / step) * step;
            using (Pen grid = new Pen(System.Drawing.Color.FromArgb(232, 232, 232)))
            {
                for (double t = first; t <= viewOffset + VisibleDuration; t += step)
                {
                    int x = rowArea.X + (int)Math.Round((t - viewOffset) * rowWidth / VisibleDuration);
                    g.DrawLine(grid, x, rowArea.Y, x, rowArea.Bottom);
                }
            }
        }

        private void DrawRuler(Graphics g, int width)
        {
            Rectangle ruler = new Rectangle(0, 0, width, RulerHeight);
            using (LinearGradientBrush back = new LinearGradientBrush(ruler, System.Drawing.Color.White,
                System.Drawing.Color.FromArgb(218, 222, 230), LinearGradientMode.Vertical))
            {
                g.FillRectangle(back, ruler);
            }

            g.DrawLine(Pens.Gray, 0, RulerHeight - 1, width, RulerHeight - 1);
            g.DrawString(hasRange ? "Time" : "No data", Font, Brushes.DimGray, new RectangleF(4, 0, TitleWidth - 8, RulerHeight), titleFormat);

            double unit;
            string unitName;
            double step = TickStep(out unit, out unitName);
            double minor = step / (Math.Abs(step / Math.Pow(10, Math.Floor(Math.Log10(step))) - 2) < 1e-6 ? 4 : 5);
            Region oldClip = g.Clip;
            g.SetClip(new Rectangle(TitleWidth, 0, rowWidth, RulerHeight));
            double first = Math.Floor(viewOffset / minor) * minor;
            for (double t = first; t <= viewOffset + VisibleDuration + minor; t += minor)
            {
                int x = TitleWidth + (int)Math.Round((t - viewOffset) * rowWidth / VisibleDuration);
                bool major = Math.Abs(t / step - Math.Round(t / step)) < 1e-6;
                g.DrawLine(Pens.DimGray, x, RulerHeight - (major ? 9 : 4), x, RulerHeight - 1);
                if (major && x >= TitleWidth)
                {
                    g.DrawString(FormatRelativeTime(t, step), Font, Brushes.Black, x + 2, 1);
                }
            }

            g.Clip = oldClip;
        }

        private void DrawPivot(Graphics g, Rectangle rowArea)
        {
            if (!pivotMouseTracking || mouse.X < rowArea.X || mouse.X >= rowArea.Right || mouse.Y < 0 || mouse.Y >= rowArea.Bottom)
            {
                return;
            }

            using (Pen pivot = new Pen(System.Drawing.Color.Red))
            {
                g.DrawLine(pivot, mouse.X, 0, mouse.X, rowArea.Bottom);
            }

            double unit;
            string unitName;
            double step = TickStep(out unit, out unitName);
            double time = viewOffset + (mouse.X - rowArea.X) * VisibleDuration / rowWidth;
            string label = FormatRelativeTime(time, step / 100);
            SizeF size = g.MeasureString(label, Font);
            float x = Math.Min(mouse.X + 3, ClientSize.Width - size.Width - 2);
            RectangleF box = new RectangleF(x, 1, size.Width + 2, size.Height);
            g.FillRectangle(Brushes.LightYellow, box);
            g.DrawRectangle(Pens.Red, box.X, box.Y, box.Width, box.Height);
            g.DrawString(label, Font, Brushes.Black, box.X + 1, box.Y);
        }

        private void DrawToolTip(Graphics g)
        {
            if (hoverToolTip == null || hoverToolTip.Lines.Count == 0 || mouse.X < 0 || dragging)
            {
                return;
            }

            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                float nameWidth = 0;
                float valueWidth = 0;
                float lineHeight = Font.GetHeight(g) + 1;
                foreach (KeyValuePair<string, string> line in hoverToolTip.Lines)
                {
                    nameWidth = Math.Max(nameWidth, g.MeasureString(line.Key + ":", bold).Width);
                    valueWidth = Math.Max(valueWidth, g.MeasureString(line.Value, Font).Width);
                }

                float width = nameWidth + valueWidth + 12;
                float height = lineHeight * hoverToolTip.Lines.Count + 8;
                float x = toolTipAnchor.X + 14;
                float y = toolTipAnchor.Y + 18;
                if (x + width > ClientSize.Width)
                {
                    x = Math.Max(0, toolTipAnchor.X - width - 4);
                }

                if (y + height > ClientSize.Height)
                {
                    y = Math.Max(0, toolTipAnchor.Y - height - 4);
                }

                g.FillRectangle(Brushes.LightYellow, x, y, width, height);
                g.DrawRectangle(Pens.DimGray, x, y, width, height);
                float lineY = y + 4;
                foreach (KeyValuePair<string, string> line in hoverToolTip.Lines)
                {
                    g.DrawString(line.Key + ":", bold, Brushes.Black, x + 4, lineY);
                    g.DrawString(line.Value, Font, Brushes.Black, x + 8 + nameWidth, lineY);
                    lineY += lineHeight;
                }
            }
        }
    }
}
