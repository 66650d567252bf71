/*
 * Captures a Silverlight data grid through UI Automation and resolves grid-relative control
 * commands against it. CollectInformation reads column header names from the table pattern and the
 * one selected cell from nested selection patterns. DoPostCollectFiltering then flattens presenter
 * layers into the grid, numbers the rows, finds the selected cell's row and column, records the
 * grid size and tags requestable descendants with this grid's control ID. Only after that does it
 * run the delayed command chain, which walks the configured commands in order. The chain narrows a
 * current target from the grid to a nested grid, row, cell or header, then marks or scrolls that
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Definition of the SilverlightDataGrid type.
    /// Grid features substructure.
    /// </summary>
    internal class SilverlightDataGrid : SilverlightElement
    {
        /// <summary>
        /// Header names keyed by their position in the table pattern's header array, filled during
        /// CollectInformation and read through GetColumnHeaderText.
        /// </summary>
        private Dictionary<int, string> columnHeaderTexts = new Dictionary<int, string>();
        /// <summary>
        /// Runtime ID of the selected cell, set only when exactly one row is selected and that row
        /// has exactly one selected cell; it stays null otherwise, and row scanning then skips the
        /// selected-cell search.
        /// </summary>
        private int[] selectedCellRuntimeId;

        /// <summary>
        /// Constructor for SilverlightDataGrid containing the element information object.
        /// </summary>
        /// <param name="elementInfo">AutomationElement information.</param>
        public SilverlightDataGrid( SilverlightElementInfo elementInfo )
            : base( elementInfo, "Grid" )
        {
        }

        /// <summary>
        /// Determines if the current control overlies and entirely obscures the test rectangle.
        /// </summary>
        /// <param name="testRectangle">The rectangle to test for clipping.</param>
        /// <returns>True if clipping.</returns>
        public bool ClipsRectangleEntirely( Rectangle testRectangle )
        {
            // Starts true, so a grid or test rectangle with zero or negative width or height
            // counts as clipping.
            var returnValue = true;

            var testClientRectangle = this.ScreenRelativeRectangle;
            // The client rectangle property, when present, replaces the whole screen rectangle, so
            // headers or borders outside the client area do not count as showing space.
            var clientRectangleProperty = this.GetProperty( "Screen Relative Client Rectangle" );
            if( clientRectangleProperty != null )
            {
                testClientRectangle = (Rectangle)clientRectangleProperty.PropertyValue;
            }

            // Example: grid client rectangle (0,0,100,100) with a row at (10,150,50,20) does not
            // intersect, so the result is true and the caller marks that row as not showing; a row
            // at (10,50,50,20) intersects and gives false.
            if((testClientRectangle.Width > 0) && (testClientRectangle.Height > 0) && (testRectangle.Height > 0) && (testRectangle.Width > 0))
            {
                returnValue = !testClientRectangle.IntersectsWith( testRectangle );
            }
            return returnValue;
        }

        /// <summary>
        /// Determines if the contents of the cell in row 0 of the given column *are* a cell which
        /// indicates a column name.
        /// </summary>
        /// <param name="columnIndex">The index of the column for which to find the header</param>
        /// <returns>The header cell if available</returns>
        public string GetColumnHeaderText( int columnIndex )
        {
            var returnValue = string.Empty;
            // Returns an empty string for any column index never filled, such as a call before
            // CollectInformation or an index past the header count.
            if( this.columnHeaderTexts.ContainsKey( columnIndex ) )
            {
                returnValue = this.columnHeaderTexts[columnIndex];
            }
            return returnValue;
        }

        /// <summary>
        /// Gets a string denoting the element sub type.
        /// </summary>
        /// <returns>Name of sub type.</returns>
        public override string GetSubType()
        {
            return "Silverlight Grid";
        }

        /// <summary>
        /// Collects the parent properties.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        public override int CollectInformation( IntPtr captureConfigHandle )
        {
            // Grid-specific properties are added only when base collection succeeded; otherwise
            // the base error code is returned unchanged.
            int returnCode = base.CollectInformation( captureConfigHandle );
            if( returnCode == 0 )
            {
                // These locals are fixed here: the grid is always reported as not nested and as
                // needing visibility for its data.
                var dataRequiresVisibility = true;
                var selectedCellString = string.Empty;
                var isNestedGrid = false;

                // Without a table pattern, no header texts are stored and every
                // GetColumnHeaderText call returns an empty string.
                var tablePattern = this.GetTablePattern();
                if( tablePattern != null )
                {
                    var columnHeaders = tablePattern.Current.GetColumnHeaders();
                    for( var i = 0 ; i < columnHeaders.Length ; i++ )
                    {
                        var headerInfo = columnHeaders[i].Current;
                        var headerText = headerInfo.Name;
                        if( headerText == null )
                        {
                            headerText = string.Empty;
                        }
                        // A header with a null name is stored as an empty string, so lookups never
                        // yield null for a captured index.
                        this.columnHeaderTexts[i] = headerText;
                    }
                }

                // The grid's selection yields rows, and each row's own selection pattern yields
                // cells; this two-level walk is how the single selected cell is found.
                var selectionPattern = this.GetSelectionPattern();
                if( selectionPattern != null )
                {
                    var topmostSelection = selectionPattern.Current;
                    AutomationElement[] selectedRows = topmostSelection.GetSelection();
                    // Zero or several selected rows, or zero or several selected cells in the row,
                    // leave the runtime ID null and the Text property empty.
                    if( selectedRows.Length == 1 )
                    {
                        SelectionPattern selectionPatternForRow = SilverlightElement.GetSelectionPattern( selectedRows[0] );
                        if( selectionPatternForRow != null )
                        {
                            AutomationElement[] selectedCells = selectionPatternForRow.Current.GetSelection();
                            if( selectedCells.Length == 1 )
                            {
                                // The runtime ID is kept so the matching captured cell element can
                                // be identified later in DoPostCollectFiltering, when row and
                                // column indexes exist.
                                this.selectedCellRuntimeId = selectedCells[0].GetRuntimeId();
                                selectedCellString = selectedCells[0].Current.Name;
                                if( selectedCellString == null )
                                {
                                    selectedCellString = string.Empty;
                                }
                            }
                        }
                    }
                }

                // Scroll bars are captured here, after selection reading and before the grid
                // properties below are added.
                this.CaptureScrollBarsByScrollPatternAndUpdate();

                this.AddProperty( "Is Nested Grid", true, isNestedGrid );
                // Text carries the selected cell's automation name, or an empty string when no
                // single cell is selected.
                this.AddProperty( "Text", false, selectedCellString );
                this.AddProperty( "Data Requires Visiblity", true, dataRequiresVisibility );
            }
            return returnCode;
        }

        /// <summary>
        /// Performs Grid-specific control commands.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        public override int PerformControlCommands( IntPtr captureConfigHandle )
        {
            int returnCode = base.PerformControlCommands( captureConfigHandle );
            if( returnCode == 0 )
            {
                                this.AddSupportedControlCommand( "RowIndex" );
                                this.AddSupportedControlCommand( "ColumnIndex" );
                                this.AddSupportedControlCommand( "DeselectAll" );
                                this.AddSupportedControlCommand( "Find" );
                                this.AddSupportedControlCommand( "GridIndex" );
                                this.AddSupportedControlCommand( "Header" );
                                this.AddSupportedControlCommand( "ScrollIntoView" );
            }
            return returnCode;
        }

        /// <summary>
        /// Implements post-collection filtering in the main traversal and serialization.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        protected override int DoPostCollectFiltering( IntPtr captureConfigHandle )
        {
            // Post-collection work runs only when the base filtering succeeded.
            int returnCode = base.DoPostCollectFiltering( captureConfigHandle );
            if( returnCode == 0 )
            {
                // SL4 groups...
                this.AdoptGrandChildrenOfAllChildrenByAutomationId( new string[] { "RowsPresenter" } );
                // SL5 groups...
                this.AdoptGrandChildrenOfAllChildrenByAutomationId( new string[] { "PART_ItemsScrollViewer" } );
                // After these three adoptions, rows nested inside presenter or scroll viewer
                // containers become direct children of the grid so the row scan below can see
                // them.
                this.AdoptGrandChildrenOfAllChildrenByAutomationId( new string[] { "PART_GridViewVirtualizingPanel" } );

                // Header wrappers are flattened too, which puts their header items directly under
                // the grid for the column-header search in ResolveColumnHeaderOrCell.
                this.AdoptGrandChildrenOfAllChildrenByType( new Type[] { typeof( SilverlightHeader ) } );
                // Only children implementing IGridRow are counted as rows; other children keep
                // their place but get no index.
                var rows = new List<IGridRow>();
                foreach( var c in this.childControls )
                {
                    var row = c as IGridRow;
                    if( row != null )
                    {
                        rows.Add( row );
                    }
                }
                // Number of Rows is this count of direct IGridRow children after the adoptions
                // above.
                var numberOfRows = rows.Count;
                var currentRow = -1;
                var currentColumn = -1;

                var currentRowHasBeenFound = false;
                var numberOfColumnsInRow = 0;
                var firstRowCounted = false;
                var loopIndex = 0;

                // Each row is visited in child order, which is also the order of the indexes
                // assigned below.
                foreach( var row in rows )
                {
                    var cellChildren = new List<SilverlightElement>( row.Cells );
                    // Once the selected cell is found, later rows skip the runtime ID comparison.
                    if( ( this.selectedCellRuntimeId != null ) && !currentRowHasBeenFound )
                    {
                        foreach( var cellChild in cellChildren )
                        {
                            if( cellChild is IRequestableGridItem )
                            {
                                // A cell matches when its automation runtime ID equals the one
                                // saved in CollectInformation; only IRequestableGridItem cells are
                                // compared.
                                var cellRuntimeId = cellChild.ElementInfo.AutomationElement.GetRuntimeId();
                                if( SilverlightElement.EqualRuntimeIds( this.selectedCellRuntimeId, cellRuntimeId ) )
                                {
                                    currentRowHasBeenFound = true;
                                    var cellRowIndex = cellChild.GetProperty( "Row Index" );
                                    var cellColumnIndex = cellChild.GetProperty( "Column Index" );

                                    // A matched cell lacking a Row Index or Column Index property
                                    // leaves the matching current value at -1.
                                    if( cellRowIndex != null )
                                    {
                                        currentRow = cellRowIndex.GetPropertyValueAsInt32();
                                    }
                                    if( cellColumnIndex != null )
                                    {
                                        currentColumn = cellColumnIndex.GetPropertyValueAsInt32();
                                    }
                                }
                            }
                        }
                    }
                    // Number of Columns comes from the first row's cell count only; with no rows
                    // it stays 0.
                    if( !firstRowCounted )
                    {
                        numberOfColumnsInRow = cellChildren.Count;
                        firstRowCounted = true;
                    }
                    // Rows get indexes 0, 1, 2 and so on; the row Index setter also writes Index
                    // and Row Index properties that ResolveRow matches on later.
                    row.Index = loopIndex;
                    // Each row checks its own visibility against this grid through
                    // ClipsRectangleEntirely.
                    row.CaptureGridHostedProperties( this );
                    loopIndex++;
                }

                // Current Row and Current Column stay -1 when no single cell was selected or no
                // captured cell matched it.
                this.AddProperty( "Current Row", false, currentRow );
                this.AddProperty( "Current Column", false, currentColumn );
                this.AddProperty( "Number of Columns", false, numberOfColumnsInRow );
                this.AddProperty( "Number of Rows", false, numberOfRows );

                // Copied into a local so the lambda below stamps every requestable descendant with
                // this grid's control ID.
                var topmostGridControlId = this.ControlID;
                SilverlightElementActionFn matchApply = ( SilverlightElement silverlightElement, SilverlightElement parentSilverlightElement ) =>
                {
                    if( silverlightElement is IRequestableGridItem )
                    {
                        // Any existing Top Most Grid value is removed first, so a requestable item
                        // inside a nested grid ends up with the ID of whichever grid applies it
                        // last.
                        silverlightElement.RemoveProperty( "Top Most Grid" );
                        silverlightElement.AddProperty( "Top Most Grid", true, topmostGridControlId );
                    }
                };

                // The criteria method lets the walk pass only through requestable grid items, so
                // descendants reached through any other element are not stamped.
                this.ApplyToAllDescendantsByCriteria( matchApply, this.ShouldApplyToRequestableGridItem, -1 );

                // Delayed commands run last because row and column resolution depends on the
                // Index, Row Index and Column Index properties set above.
                returnCode = this.PerformDelayedControlCommands( captureConfigHandle );
            }
            return returnCode;
        }

        /// <summary>
        /// Walks the configured commands in order with a current target that starts as this grid.
        /// Example: RowIndex 3, ColumnIndex "Name", Find "r1" selects the row whose Index is 3,
        /// then its cell with header text Name, marks that cell with r1, and resets the target to
        /// the grid.
        /// </summary>
        private int PerformDelayedControlCommands( IntPtr captureConfigHandle )
        {
            // The base command handling runs first; a nonzero code skips the command walk and is
            // returned as is.
            int returnCode = base.PerformControlCommands( captureConfigHandle );
            if( returnCode == 0 )
            {
                // Records each element the chain passes through, starting with the grid, so
                // ScrollIntoView can expand every step above the final target.
                var topMostGridElements = new List<SilverlightElement>();
                topMostGridElements.Add( this );

                var requestableControlsRelativeInfo = CaptureConfiguration.GetControlCommandInfo( this.controlID, captureConfigHandle );
                var controlToApply = (SilverlightElement)this;
                foreach( ControlCommandInfo relativeInfo in requestableControlsRelativeInfo )
                {
                    var resetCurrentControlToApplyToSelf = false;
                    bool shouldThrowBecauseControlCommandResolutionIsFinished = false;
                    var relativeCommandName = relativeInfo.Name;
                    var relativeCommandValue = relativeInfo.Value;

                    // Each resolver takes the current target and returns the next one, or null; a
                    // null target is passed on, and later resolvers and Find do nothing with it.
                    if( relativeCommandName == "GridIndex" )
                    {
                        controlToApply = this.ResolveGrid( controlToApply, relativeCommandValue );
                        topMostGridElements.Add( controlToApply );
                    }
                    else if( relativeCommandName == "RowIndex" )
                    {
                        controlToApply = this.ResolveRow( controlToApply, relativeCommandValue );
                        topMostGridElements.Add( controlToApply );
                    }
                    else if( relativeCommandName == "ColumnIndex" )
                    {
                        controlToApply = this.ResolveColumnHeaderOrCell( controlToApply, relativeCommandValue );
                        topMostGridElements.Add( controlToApply );
                    }
                    else if( relativeCommandName == "Header" )
                    {
                        // Header only changes the target when the current target is a row; any
                        // other target is returned unchanged and not added to the chain again.
                        var testControlToApply = this.ResolveHeader( controlToApply );
                        // A row without a left header item resolves to null, which differs from
                        // the row, so the target becomes null.
                        if( testControlToApply != controlToApply )
                        {
                            controlToApply = testControlToApply;
                            topMostGridElements.Add( controlToApply );
                        }
                    }
                    else if( relativeCommandName == "DeselectAll" )
                    {
                        // The deselect result is replaced by the next call's code; the command is
                        // rewritten as NoOp with DeselectAll as its value so it is not run again.
                        returnCode = this.PerformDeselectAllControlCommand();
                        returnCode = CaptureConfiguration.UpdateControlCommand( captureConfigHandle, relativeInfo, "NoOp", "DeselectAll", "STRING" );
                        shouldThrowBecauseControlCommandResolutionIsFinished = true;
                    }
                    else if( relativeCommandName == "ScrollIntoView" )
                    {
                        // Every chain element except the target is expanded first, so nested
                        // content is realized before the target scrolls into view.
                        if( controlToApply != null )
                        {
                            // These may have been expanded according to the accompanying Find requests, call expansions until we reach this top level
                            foreach( var topMostGridElement in topMostGridElements )
                            {
                                if( topMostGridElement != controlToApply )
                                {
                                    topMostGridElement.ExpandIfPossible();
                                }
                            }
                            controlToApply.ScrollSelfIntoView();
                        }

                        shouldThrowBecauseControlCommandResolutionIsFinished = true;
                        // The command is renamed to Find, so a later pass marks the same target
                        // instead of scrolling again.
                        returnCode = CaptureConfiguration.SetControlCommandName( captureConfigHandle, relativeInfo, "Find" );
                    }
                    else if( relativeCommandName == "Find" )
                    {
                        // A non-string value makes the cast throw, while a null value is skipped,
                        // leaving the target unmarked.
                        if( controlToApply != null )
                        {
                            var requestId = (string)relativeCommandValue;
                            if( requestId != null )
                            {
                                SilverlightDataGrid.MarkGridItemAsRequested( controlToApply, requestId );
                            }
                        }
                        // After Find, the next commands start again from the grid, so one
                        // configuration can hold several independent find chains.
                        resetCurrentControlToApplyToSelf = true;
                    }
                    else if( relativeCommandName == "NoOp" )
                    {
                        resetCurrentControlToApplyToSelf = true;
                    }

                    // DeselectAll and ScrollIntoView stop the walk; a zero result is turned into
                    // the resolution-finished code so the caller knows commands were consumed.
                    if( shouldThrowBecauseControlCommandResolutionIsFinished )
                    {
                        if( returnCode != 0 )
                        {
                            break;
                        }
                        else
                        {
                            returnCode = ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED;
                            break;
                        }
                    }
                    else if( returnCode != 0 )
                    {
                        // Any other nonzero code also stops the walk and is returned.
                        break;
                    }
                    else if( resetCurrentControlToApplyToSelf )
                    {
                        // Reset after Find or NoOp: the chain is cleared back to just this grid.
                        topMostGridElements.Clear();
                        controlToApply = this;
                        topMostGridElements.Add( this );
                        resetCurrentControlToApplyToSelf = false;
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Finds a nested grid under a row by its Grid Index property; any non-row target or
        /// non-integer value gives null.
        /// </summary>
        private SilverlightElement ResolveGrid( SilverlightElement currentGridElement, object commandValue )
        {
            SilverlightElement resultingElement = null;
            if( ( currentGridElement != null ) && ( currentGridElement is IGridRow ) && ( commandValue is int ) )
            {
                // Should get here only when this.Elementis a Row or Hyperlink and the last commands executed have returned "none".
                // Now its time to drill down to immediate children looking for new Grids
                int index = (int)commandValue;
                // A child matches only with archetype Grid and a Grid Index property equal to the
                // requested index; the first match in child order wins.
                Predicate<SilverlightElement> matchGridByIndexCondition = ( SilverlightElement childSilverlightElement ) =>
                {
                    bool foundMatch = false;
                    if( childSilverlightElement.GetArchetype() == "Grid" )
                    {
                        var gridIndex = childSilverlightElement.GetProperty( "Grid Index" );
                        if( gridIndex != null )
                        {
                            if( index == gridIndex.GetPropertyValueAsInt32() )
                            {
                                foundMatch = true;
                            }
                        }
                    }
                    return foundMatch;
                };

                resultingElement = currentGridElement.FindFirstChild( matchGridByIndexCondition );
            }
            return resultingElement;
        }

        /// <summary>
        /// Resolves a row under the current target either by integer Index or by the text of the
        /// row's left header item.
        /// </summary>
        private SilverlightElement ResolveRow( SilverlightElement currentGridElement, object commandValue )
        {
            SilverlightElement resultingElement = null;
            if( currentGridElement != null )
            {
                Predicate<SilverlightElement> matchRowCondition;
                // Should get here only when this.Element is a Grid or RecordList and the last commands executed returned "none". Now its
                // time to try to resolve a row in this grid as a match on a requested type.
                if( commandValue is int )
                {
                    // An integer is compared with each GridRow child's Index property, which the
                    // grid assigns from 0 in child order.
                    var searchIndex = (int)commandValue;
                    matchRowCondition = ( SilverlightElement childSilverlightElement ) =>
                    {
                        var foundMatch = false;

                        if( childSilverlightElement.GetArchetype() == "GridRow" )
                        {
                            var childRow = childSilverlightElement.GetProperty( "Index" );
                            if( childRow != null )
                            {
                                foundMatch = ( searchIndex == childRow.GetPropertyValueAsInt32() );
                            }
                        }
                        return foundMatch;
                    };
                    resultingElement = currentGridElement.FindFirstChild( matchRowCondition );
                }
                else if( ( commandValue is string ) && ( commandValue != null ) )
                {
                    // A string is compared exactly, case included, with the Text of the first left
                    // header item inside each GridRow child.
                    var searchString = commandValue.ToString();
                    var immediateChildren = new List<SilverlightElement>( currentGridElement.FindAllChildren( ( SilverlightElement se ) =>
                    {
                        return se.GetArchetype() == "GridRow";
                    }
                    ) );

                    matchRowCondition = ( SilverlightElement childRow ) =>
                    {
                        var foundMatch = false;
                        var silverlightElement = childRow.FindFirstChild( ( SilverlightElement se ) =>
                        {
                            return ( se.GetArchetype() == "GridLeftHeaderItem" );
                        }
                        );
                        if( silverlightElement != null )
                        {
                            var leftHeaderText = silverlightElement.GetProperty( "Text" );
                            if( leftHeaderText != null )
                            {
                                foundMatch = ( searchString == leftHeaderText.PropertyValue.ToString() );
                            }
                        }

                        return foundMatch;
                    };

                    // The first row in child order whose left header text matches is returned;
                    // rows without a left header or Text property never match, and a value that is
                    // neither int nor string gives null.
                    resultingElement = immediateChildren.Find( matchRowCondition );
                }
            }
            return resultingElement;
        }

        /// <summary>
        /// Resolves a cell when the target is a row, or a column header when the target is a grid;
        /// any other archetype gives null.
        /// </summary>
        private SilverlightElement ResolveColumnHeaderOrCell( SilverlightElement currentGridElement, object commandValue )
        {
            SilverlightElement columnHeaderOrCell = null;
            if( currentGridElement != null )
            {
                Predicate<SilverlightElement> matchCellCondition;
                Predicate<SilverlightElement> matchColumnHeaderOrCell = null;

                if( currentGridElement.GetArchetype() == "GridRow" )
                {
                    // Attempt to match the wanted column in a specific row object as the last preformed command returned "none" and there is another
                    // one registered to be processed.
                    if( commandValue is int )
                    {
                        // An integer selects the first GridCell child whose Column Index property
                        // equals it.
                        var columnIndex = (int)commandValue;
                        matchCellCondition = ( SilverlightElement childSilverlightElement ) =>
                        {
                            var foundMatch = false;
                            if( childSilverlightElement.GetArchetype() == "GridCell" )
                            {
                                var cell = childSilverlightElement.GetProperty( "Column Index" );
                                if( cell != null )
                                {
                                    foundMatch = columnIndex == cell.GetPropertyValueAsInt32();
                                }
                            }
                            return foundMatch;
                        };

                        columnHeaderOrCell = currentGridElement.FindFirstChild( matchCellCondition );
                    }
                    else if( ( commandValue is string ) && ( commandValue != null ) )
                    {
                        // A string selects the first GridCell child whose Column Header Text
                        // property equals it exactly.
                        var searchString = commandValue.ToString();
                        matchCellCondition = ( SilverlightElement childSilverlightElement ) =>
                        {
                            var foundMatch = false;
                            if( childSilverlightElement.GetArchetype() == "GridCell" )
                            {
                                var cell = childSilverlightElement.GetProperty( "Column Header Text" );
                                if( cell != null )
                                {
                                    foundMatch = searchString == cell.PropertyValue.ToString();
                                }
                            }
                            return foundMatch;
                        };

                        columnHeaderOrCell = currentGridElement.FindFirstChild( matchCellCondition );
                    }
                }
                else if( currentGridElement.GetArchetype() == "Grid" )
                {
                    // Attempt to match the wanted column as a cell in all rows as the last preformed command returned "none" and there is another
                    // one registered to be processed and there is no way to find after a search for Cell for all Rows in this Grid.
                    if( matchColumnHeaderOrCell == null )
                    {
                        // For a grid target the result is a header item, not a cell: the first
                        // column header whose Column Index or Text matches the value.
                        matchColumnHeaderOrCell = ( SilverlightElement silverlightElement ) =>
                        {
                            var foundMatch = false;
                            // Once a header is found and stored in the captured variable, later
                            // calls return false, so the first match in walk order is kept.
                            if( columnHeaderOrCell == null )
                            {
                                var childHeader = silverlightElement as SilverlightHeaderItem;
                                if( ( childHeader != null ) && childHeader.IsColumnHeader )
                                {
                                    if( commandValue is int )
                                    {
                                        var searchNumber = (int)commandValue;
                                        var columnIndex = childHeader.GetProperty( "Column Index" );
                                        if( columnIndex != null )
                                        {
                                            foundMatch = searchNumber == columnIndex.GetPropertyValueAsInt32();
                                        }
                                    }
                                    else if( ( commandValue is string ) && ( commandValue != null ) )
                                    {
                                        var searchString = commandValue.ToString();
                                        var textValue = childHeader.GetProperty( "Text" );
                                        if( textValue != null )
                                        {
                                            foundMatch = searchString == textValue.PropertyValue.ToString();
                                        }
                                    }

                                    if( foundMatch )
                                    {
                                        columnHeaderOrCell = childHeader;
                                    }
                                }
                            }
                            return foundMatch;
                        };
                    }
                    // The search walks this grid's descendants with a depth argument of 2 and no
                    // action, relying on the header items adopted into the grid during
                    // post-collection filtering.
                    this.ApplyToAllDescendantsByCriteria( null, matchColumnHeaderOrCell, 2 );
                }
            }
            return columnHeaderOrCell;
        }

        /// <summary>
        /// Returns the left header item of a row target, or null if the row has none; any target
        /// that is not a GridRow is returned unchanged.
        /// </summary>
        private SilverlightElement ResolveHeader( SilverlightElement currentGridElement )
        {
            SilverlightElement result = currentGridElement;
            if( ( currentGridElement != null ) && ( currentGridElement.GetArchetype() != "GridHeaderItem" ) && ( currentGridElement.GetArchetype() != "GridLeftHeaderItem" ) && ( currentGridElement.GetArchetype() == "GridRow" ) )
            {
                result = currentGridElement.FindFirstChild( ( SilverlightElement se ) =>
                {
                    return se.GetArchetype() == "GridLeftHeaderItem";
                }
                );
            }
            return result;
        }

        /// <summary>
        /// Removes every current selection item through the grid's selection pattern. Exceptions
        /// are swallowed, and the finally block makes the result the resolution-finished code in
        /// every case.
        /// </summary>
        private int PerformDeselectAllControlCommand()
        {
            int returnCode = 0;
            try
            {
                var selectionPattern = this.GetSelectionPattern();
                if( selectionPattern != null )
                {
                    var topmostSelection = selectionPattern.Current;
                    AutomationElement[] selections = topmostSelection.GetSelection();
                    foreach( var selection in selections )
                    {
                        var selectionItemPattern = SilverlightElement.GetSelectionItemPattern( selection );
                        // Each selected element is deselected one at a time through its own
                        // selection item pattern.
                        selectionItemPattern.RemoveFromSelection();
                    }
                }
            }
#pragma warning disable 168
            catch( Exception e )
            {
            }
#pragma warning restore 168
            finally
            {
                returnCode = ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED;
            }
            return returnCode;
        }

        /// <summary>
        /// Marks a grid item element (Grid, Row, Column, Cell) with the Request ID which initiated this item's collection.
        /// </summary>
        /// <param name="gridItem">The grid item containing the request mapping.</param>
        /// <param name="searchId">The original find request ID.</param>
        public static void MarkGridItemAsRequested( SilverlightElement gridItem, string searchId )
        {
            // Builds a new list from the existing Find Result entries as strings and appends the
            // new request ID; the same ID marked twice appears twice.
            var mappedRequests = new List<string>();
            var findResultsProperty = gridItem.GetProperty( "Find Result" );
            if( findResultsProperty != null )
            {
                var existingRequests = findResultsProperty.PropertyValue as IList;
                if( existingRequests != null )
                {
                    foreach( var existingRequest in existingRequests )
                    {
                        mappedRequests.Add( existingRequest.ToString() );
                    }
                }
            }
            mappedRequests.Add( searchId );

            // Both properties are removed before being added back, so the element carries one
            // Requested flag and one Find Result list holding all request IDs.
            gridItem.RemoveProperty( "Requested" );
            gridItem.RemoveProperty( "Find Result" );

            gridItem.AddProperty( "Requested", true, true );
            gridItem.AddProperty( "Find Result", true, mappedRequests );
        }

        /// <summary>
        /// Walk criteria used when stamping Top Most Grid: requestable grid items match and allow
        /// descent into their children; any other element neither matches nor is descended into.
        /// </summary>
        private bool ShouldApplyToRequestableGridItem( SilverlightElement silverlightElement, ref bool continueChildDescent )
        {
            var returnValue = false;
            continueChildDescent = false;
            if( silverlightElement is IRequestableGridItem )
            {
                returnValue = true;
                continueChildDescent = true;
            }
            return returnValue;
        }
    }
}
