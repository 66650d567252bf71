/*
 * Models a DataGrid group row. By default it is a generic control, but if the element exposes the
 * grid pattern, post-collect filtering turns it into a "GridRow" and inserts a nested "Grid"
 * child. That nested grid takes over this element's children, sets its bounds to the union of
 * their rectangles and collects the children that act as grid rows. When the data grid later calls
 * CaptureGridHostedProperties, the group recomputes "Is Showing" from the grid's clipping and
 * passes the call on to the nested grid. The nested grid numbers its rows from 0 and forwards the
 * call to each row.
 */
using System.Collections.Generic;
using System.Windows.Automation;
using Capture.DNET2;
using System.Collections;
using System.Drawing;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight control for groups within a DataGrid
    /// </summary>
    internal class SilverlightGroup : SilverlightElement, IRequestableGridItem, IGridRow
    {
        /// <summary>
        /// -1 until a row position is assigned.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Stays null unless DoPostCollectFiltering finds a grid pattern.
        /// </summary>
        SilverlightGroupNestedGrid nestedGrid;
        
        public SilverlightGroup(SilverlightElementInfo elementInfo)
            : base(elementInfo, "GenericControl")
        {
        }

        public override int CollectInformation(nint captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);

            if (errorCode == 0)
            {
                // Every group gets this property as false, whether or not it later becomes a grid
                // row.
                AddProperty("Enable Auto Transmutation", true, false);
            }

            return errorCode;
        }

        protected override int DoPostCollectFiltering(nint captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);


            if (errorCode == 0)
            {
                // Only a group that exposes the grid pattern becomes a grid row. Without the
                // pattern it stays a generic control and no nested grid is created.
                GridPattern gridPattern = this.GetGridPattern();
                if (gridPattern != null)
                {
                    // Changing the archetype changes the subtype, so the old Subtype property is
                    // removed before the new value is added.
                    this.archetype = "GridRow";
                    RemoveProperty("Subtype");
                    AddProperty("Subtype", false, GetSubType());

                    bool isFixed = false;

                    Rectangle expansionRectangle = Rectangle.Empty;
                    // The expander child is found by its AutomationId; if there is none, the
                    // expansion rectangle stays empty.
                    SilverlightElement expander = this.FindFirstChild(se => se.AutomationId == "ExpanderButton");
                    if (expander != null)
                    {
                        expansionRectangle = expander.ScreenRelativeRectangle;
                    }

                    bool isShowing = false;
                    // Going through the Index property also writes "Index" and "Row Index", both
                    // -1 until the data grid assigns a position.
                    Index = -1;
                    int numberOfColumns = 1;
                    AddProperty("Fixed", false, isFixed);
                    AddProperty("Expansion Rectangle", true, expansionRectangle);
                    // Starts as false; CaptureGridHostedProperties replaces it once the clipping
                    // data grid is known.
                    AddProperty("Is Showing", true, isShowing);
                    AddProperty("Number of Columns", false, numberOfColumns);

                    // The nested grid is built from this element's ElementInfo, so both wrappers
                    // describe the same automation element.
                    nestedGrid = new SilverlightGroupNestedGrid(ElementInfo);

                    // The nested item retrieves all grid row children, name, screen relative rect etc, from
                    // drawing elements that are sometimes hosted by this control, so that it can show up
                    // as a grid row without it positions. The remaining children will be actual native controls
                    // that are hosted by this the group that should be captured like any other native control.
                    nestedGrid.AdoptChildren(this);
                    // The nested grid is collected right after the adoption, so its union
                    // rectangle and row list reflect the children just moved into it. Its result
                    // becomes this method's result.
                    AddChildControl(nestedGrid);

                    errorCode = nestedGrid.CollectInformation(captureConfigHandle);
                }
            }

            return errorCode;
        }

        /// <summary>
        /// The setter replaces both "Index" and "Row Index" with the new value, so the two always
        /// match.
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                index = value;

                RemoveProperty("Index");
                RemoveProperty("Row Index");

                AddProperty("Index", false, index);
                AddProperty("Row Index", false, index);
            }
        }

        /// <summary>
        /// Returns a new empty list each time, so a group reports zero cells. A nested grid whose
        /// first row is a group therefore reports zero columns.
        /// </summary>
        public IEnumerable<SilverlightElement> Cells
        {
            get
            {
                List<SilverlightElement> cells = new List<SilverlightElement>();

                return cells;
            }
        }

        public void CaptureGridHostedProperties(SilverlightDataGrid dataGrid)
        {
            // The row counts as showing unless the data grid clips its rectangle entirely, so a
            // partly visible row still counts as showing.
            bool isShowing = !dataGrid.ClipsRectangleEntirely(ScreenRelativeRectangle);

            RemoveProperty("Is Showing");
            AddProperty("Is Showing", true, isShowing);

            // Skipped when no nested grid exists, that is, when the group had no grid pattern or
            // filtering has not run yet.
            if (nestedGrid != null)
            {
                nestedGrid.CaptureGridHostedProperties(dataGrid);
            }
        }

        /// <summary>
        /// An added "Grid" child that holds the group's adopted children and presents them as a
        /// nested grid. It performs no control commands and does no filtering of its own.
        /// </summary>
        class SilverlightGroupNestedGrid : SilverlightElement, IRequestableGridItem
        {
            private int index = -1;
            private List<IGridRow> gridRows = new List<IGridRow>();

            public SilverlightGroupNestedGrid(SilverlightElementInfo elementInfo)
                : base(elementInfo, "Grid")
            {
            }
            
            /// <summary>
            /// Write-only. "Grid Index" holds the 0-based value and "Index" holds the value plus
            /// one, so setting 0 yields Grid Index 0 and Index 1.
            /// </summary>
            public int Index
            {
                set
                {
                    index = value;

                    RemoveProperty("Grid Index");
                    RemoveProperty("Index");

                    AddProperty("Grid Index", false, this.index);
                    AddProperty("Index", false, this.index + 1);
                }
            }

            public void CaptureGridHostedProperties(SilverlightDataGrid dataGrid)
            {
                RemoveProperty("Clipping Parent");

                AddProperty("Clipping Parent", true, dataGrid.ControlID);

                // Rows are renumbered 0 to n-1 in the order CollectInformation found them, and
                // each row then computes its own hosted properties against the same data grid.
                for (int index = 0; index < gridRows.Count; ++index)
                {
                    gridRows[index].Index = index;
                    gridRows[index].CaptureGridHostedProperties(dataGrid);
                }
            }

            public override string GetSubType()
            {
                return "Silverlight Grid";
            }

            public override int PerformControlCommands(nint captureConfigHandle)
            {
                // unrecordable anyways through the new ui, and is already handled
                // by the data grid control which is by definition the parent control

                return 0;
            }

            /// <summary>
            /// Does not call the base collection; it builds the base properties itself from its
            /// children. It therefore has to run after the children have been adopted.
            /// </summary>
            public override int CollectInformation(System.IntPtr captureConfigHandle)
            {
                Rectangle collectiveScreenRelativeRectangle = Rectangle.Empty;
                CapturedProperty property;
                Rectangle currentScreenRelativeRectangle;
                foreach(CaptureElement child in childControls)
                {                    
                    // Children with no "Screen Relative Rectangle" property, or with an empty one,
                    // are skipped. For example, children at (0,0,10,10) and (0,20,10,10) give the
                    // union (0,0,10,30).
                    property = child.GetProperty("Screen Relative Rectangle");
                    if (property != null)
                    {
                        currentScreenRelativeRectangle = (Rectangle) property.PropertyValue;                        
                        if (!currentScreenRelativeRectangle.IsEmpty)
                        {
                            if (!collectiveScreenRelativeRectangle.IsEmpty)
                            {
                                collectiveScreenRelativeRectangle = Rectangle.Union(collectiveScreenRelativeRectangle, currentScreenRelativeRectangle);
                            }
                            else
                            {
                                collectiveScreenRelativeRectangle = currentScreenRelativeRectangle;
                            }
                        }
                    }                    
                }
                // The union is passed as both rectangle arguments; it stays empty if no child had
                // a usable rectangle.
                base.AddBaseProperties(IsEnabled, IsVisible, false, false, collectiveScreenRelativeRectangle, collectiveScreenRelativeRectangle, false, false);

                bool requiresVisibility = true;
                bool isNested = true;

                // Just in case the user wishes to have the whole DataGrid marked as
                // nested
                string text = string.Empty;

                foreach (CaptureElement child in childControls)
                {
                    // Only children that implement IGridRow count as rows; the other children stay
                    // ordinary captured controls.
                    IGridRow gridRow = child as IGridRow;
                    if (gridRow != null)
                    {
                        gridRows.Add(gridRow);
                    }
                }

                int numberOfRows = gridRows.Count;
                int numberOfColumns = 0;

                if (gridRows.Count > 0)
                {
                    // The column count comes from the first row's Cells alone; with no rows it
                    // stays 0.
                    numberOfColumns = (new List<SilverlightElement>(gridRows[0].Cells)).Count;
                }

                // The nested grid is always index 0 within its group, which gives Grid Index 0 and
                // Index 1.
                this.Index = 0;

                int currentRow = 0;
                int currentColumn = 0;

                AddProperty("Current Row", false, currentRow);
                AddProperty("Current Column", false, currentColumn);
                AddProperty("Number of Rows", false, numberOfRows);
                AddProperty("Number of Columns", false, numberOfColumns);
                AddProperty("Is Nested Grid", true, isNested);
                AddProperty("Data Requires Visiblity", true, requiresVisibility);

                AddProperty("Text", false, text);
                AddProperty("Grid Text", false, text);

                return 0;                
            }
            
            protected override int DoPostCollectFiltering(nint captureConfigHandle)
            {
                return 0;
            }
        }
    }
}
