/*
 * Checks how scroll bars are captured. A bar on its parent's border is taken into the parent,
 * while any other bar stays standalone. Orientation comes from the bar's shape or, when it has
 * none, from its parts' names. The layout is taken from real parts, from a RangeValuePattern or
 * from a ScrollViewer's ScrollPattern. The expected layouts agree with 17-pixel arrows at each
 * end, a thumb sized by the visible share of the track and placed by the scroll position, and page
 * areas filling the gaps.
 */
using System.Drawing;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class ScrollBarTests
    {
        /// <summary>
        /// Buttons get ClassName RepeatButton and anything else gets Thumb. Parts are told apart by
        /// AutomationId.
        /// </summary>
        private static string Part(string type, string id, string rectangle)
        {
            return "<Element ControlType='" + type + "' ClassName='" + (type == "Button" ? "RepeatButton" : "Thumb") +
                "' AutomationId='" + id + "' BoundingRectangle='" + rectangle + "' />";
        }

        /// <summary>
        /// Where no thumb part exists, LargeChange 10 over the 0 to 100 range sizes the thumb.
        /// </summary>
        private const string Range = "<RangeValuePattern Value='50' Minimum='0' Maximum='100' LargeChange='10' />";

        [Fact]
        public void AParentTakesTheScrollBarOnItsBorderLaidOutFromItsParts()
        {
            CaptureElement root = Host.Load(
                "<Element ControlType='Pane' ClassName='Grid' Name='Content' BoundingRectangle='0,0,200,100'>" +
                "<Element ControlType='ScrollBar' BoundingRectangle='183,0,17,100'>" + Range +
                Part("Button", "SmallDecrease", "183,0,17,17") + Part("Button", "LargeDecrease", "183,17,17,30") +
                Part("Thumb", "Thumb", "183,47,17,10") + Part("Button", "LargeIncrease", "183,57,17,26") +
                Part("Button", "SmallIncrease", "183,83,17,17") + "</Element>" +
                "<Element ControlType='Text' Name='Lines' BoundingRectangle='0,0,180,100' /></Element>");

            // The bar's right edge, 183 + 17 = 200, meets Content's right edge, so Content takes
            // the bar. The bar leaves the children, and the client rectangle loses 17 pixels: 200
            // - 17 = 183.
            CaptureElement content = Host.Find(root, "Content");
            Assert.Equal(new[] { "Label" }, Host.Archetypes(content));
            Assert.Equal(true, Host.Value(content, "Has Vertical Scroll Bar"));
            Assert.Equal(false, Host.Value(content, "Vertical Scroll Bar Standalone"));
            Assert.Equal(new Rectangle(183, 0, 17, 100), Host.Value(content, "Vertical Scroll Bar Rectangle"));
            // With parts present, each rectangle is copied from the part with the matching
            // AutomationId.
            Assert.Equal(new Rectangle(183, 17, 17, 30), Host.Value(content, "Vertical Scroll Page Up Left Rectangle"));
            Assert.Equal(new Rectangle(183, 47, 17, 10), Host.Value(content, "Vertical Scroll Thumb Rectangle"));
            Assert.Equal(new Rectangle(183, 83, 17, 17), Host.Value(content, "Vertical Scroll Bottom Right Arrow Rectangle"));
            Assert.Equal(50, Host.Value(content, "Vertical Scroll Position"));
            Assert.Equal(new Rectangle(0, 0, 183, 100), Host.Value(content, "Screen Relative Client Rectangle"));
        }

        [Fact]
        public void AScrollBarWithoutPartsIsLaidOutFromItsStateAndOneAwayFromTheBorderStays()
        {
            CaptureElement root = Host.Load("<Element ControlType='ScrollBar' BoundingRectangle='0,300,200,17'>" + Range + "</Element>");

            CaptureElement scrollBar = Host.Child(root, 0);
            Assert.Equal("ScrollBar", scrollBar.GetArchetype());
            // The bar at y 300 is not on the 800 by 600 window's border, so the root gets no
            // scroll bar. The ?? false also accepts the property being absent.
            Assert.Equal(false, Host.Value(root, "Has Horizontal Scroll Bar") ?? false);
            Assert.Equal(true, Host.Value(scrollBar, "Has Horizontal Scroll Bar"));
            Assert.Equal(true, Host.Value(scrollBar, "Horizontal Scroll Bar Standalone"));
            // The bar is wider than tall, so it is horizontal. Trace: the track is 200 - 2 * 17 =
            // 166, and the thumb is 166 * 10 / 110, which truncates to 15. Its offset is (166 -
            // 15) * 50 / 100 = 75.5, and adding the 17-pixel arrow gives 92.5, which truncates to
            // 92.
            Assert.Equal(new Rectangle(0, 300, 17, 17), Host.Value(scrollBar, "Horizontal Scroll Top Left Arrow Rectangle"));
            Assert.Equal(new Rectangle(92, 300, 15, 17), Host.Value(scrollBar, "Horizontal Scroll Thumb Rectangle"));

            scrollBar = Host.Child(Host.Load("<Element ControlType='ScrollBar' BoundingRectangle='0,300,200,17'>" +
                "<RangeValuePattern Value='0' Minimum='0' Maximum='0' LargeChange='0' /></Element>"), 0);
            // A zero-width range still gives position and page size 0.
            Assert.Equal(0, Host.Value(scrollBar, "Horizontal Scroll Position"));
            Assert.Equal(0, Host.Value(scrollBar, "Horizontal Scroll Page Size"));
        }

        [Theory]
        [InlineData("HorizontalSmallDecrease", true)]
        [InlineData("SmallDecrease", false)]
        public void AnInvisibleScrollBarTakesItsOrientationFromItsPartsNames(string partId, bool horizontal)
        {
            // A 0 by 0 bar has no shape to judge by. A part named HorizontalSmallDecrease makes it
            // horizontal, while SmallDecrease leaves it vertical.
            CaptureElement root = Host.Load("<Element ControlType='ScrollBar' BoundingRectangle='0,0,0,0'>" + Range +
                Part("Button", partId, "0,0,0,0") + Part("Button", "Other", "0,0,0,0") + "</Element>");

            CaptureElement scrollBar = Host.Child(root, 0);
            Assert.Equal(horizontal, Host.Value(scrollBar, "Has Horizontal Scroll Bar"));
            Assert.Equal(!horizontal, Host.Value(scrollBar, "Has Vertical Scroll Bar"));
        }

        [Fact]
        public void AScrollViewerLaysOutItsScrollBarsFromItsScrollPattern()
        {
            CaptureElement root = Host.Load("<Element ControlType='Pane' ClassName='ScrollViewer' BoundingRectangle='0,0,300,200'>" +
                "<ScrollPattern VerticallyScrollable='true' VerticalScrollPercent='50' VerticalViewSize='25' /></Element>" +
                "<Element ControlType='Pane' ClassName='ScrollViewer' BoundingRectangle='10,320,300,100'>" +
                "<ScrollPattern HorizontallyScrollable='true' HorizontalScrollPercent='100' HorizontalViewSize='50' /></Element>");

            CaptureElement viewer = Host.Child(root, 0);
            // The vertical bar sits at the right edge, x = 300 - 17 = 283. The track is 200 - 34 =
            // 166 and the thumb 166 * 25 / 100 = 41.5, truncated to 41. Its offset is (166 - 41) *
            // 0.5 = 62.5, truncated to 62, so the page-up area is 62 tall from y 17 and the thumb
            // starts at 79.
            Assert.Equal(new Rectangle(283, 0, 17, 200), Host.Value(viewer, "Vertical Scroll Bar Rectangle"));
            Assert.Equal(new Rectangle(283, 17, 17, 62), Host.Value(viewer, "Vertical Scroll Page Up Left Rectangle"));
            Assert.Equal(new Rectangle(283, 79, 17, 41), Host.Value(viewer, "Vertical Scroll Thumb Rectangle"));
            Assert.Equal(false, Host.Value(viewer, "Has Horizontal Scroll Bar"));
            Assert.Equal(new Rectangle(0, 0, 283, 200), Host.Value(viewer, "Screen Relative Client Rectangle"));

            CaptureElement wide = Host.Child(root, 1);
            // The horizontal bar runs along the bottom, at y = 320 + 100 - 17 = 403. The track is
            // 300 - 34 = 266 and the thumb half of it, 133. At 100 percent the offset is 133, so
            // the thumb starts at x = 10 + 17 + 133 = 160. It ends at 293, where the right arrow
            // begins, which leaves the page-down area empty.
            Assert.Equal(new Rectangle(160, 403, 133, 17), Host.Value(wide, "Horizontal Scroll Thumb Rectangle"));
            Assert.Equal(new Rectangle(293, 403, 0, 17), Host.Value(wide, "Horizontal Scroll Page Down Right Rectangle"));
        }
    }
}
