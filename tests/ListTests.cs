/*
 * Checks how combo boxes and a list box are captured and how their Select, Index, Text, SetText
 * and ScrollIntoView commands act. Index or Text names an item, and a following Select in the same
 * configuration applies it, so they go into one Host.Command call as consecutive triples. Results
 * follow Host's passes: -521 then 0 for an applied command, and a single code for a refused one.
 */
using System.Drawing;
using System.Linq;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class ListTests
    {
        /// <summary>
        /// The selected flag is concatenated as True or False.
        /// </summary>
        private static string Item(string name, string rectangle, bool selected)
        {
            return "<Element ControlType='ListItem' Name='" + name + "' BoundingRectangle='" + rectangle + "'>" +
                "<SelectionItemPattern IsSelected='" + selected + "' /></Element>";
        }

        /// <summary>
        /// This is static readonly rather than const because it calls Item. Colour is an expanded,
        /// non-editable combo whose three 20-pixel items lie above it. Size has an Edit child and a
        /// value. Shape has a read-only value and only empty rectangles.
        /// </summary>
        private static readonly string ComboBoxes =
            "<Element ControlType='ComboBox' Name='Colour' BoundingRectangle='100,400,150,24'>" +
            "<ExpandCollapsePattern ExpandCollapseState='Expanded' /><SelectionPattern />" +
            "<ScrollPattern VerticallyScrollable='true' VerticalViewSize='50' />" +
            Item("Red", "100,340,150,20", false) + Item("Green", "100,360,150,20", true) + Item("Blue", "100,380,150,20", false) + "</Element>" +
            "<Element ControlType='ComboBox' Name='Size' BoundingRectangle='300,10,150,24'><ValuePattern Value='Medium' />" +
            "<Element ControlType='Edit' Name='SizeText' BoundingRectangle='302,12,120,20'><ValuePattern Value='Medium' />" +
            "<Element ControlType='Text' Name='Medium' /></Element>" + Item("Small", "0,0,0,0", false) + "</Element>" +
            "<Element ControlType='ComboBox' Name='Shape'><ValuePattern Value='Round' IsReadOnly='true' />" +
            Item("Round", "0,0,0,0", true) + Item("Square", "0,0,0,0", false) + "</Element>";

        /// <summary>
        /// Apple is selected, Banana has no name but a Text child, and Cherry is offscreen. Only
        /// Apple and Cherry carry ScrollItemPattern.
        /// </summary>
        private const string ListBox =
            "<Element ControlType='List' Name='Fruit' BoundingRectangle='10,10,200,100'>" +
            "<SelectionPattern CanSelectMultiple='true' /><ScrollPattern VerticallyScrollable='true' />" +
            "<Element ControlType='ListItem' Name='Apple'><SelectionItemPattern IsSelected='true' /><ScrollItemPattern /></Element>" +
            "<Element ControlType='ListItem'><SelectionItemPattern /><Element ControlType='Text' Name='Banana' /></Element>" +
            "<Element ControlType='ListItem' Name='Cherry' IsOffscreen='true'><SelectionItemPattern /><ScrollItemPattern /></Element>" +
            "</Element>";

        [Fact]
        public void CapturesAnExpandedComboBoxWithItsEstimatedList()
        {
            CaptureElement combo = Host.Find(Host.Load(ComboBoxes), "Colour");

            Assert.Equal("ComboBox", combo.GetArchetype());
            // Colour has no ValuePattern, so its text is the selected item's name, Green.
            Assert.Equal("Green", Host.Value(combo, "Text"));
            Assert.Equal(false, Host.Value(combo, "Editable"));
            Assert.Equal(true, Host.Value(combo, "ListBox Visible"));
            Assert.Equal(new object[] { 0, 1, 2 }, Host.ChildValues(combo, "Index"));
            Assert.Equal(1, Host.Value(combo, "Selected Index"));
            Assert.Equal(3, Host.Value(combo, "Number of Items"));
            // The expected list fits this trace: 3 items of 20 pixels make 60, and
            // VerticalViewSize 50 shows 30 of them. The list ends at the combo's top, 400 - 30 =
            // 370, and is 150 + 17 wide to make room for the scroll bar.
            Assert.Equal(new Rectangle(100, 370, 167, 30), Host.Value(combo, "ListBox Rectangle"));
            // The list's top at y 370 falls inside Green's band from 360 to 380, so the top
            // visible item is index 1.
            Assert.Equal(1, Host.Value(combo, "Top Visible Item Index"));
            // The bar sits just past the combo's 150-pixel width, at 100 + 150 = 250, and spans
            // the list's 30 pixels.
            Assert.Equal(new Rectangle(250, 370, 17, 30), Host.Value(combo, "Vertical Scroll Bar Rectangle"));
        }

        [Fact]
        public void AnEditableComboBoxTakesItsTextFromItsValueAndAdoptsItsEditBox()
        {
            CaptureElement combo = Host.Find(Host.Load(ComboBoxes), "Size");

            Assert.Equal("Medium", Host.Value(combo, "Text"));
            Assert.Equal(true, Host.Value(combo, "Editable"));
            Assert.Equal(new Rectangle(302, 12, 120, 20), Host.Value(combo, "EditBox Rectangle"));
            // The Edit child is absorbed. Its rectangle becomes EditBox Rectangle, and its Text
            // child stays as a Label beside the Small item.
            Assert.Equal(new[] { "Label", "ListBoxItem" }, Host.Archetypes(combo));
            Assert.Equal(new[] { "Select", "Index", "Text", "SetText" }, combo.SupportedControlCommands);
        }

        [Fact]
        public void ComboBoxCommandsSelectByIndexOrSetTheText()
        {
            CaptureElement first = Host.Load(ComboBoxes), root;

            // Index 2 followed by Select in one configuration selects Blue.
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Colour", "Index", 2, "Colour", "Select", null));
            Assert.Equal("Blue", Host.Value(Host.Find(root, "Colour"), "Text"));
            Assert.Equal(2, Host.Value(Host.Find(root, "Colour"), "Selected Index"));

            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Size", "Text", "Large", "Size", "Select", null));
            Assert.Equal("Large", Host.Value(Host.Find(root, "Size"), "Text"));

            // Shape's value is read-only, yet Text naming an item still selects it: Square becomes
            // index 1.
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Shape", "Text", "Square", "Shape", "Select", null));
            Assert.Equal(1, Host.Value(Host.Find(root, "Shape"), "Selected Index"));

            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Size", "SetText", "Huge"));
            Assert.Equal("Huge", Host.Value(Host.Find(root, "Size"), "Text"));
        }

        [Fact]
        public void ComboBoxCommandsFailWithoutSuchAnItemOrAValue()
        {
            CaptureElement first = Host.Load(ComboBoxes), root;

            // Index 3 is past the last of three items, numbered 0 to 2. A Select with neither
            // Index nor Text fails with the same code.
            Assert.Equal(new[] { -325 }, Host.Command(first, out root, "Colour", "Index", 3, "Colour", "Select", null));
            Assert.Equal(new[] { -325 }, Host.Command(first, out root, "Colour", "Select", null));
            // A null SetText value gives the same code as it does on an edit box.
            Assert.Equal(new[] { -338 }, Host.Command(first, out root, "Size", "SetText", null));
        }

        [Fact]
        public void CapturesAListBox()
        {
            CaptureElement list = Host.Find(Host.Load(ListBox), "Fruit");

            Assert.Equal("ListBox", list.GetArchetype());
            Assert.Equal(new object[] { 0, 1, 2 }, Host.ChildValues(list, "Index"));
            // An unnamed item takes its text from its Text child.
            Assert.Equal("Banana", Host.Value(Host.Child(list, 1), "Text"));
            Assert.Equal(3, Host.Value(list, "Number of Items"));
            Assert.Equal(true, Host.Value(list, "Multiple Selections"));
            Assert.Equal(true, Host.Value(list, "Has Vertical Scroll Bar"));
            Assert.Equal(new[] { "Select", "Text", "Index", "ScrollIntoView" }, list.SupportedControlCommands);
        }

        [Fact]
        public void SelectSelectsTheItemsNamedByTextAndIndex()
        {
            CaptureElement root;
            Assert.Equal(new[] { -521, 0 }, Host.Command(Host.Load(ListBox), out root, "Fruit", "Text", "Banana", "Fruit", "Index", 2, "Fruit", "Select", null));

            CaptureElement list = Host.Find(root, "Fruit");
            // Apple was selected before. Select replaces the selection with exactly the named
            // items: Banana by text and Cherry by index 2.
            Assert.Equal(new object[] { false, true, true }, Host.ChildValues(list, "Selected"));
        }

        [Fact]
        public void ScrollIntoViewByIndexOrText()
        {
            CaptureElement first = Host.Load(ListBox), root;

            // Cherry at index 2, which is offscreen, and Apple by name both have
            // ScrollItemPattern.
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Fruit", "ScrollIntoView", 2));
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Fruit", "ScrollIntoView", "Apple"));
        }

        [Fact]
        public void ListCommandsForAnItemThatIsNotThereFail()
        {
            CaptureElement first = Host.Load(ListBox), root;

            Assert.Equal(new[] { ErrorCodes.CAPTURE_ERROR_ARGUMENTS }, Host.Command(first, out root, "Fruit", "ScrollIntoView", "Durian"));
            // Banana exists but lacks ScrollItemPattern. That gives a different code from the
            // unknown name Durian.
            Assert.Equal(new[] { ErrorCodes.CAPTURE_ERROR_UNKNOWN }, Host.Command(first, out root, "Fruit", "ScrollIntoView", 1));
            Assert.Equal(new[] { ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_SELECT_ITEM_IN_LIST },
                Host.Command(first, out root, "Fruit", "Text", "Durian", "Fruit", "Select", null));
        }
    }
}
