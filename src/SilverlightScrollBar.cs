using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Automation;
using Capture.DNET2;

/// <summary>
/// Represents an instance of Silverlight ScrollBar that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight ScrollBar elements
    /// </summary>
    internal class SilverlightScrollBar
    : SilverlightRangeBase
    {
        #region Properties/Locals

        /// <summary>
        /// Layout of ScrollBar
        /// </summary>
        private Capture.DNET2.ScrollBarMixin.Orientation orientation;

        #endregion

        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightScrollBar (SilverlightElementInfo elementInfo)
            : base (elementInfo, "ScrollBar", false)
        {
        }

        /// <summary>
        /// Determines if this Silverlight ScrollBar instance is a vertical ScrollBar
        /// </summary>
        public bool IsVertical
        {
            get
            {
                return this.orientation == ScrollBarMixin.Orientation.Vertical;
            }
        }

        /// <summary>
        /// Captures if a rectangle touches the Silverlight Scollbar
        /// </summary>
        /// <param name="rectangle">
        /// A rectangle that describes a captured silverlight element
        /// </param>
        /// <returns>
        /// True if the rectangle touches the scrollbar
        /// </returns>
        public bool TouchesBorder (Rectangle rectangle)
        {
            // Should never happen logic, but as we are trying to make this alogirth very
            // accurate in vertical vs horizontal just trying to limit error cases like
            // a rectangle of Width 0 height 0.
            bool result = false;
            if (rectangle.Width > 0 && rectangle.Height > 0)
            {
                if (IsVertical)
                {
                    // veritical scroll bars anything with a left position in scroll bar left
                    // plus 10 and scroll bar right 10 is considered in this scroll bar when we
                    // compare left and right separately

                    result = (rectangle.Right > this.VerticalScrollBar.ScrollBarRectangle.Right - 10 &&
                            rectangle.Right < this.VerticalScrollBar.ScrollBarRectangle.Right + 10) ||
                            (rectangle.Left < this.VerticalScrollBar.ScrollBarRectangle.Left + 10 &&
                            rectangle.Left > this.VerticalScrollBar.ScrollBarRectangle.Left - 10);
                }
                else
                {
                    // for horizontal scroll bars anything with a top position between scroll
                    // bar top + 10 and scroll bar bottom + 10 is in this scroll bar when we
                    // compare top and bottom separately
                    result = (rectangle.Bottom > this.HorizontalScrollBar.ScrollBarRectangle.Bottom - 10 &&
                            rectangle.Bottom < this.HorizontalScrollBar.ScrollBarRectangle.Bottom + 10) ||
                            (rectangle.Top < this.HorizontalScrollBar.ScrollBarRectangle.Top + 10 &&
                            rectangle.Top > this.HorizontalScrollBar.ScrollBarRectangle.Top - 10);
                }
            }

            return result;
        }

        /// <summary>
        /// This is the last step taken during capture will potentially use logic gathered from other 
        /// child controls or itself to alter how the control is captured.
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        protected override int DoPostCollectFiltering (IntPtr captureConfigHandle)
        {
            int result = base.DoPostCollectFiltering (captureConfigHandle);
            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                List<SilverlightElement> childParts = new List<SilverlightElement> (
                    AdoptGrandChildrenOfAllChildrenByType (
                        typeof (SilverlightRepeatButton),
                        typeof (SilverlightThumb))
                    );

                orientation = ScrollBarMixin.Orientation.Vertical;

                bool visible = IsVisible &&
                    this.ScreenRelativeRectangle.Width > 0 &&
                    this.ScreenRelativeRectangle.Height > 0;

                if (visible)
                {
                    // If the height is greater then the scollbar is veritical in orientation
                    // note horizontal bars typically .Width > .Height
                    if (this.ScreenRelativeRectangle.Width > this.ScreenRelativeRectangle.Height)
                        this.orientation = ScrollBarMixin.Orientation.Horizontal;
                }
                else
                {
                    // Without a visible area a part named horizontal marks a horizontal bar
                    bool usingAutomationId = childParts.FindIndex (se =>
                    {
                        return se.AutomationId.IndexOf ("horizontal", StringComparison.OrdinalIgnoreCase) != -1;
                    }) != -1;

                    if (usingAutomationId)
                        this.orientation = ScrollBarMixin.Orientation.Horizontal;
                }

                ScrollBarMixin sbMixin = new ScrollBarMixin (this.orientation, true);

                if (visible)
                {
                    int currentPosition = 0;
                    int maxRange = 0;
                    int minRange = 0;
                    int pageSize = 0;
                    if (this.maxValue > 0 && this.maxValue <= 1.0f && this.minValue >= -double.Epsilon)
                    {
                        minRange = 0;
                        maxRange = 100;
                        currentPosition = (int)((this.currentValue / this.maxValue) * 100.0f);
                        pageSize = (int)((this.largeChange / this.maxValue) * 100.0f);
                    }
                    else
                    {
                        currentPosition = (int)this.currentValue;
                        maxRange = (int)this.maxValue;
                        minRange = (int)this.minValue;
                        pageSize = (int)this.largeChange;
                    }

                    // This volume level silverlight pane is missing (expected) up arrow
                    if (childParts.Count < 2)
                    {
                        sbMixin.SetPropertiesFromState (
                                visible,
                                this.IsEnabled,
                                this.ScreenRelativeRectangle,
                                minRange,
                                maxRange,
                                pageSize,
                                currentPosition,
                                maxRange - minRange
                            );
                    }
                    else
                    {
                        SilverlightElement topLeftArrow = childParts [0];
                        childParts.RemoveAt (0);

                        SilverlightElement bottomRightArrow = childParts [childParts.Count - 1];
                        childParts.RemoveAt (childParts.Count - 1);

                        SilverlightElement thumb = null;
                        int thumbIndex = childParts.FindIndex (se => { return se is SilverlightThumb; });
                        if (thumbIndex != -1)
                        {
                            thumb = childParts [thumbIndex];
                            childParts.RemoveAt (thumbIndex);
                        }

                        SilverlightElement pgUpLeft = null;
                        if (childParts.Count > 0)
                        {
                            pgUpLeft = childParts [0];
                            childParts.RemoveAt (0);
                        }

                        SilverlightElement pgDownRight = null;
                        if (childParts.Count > 0)
                        {
                            pgDownRight = childParts [0];
                            childParts.RemoveAt (0);
                        }

                        // miniumum set pf mixin propertues.
                        sbMixin.ScrollBarRectangle = this.ScreenRelativeRectangle;
                        sbMixin.ScrollBarVisible = visible;
                        sbMixin.ScrollBarEnabled = this.IsEnabled;
                        sbMixin.ScrollPos = currentPosition;
                        sbMixin.ScrollTrackPos = currentPosition;
                        sbMixin.MinScrollPos = minRange;
                        sbMixin.MaxScrollPos = maxRange;
                        sbMixin.PageSize = pageSize;

                        sbMixin.TopLeftArrowRectangle = topLeftArrow.ScreenRelativeRectangle;
                        sbMixin.TopLeftArrowVisible = topLeftArrow.IsVisible &&
                            topLeftArrow.ScreenRelativeRectangle.Width > 0 &&
                            topLeftArrow.ScreenRelativeRectangle.Height > 0;
                        sbMixin.TopLeftArrowEnabled = topLeftArrow.IsEnabled;

                        sbMixin.BottomRightArrowRectangle = bottomRightArrow.ScreenRelativeRectangle;
                        sbMixin.BottomRightArrowVisible = bottomRightArrow.IsVisible &&
                            bottomRightArrow.ScreenRelativeRectangle.Width > 0 &&
                            bottomRightArrow.ScreenRelativeRectangle.Height > 0;
                        sbMixin.BottomRightArrowEnabled = bottomRightArrow.IsEnabled;

                        if (thumb != null)
                        {
                            sbMixin.ThumbRectangle = thumb.ScreenRelativeRectangle;
                            sbMixin.ThumbVisible = thumb.IsVisible &&
                                thumb.ScreenRelativeRectangle.Width > 0 &&
                                thumb.ScreenRelativeRectangle.Height > 0;
                            sbMixin.ThumbEnabled = thumb.IsEnabled;
                        }
                        else
                        {
                            sbMixin.ThumbRectangle = Rectangle.Empty;
                            sbMixin.ThumbVisible = false;
                            sbMixin.ThumbEnabled = false;
                        }

                        if (pgUpLeft != null)
                        {
                            sbMixin.PageUpLeftRegionRectangle = pgUpLeft.ScreenRelativeRectangle;
                            sbMixin.PageUpLeftRegionVisible = pgUpLeft.IsVisible &&
                                pgUpLeft.ScreenRelativeRectangle.Width > 0 &&
                                pgUpLeft.ScreenRelativeRectangle.Height > 0;
                            sbMixin.PageUpLeftRegionEnabled = pgUpLeft.IsEnabled;
                        }
                        else
                        {
                            sbMixin.PageUpLeftRegionRectangle = Rectangle.Empty;
                            sbMixin.PageUpLeftRegionVisible = false;
                            sbMixin.PageUpLeftRegionEnabled = false;
                        }

                        if (pgDownRight != null)
                        {
                            sbMixin.PageDownRightRegionRectangle = pgDownRight.ScreenRelativeRectangle;
                            sbMixin.PageDownRightRegionVisible = pgDownRight.IsVisible &&
                                pgDownRight.ScreenRelativeRectangle.Width > 0 &&
                                pgDownRight.ScreenRelativeRectangle.Height > 0;
                            sbMixin.PageDownRightRegionEnabled = pgDownRight.IsEnabled;
                        }
                        else
                        {
                            sbMixin.PageDownRightRegionRectangle = Rectangle.Empty;
                            sbMixin.PageDownRightRegionVisible = false;
                            sbMixin.PageDownRightRegionEnabled = false;
                        }
                    }
                }

                if (sbMixin.IsHorizontal)
                    this.HorizontalScrollBar = sbMixin;
                else
                    this.VerticalScrollBar = sbMixin;

                AddUpdateScrollBarProperties ();
            }

            return result;
        }
    }
}
