/*
 * Tests data-grid capture against one fixed Orders grid: column headers, three plain rows, and a
 * Stationery group that holds its own row. Cells carry a GridItemPattern row and column and a
 * SelectionItemPattern state. Tests check the archetypes and indexes given to headers, rows and
 * cells, and how a group becomes a row holding a nested grid. They also check how chains of
 * RowIndex, ColumnIndex, Header and GridIndex commands resolve to one item, which Find then marks
 * as Requested with the Find value recorded. ScrollIntoView and DeselectAll are checked through
 * the returned codes and the values captured afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class DataGridTests
    {
        /// <summary>
        /// Each cell is 100 wide and 20 high at left, top. Selected is written through bool's
        /// string form, as True or False.
        /// </summary>
        private static string Cell(string name, int row, int column, int left, int top, bool selected = false)
        {
            return "<Element ControlType='Custom' ClassName='DataGridCell' Name='" + name + "' BoundingRectangle='" + left + "," + top + ",100,20'>" +
                "<GridItemPattern Row='" + row + "' Column='" + column + "' /><SelectionItemPattern IsSelected='" + selected + "' /></Element>";
        }

        /// <summary>
        /// Rows are 383 wide, narrower than the 400-wide grid, and carry selection and scroll-item
        /// patterns ahead of their content.
        /// </summary>
        private static string Row(string name, int top, string content, bool selected = false)
        {
            return "<Element ControlType='DataItem' ClassName='DataGridRow' Name='" + name + "' BoundingRectangle='0," + top + ",383,20'>" +
                "<SelectionItemPattern IsSelected='" + selected + "' /><SelectionPattern /><ScrollItemPattern />" + content + "</Element>";
        }

        /// <summary>
        /// Row1 has a left header named first. Row2 and its cell '5' are selected. The Stationery
        /// group sits at top 60 with an expander toggle and one grouped row. Row3, at top 300, lies
        /// below the grid's 200-pixel height, and its first cell is unnamed, with a Text child
        /// named Tape.
        /// </summary>
        private static readonly string Grid =
            "<Element ControlType='DataGrid' Name='Orders' BoundingRectangle='0,0,400,200'>" +
            "<TablePattern /><SelectionPattern /><ScrollPattern VerticallyScrollable='true' VerticalViewSize='50' />" +
            "<Element ControlType='Header' ClassName='DataGridColumnHeadersPresenter'>" +
            "<Element ControlType='HeaderItem' Name='Item' BoundingRectangle='10,0,100,20' />" +
            "<Element ControlType='HeaderItem' Name='Qty' BoundingRectangle='110,0,100,20' /></Element>" +
            "<Element ControlType='Custom' AutomationId='RowsPresenter'>" +
            Row("Row1", 20, "<Element ControlType='HeaderItem' Name='first' BoundingRectangle='0,20,10,20' />" + Cell("Pen", 0, 0, 10, 20) + Cell("2", 0, 1, 110, 20)) +
            Row("Row2", 40, Cell("Ink", 1, 0, 10, 40) + Cell("5", 1, 1, 110, 40, true), true) +
            "<Element ControlType='Group' Name='Stationery' BoundingRectangle='0,60,383,40'><GridPattern />" +
            "<Element ControlType='Button' ClassName='ToggleButton' AutomationId='ExpanderButton' BoundingRectangle='0,60,10,10'><TogglePattern /></Element>" +
            Row("Grouped", 80, Cell("Clip", 0, 0, 10, 80)) + "</Element>" +
            Row("Row3", 300, Cell("", 2, 0, 10, 300).Replace("</Element>", "<Element ControlType='Text' Name='Tape' /></Element>") + Cell("1", 2, 1, 110, 300)) +
            "</Element></Element>";

        [Fact]
        public void CapturesTheGridWithItsHeadersRowsAndCells()
        {
            CaptureElement grid = Host.Find(Host.Load(Grid), "Orders");

            Assert.Equal("Grid", grid.GetArchetype());
            Assert.Equal(new[] { "GridHeaderItem", "GridHeaderItem", "GridRow", "GridRow", "GridRow", "GridRow" }, Host.Archetypes(grid));
            // Column Index belongs only to header items and Row Index only to rows. The group is
            // row 2 and Row3 is row 3, even though Row3's cells say row 2 in their
            // GridItemPattern.
            Assert.Equal(new object[] { 0, 1, null, null, null, null }, Host.ChildValues(grid, "Column Index"));
            Assert.Equal(new object[] { null, null, 0, 1, 2, 3 }, Host.ChildValues(grid, "Row Index"));
            CaptureElement row1 = Host.Find(grid, "Row1");
            Assert.Equal(new[] { "GridLeftHeaderItem", "GridCell", "GridCell" }, Host.Archetypes(row1));
            // The left header takes its row's index.
            Assert.Equal(0, Host.Value(Host.Child(row1, 0), "Row Index"));
            CaptureElement quantity = Host.Child(row1, 2);
            Assert.Equal(0, Host.Value(quantity, "Row Index"));
            Assert.Equal(1, Host.Value(quantity, "Column Index"));
            // Column 1's header, Qty, gives the cell's Column Header Text.
            Assert.Equal("Qty", Host.Value(quantity, "Column Header Text"));
            // Is Showing is true for the cell at 110,20, which lies inside the grid's 0,0,400,200
            // bounds, and false for Row3's cell at top 300.
            Assert.Equal(true, Host.Value(quantity, "Is Showing"));
            CaptureElement unnamed = Host.Child(Host.Find(grid, "Row3"), 0);
            // The unnamed cell takes its text from its Text child, which is then absorbed.
            Assert.Equal("Tape", Host.Value(unnamed, "Text"));
            Assert.Empty(unnamed.Children);
            Assert.Equal(false, Host.Value(unnamed, "Is Showing"));
            Assert.Equal(grid.ControlID, Host.Value(quantity, "Top Most Grid"));
            // The grid's Text, Current Row and Current Column follow the selected cell '5' at row
            // 1, column 1. Number of Rows counts all four rows, the group included.
            Assert.Equal("5", Host.Value(grid, "Text"));
            Assert.Equal(1, Host.Value(grid, "Current Row"));
            Assert.Equal(1, Host.Value(grid, "Current Column"));
            Assert.Equal(4, Host.Value(grid, "Number of Rows"));
            Assert.Equal(2, Host.Value(grid, "Number of Columns"));
        }

        [Fact]
        public void AGroupIsARowHoldingANestedGridOfItsRows()
        {
            CaptureElement group = Host.Find(Host.Load(Grid), "Stationery");

            Assert.Equal("GridRow", group.GetArchetype());
            // The group is the third row, index 2, and its only child is a nested grid numbered 0.
            Assert.Equal(2, Host.Value(group, "Index"));
            Assert.Equal(new[] { "Grid" }, Host.Archetypes(group));
            CaptureElement nested = Host.Child(group, 0);
            Assert.Equal(0, Host.Value(nested, "Grid Index"));
            Assert.Equal(true, Host.Value(nested, "Is Nested Grid"));
            Assert.Equal(1, Host.Value(nested, "Number of Rows"));
            // Inside the nested grid the expander toggle is a CheckButton, and row numbering
            // starts again, so Clip is row 0.
            Assert.Equal(new[] { "CheckButton", "GridRow" }, Host.Archetypes(nested));
            Assert.Equal(0, Host.Value(Host.Find(nested, "Clip"), "Row Index"));
        }

        /// <summary>
        /// Each case names the item expected to be found and the command name and value pairs that
        /// lead to it. Indexes may be numbers or header or row-header text. A null Header value
        /// picks the row's left header, and GridIndex steps into the group's nested grid before the
        /// inner RowIndex and ColumnIndex.
        /// </summary>
        public static readonly object[][] Requests =
        {
            new object[] { "5", new object[] { "RowIndex", 1, "ColumnIndex", 1 } },
            new object[] { "Pen", new object[] { "RowIndex", 0, "ColumnIndex", "Item" } },
            new object[] { "Qty", new object[] { "ColumnIndex", "Qty" } },
            new object[] { "first", new object[] { "RowIndex", 0, "Header", null } },
            new object[] { "Row1", new object[] { "RowIndex", "first" } },
            new object[] { "Clip", new object[] { "RowIndex", 2, "GridIndex", 0, "RowIndex", 0, "ColumnIndex", 0 } },
        };

        [Theory]
        [MemberData(nameof(Requests))]
        public void FindMarksTheItemThatTheCommandsResolve(string name, object[] resolution)
        {
            CaptureElement first = Host.Load(Grid), root;
            List<object> commands = new List<object>();
            // The pairs are flattened into element, name and value triples for Host.Command, all
            // aimed at the Orders grid, with Find appended last.
            for (int i = 0; i < resolution.Length; i += 2)
            {
                commands.AddRange(new[] { "Orders", resolution[i], resolution[i + 1] });
            }
            commands.AddRange(new object[] { "Orders", "Find", "request" });

            // The whole chain is expected to succeed with a single 0.
            Assert.Equal(new[] { 0 }, Host.Command(first, out root, commands.ToArray()));
            // Exactly one element in the new capture must be marked Requested, or Single throws.
            CaptureElement found = Host.All(root).Single(e => Host.Value(e, "Requested") is true);
            Assert.Equal(name, Host.Value(found, "UIA Name"));
            Assert.Equal(new[] { "request" }, (IEnumerable<string>)Host.Value(found, "Find Result"));
        }

        [Fact]
        public void ScrollIntoViewScrollsAndBecomesFind()
        {
            CaptureElement first = Host.Load(Grid), root;
            CaptureConfiguration configuration = new CaptureConfiguration();
            string grid = Host.Find(first, "Orders").ControlID;
            // ScrollIntoView follows RowIndex 3, which targets Row3 below the visible area. It is
            // rewritten to Find, so Row3 comes back marked Requested.
            configuration.AddControlCommand(grid, "RowIndex", 3);
            configuration.AddControlCommand(grid, "ScrollIntoView", "far");

            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED, 0 }, Host.Capture(configuration, out root));
            Assert.Equal("Find", configuration.Commands[1].Name);
            Assert.Equal(true, Host.Value(Host.Find(root, "Row3"), "Requested"));
        }

        [Fact]
        public void DeselectAllClearsTheSelection()
        {
            CaptureElement root;
            // After DeselectAll nothing is selected, so the grid's Text is empty and Current Row
            // is -1.
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED, 0 }, Host.Command(Host.Load(Grid), out root, "Orders", "DeselectAll", null));

            CaptureElement grid = Host.Find(root, "Orders");
            Assert.Equal(string.Empty, Host.Value(grid, "Text"));
            Assert.Equal(-1, Host.Value(grid, "Current Row"));
        }
    }
}
