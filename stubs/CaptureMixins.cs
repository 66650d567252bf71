/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): the scroll bar and title
 * bar descriptions that a capture element carries. Only what the module calls.
 */
using System;
using System.Drawing;

namespace Capture.DNET2
{
    public class ScrollBarMixin
    {
        public enum Orientation
        {
            Vertical,
            Horizontal,
        }

        private readonly Orientation orientation;

        public ScrollBarMixin(Orientation orientation, bool isStandaloneControl)
        {
            this.orientation = orientation;
            IsStandaloneControl = isStandaloneControl;
        }

        public bool IsHorizontal
        {
            get { return orientation == Orientation.Horizontal; }
        }

        public bool IsStandaloneControl { get; set; }

        public Rectangle ScrollBarRectangle { get; set; }
        public bool ScrollBarVisible { get; set; }
        public bool ScrollBarEnabled { get; set; }
        public int ScrollPos { get; set; }
        public int ScrollTrackPos { get; set; }
        public int MinScrollPos { get; set; }
        public int MaxScrollPos { get; set; }
        public int PageSize { get; set; }

        public Rectangle TopLeftArrowRectangle { get; set; }
        public bool TopLeftArrowVisible { get; set; }
        public bool TopLeftArrowEnabled { get; set; }
        public Rectangle BottomRightArrowRectangle { get; set; }
        public bool BottomRightArrowVisible { get; set; }
        public bool BottomRightArrowEnabled { get; set; }
        public Rectangle PageUpLeftRegionRectangle { get; set; }
        public bool PageUpLeftRegionVisible { get; set; }
        public bool PageUpLeftRegionEnabled { get; set; }
        public Rectangle ThumbRectangle { get; set; }
        public bool ThumbVisible { get; set; }
        public bool ThumbEnabled { get; set; }
        public Rectangle PageDownRightRegionRectangle { get; set; }
        public bool PageDownRightRegionVisible { get; set; }
        public bool PageDownRightRegionEnabled { get; set; }

        /// <summary>
        /// Lays out a scroll bar from its state: an arrow of the system size at each end, and
        /// between them a thumb as long as the page's share of range plus page, placed by the
        /// position, with the page regions on either side of it.
        /// </summary>
        public void SetPropertiesFromState(bool visible, bool enabled, Rectangle rectangle,
            int minScrollPos, int maxScrollPos, int pageSize, int scrollPos, int range)
        {
            ScrollBarRectangle = rectangle;
            ScrollBarVisible = visible;
            ScrollBarEnabled = enabled;
            MinScrollPos = minScrollPos;
            MaxScrollPos = maxScrollPos;
            PageSize = pageSize;
            ScrollPos = scrollPos;
            ScrollTrackPos = scrollPos;

            int length = IsHorizontal ? rectangle.Width : rectangle.Height;
            int arrow = Math.Min(IsHorizontal ? NativeUtils.GetSystemHorizontalScrollBarArrowWidth() : NativeUtils.GetSystemVerticalScrollBarArrowHeight(), length / 2);
            int track = length - 2 * arrow;
            int thumb = range + pageSize > 0 ? track * pageSize / (range + pageSize) : track;
            int thumbStart = range > 0 ? (track - thumb) * (scrollPos - minScrollPos) / range : 0;

            TopLeftArrowRectangle = Part(rectangle, 0, arrow);
            PageUpLeftRegionRectangle = Part(rectangle, arrow, thumbStart);
            ThumbRectangle = Part(rectangle, arrow + thumbStart, thumb);
            PageDownRightRegionRectangle = Part(rectangle, arrow + thumbStart + thumb, track - thumbStart - thumb);
            BottomRightArrowRectangle = Part(rectangle, length - arrow, arrow);

            TopLeftArrowVisible = BottomRightArrowVisible = visible && arrow > 0;
            ThumbVisible = visible && thumb > 0;
            PageUpLeftRegionVisible = visible && thumbStart > 0;
            PageDownRightRegionVisible = visible && PageDownRightRegionRectangle.Width > 0 && PageDownRightRegionRectangle.Height > 0;
            TopLeftArrowEnabled = BottomRightArrowEnabled = ThumbEnabled = PageUpLeftRegionEnabled = PageDownRightRegionEnabled = enabled;
        }

        private Rectangle Part(Rectangle rectangle, int offset, int length)
        {
            return IsHorizontal
                ? new Rectangle(rectangle.Left + offset, rectangle.Top, length, rectangle.Height)
                : new Rectangle(rectangle.Left, rectangle.Top + offset, rectangle.Width, length);
        }
    }

    public class TitleBarMixin
    {
        public bool TitleBarVisible { get; set; }
        public Rectangle TitleBarRectangle { get; set; }
        public bool HasMinimizeButton { get; set; }
        public bool MinimizeButtonEnabled { get; set; }
        public Rectangle MinimizeButtonRectangle { get; set; }
        public bool HasMaximizeRestoreButton { get; set; }
        public bool MaximizeRestoreButtonEnabled { get; set; }
        public Rectangle MaximizeRestoreButtonRectangle { get; set; }
        public bool HasHelpButton { get; set; }
        public bool HelpButtonEnabled { get; set; }
        public Rectangle HelpButtonRectangle { get; set; }
        public bool HasCloseButton { get; set; }
        public bool CloseButtonEnabled { get; set; }
        public Rectangle CloseButtonRectangle { get; set; }
    }
}
