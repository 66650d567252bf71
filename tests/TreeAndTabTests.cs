/*
 * Checks how nested element markup loaded through Host is captured as tree views and tab lists,
 * asserting on archetypes, child order and property values. The tree test inspects the flattened
 * items of one folder tree. The tab tests fill the Advanced tab's rectangle into the shared Tabs
 * markup. The last test depends on the order of its Host.Load calls, since a capture may borrow a
 * rectangle from the load just before it.
 */
using System.Drawing;
using System.Linq;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class TreeAndTabTests
    {
        /// <summary>
        /// Hidden sits under a collapsed, unnamed item whose name comes only from its Header text,
        /// and C: holds an expander button; both cases drive the flattening assertions below.
        /// </summary>
        private const string Tree =
            "<Element ControlType='Tree' Name='Folders' BoundingRectangle='0,0,200,300'><SelectionPattern />" +
            "<Element ControlType='TreeItem' Name='C:' BoundingRectangle='0,0,200,60'><ExpandCollapsePattern ExpandCollapseState='Expanded' />" +
            "<Element ControlType='Button' ClassName='ToggleButton' AutomationId='ExpanderButton' BoundingRectangle='0,0,10,10'><TogglePattern /></Element>" +
            "<Element ControlType='TreeItem' Name='a/b' BoundingRectangle='10,20,190,20'><ExpandCollapsePattern ExpandCollapseState='LeafNode' /></Element>" +
            "<Element ControlType='TreeItem' BoundingRectangle='10,40,190,20'><ExpandCollapsePattern ExpandCollapseState='Collapsed' />" +
            "<Element ControlType='Text' AutomationId='Header' Name='Users\\Me' BoundingRectangle='20,40,100,20' />" +
            "<Element ControlType='TreeItem' Name='Hidden' BoundingRectangle='20,60,100,20' /></Element></Element>" +
            "<Element ControlType='TreeItem' Name='D:' BoundingRectangle='0,60,200,20'><ExpandCollapsePattern ExpandCollapseState='Collapsed' /></Element>" +
            "</Element>";

        /// <summary>
        /// {0} is the Advanced tab's bounding rectangle, filled in by string.Format so a test can
        /// give it a real size or zero size.
        /// </summary>
        private const string Tabs =
            "<Element ControlType='Tab' Name='Pages' BoundingRectangle='0,0,400,300'>" +
            "<Element ControlType='TabItem' Name='General' BoundingRectangle='0,0,80,20'><SelectionItemPattern />" +
            "<Element ControlType='Text' Name='General' BoundingRectangle='5,2,70,16' />" +
            "<Element ControlType='Button' ClassName='Button' Name='Apply' BoundingRectangle='10,250,80,24'><InvokePattern /></Element></Element>" +
            "<Element ControlType='TabItem' Name='Advanced' BoundingRectangle='{0}'><SelectionItemPattern IsSelected='true' /></Element>" +
            "</Element>";

        [Fact]
        public void FlattensAndStacksTheTreeItemsWithTheirPaths()
        {
            CaptureElement tree = Host.Find(Host.Load(Tree), "Folders");

            // Four items come out flat from the nesting: C:, a/b, the header-named item and D:;
            // the expander button and Hidden, under a collapsed item, are left out.
            Assert.Equal(new[] { "TreeItem", "TreeItem", "TreeItem", "TreeItem" }, Host.Archetypes(tree));
            CaptureElement[] items = tree.Children.Cast<CaptureElement>().ToArray();
            // Paths join names with '/', so the slash in a/b is escaped as \/ and the backslash in
            // Users\Me is doubled.
            Assert.Equal(new object[] { "C:", "C:/a\\/b", "C:/Users\\\\Me", "D:" }, Host.ChildValues(tree, "Item Path"));
            Assert.Equal("Users\\Me", Host.Value(items[2], "Text"));
            Assert.Empty(items[2].Children);
            // Expected rectangles differ from the markup: C: keeps 20 of its 60 px height, a/b
            // moves from y 20 to 21 and D: from 60 to 63.
            Assert.Equal(new Rectangle(0, 0, 200, 20), Host.Value(items[0], "Screen Relative Rectangle"));
            Assert.Equal(true, Host.Value(items[0], "Has Expansion Box"));
            Assert.Equal(new Rectangle(10, 21, 190, 20), Host.Value(items[1], "Screen Relative Rectangle"));
            Assert.Equal(new Rectangle(0, 63, 200, 20), Host.Value(items[3], "Screen Relative Rectangle"));
            Assert.Equal(4, Host.Value(tree, "Number of Accessible Items"));
            Assert.Equal(false, Host.Value(tree, "Multiple Selections"));
        }

        [Fact]
        public void CapturesATabListWithItsTabsAndMovesWhatLiesOutsideATabUp()
        {
            CaptureElement tabs = Host.Find(Host.Load(string.Format(Tabs, "80,0,90,20")), "Pages");

            Assert.Equal("TabBar", tabs.GetArchetype());
            // The Apply button inside General comes out as a sibling of the tabs, and General's
            // own Text child does not appear.
            Assert.Equal(new[] { "TabItem", "TabItem", "PushButton" }, Host.Archetypes(tabs));
            Assert.Empty(Host.Child(tabs, 0).Children);
            Assert.Equal(1, Host.Value(Host.Child(tabs, 1), "Index"));
            Assert.Equal(1, Host.Value(tabs, "Selected Index"));
            Assert.Equal("Advanced", Host.Value(tabs, "Text"));
            // Union of General 0,0,80,20 and Advanced 80,0,90,20 gives a width of 80 + 90 = 170.
            Assert.Equal(new Rectangle(0, 0, 170, 20), Host.Value(tabs, "Item Area Rectangle"));
        }

        [Fact]
        public void ATabWithNoSizeTakesItsRectangleFromThePreviousCaptureOnly()
        {
            // This first load provides the 80,0,90,20 rectangle that the zero-size tab in the next
            // load picks up.
            Host.Load(string.Format(Tabs, "80,0,90,20"));
            CaptureElement tabs = Host.Find(Host.Load(string.Format(Tabs, "0,0,0,0")), "Pages");
            Assert.Equal(new Rectangle(80, 0, 90, 20), Host.Value(Host.Child(tabs, 1), "Screen Relative Rectangle"));

            Host.Load(string.Empty);
            tabs = Host.Find(Host.Load(string.Format(Tabs, "0,0,0,0")), "Pages");
            // With another load in between, nothing is borrowed and the rectangle stays
            // Rectangle.Empty.
            Assert.Equal(Rectangle.Empty, Host.Value(Host.Child(tabs, 1), "Screen Relative Rectangle"));
        }
    }
}
