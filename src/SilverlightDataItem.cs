using System;
using System.Collections.Generic;
using System.Drawing;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// A silverlight data item representing a grid row or item in table.
    /// </summary>
    internal class SilverlightDataItem : SilverlightElement, IRequestableGridItem, IGridRow
    {
        private List<SilverlightCustom> gridCellChildren = new List<SilverlightCustom>();
        private SilverlightHeaderItem rowHeader;
        private int index = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SilverlightDataItem"/> class.
        /// </summary>
        /// <param name="elementInfo">AutomationElement information.</param>
        public SilverlightDataItem( SilverlightElementInfo elementInfo )
            : base( elementInfo, "GridRow" )
        {
        }

        /// <summary>
        /// Collects the parent properties.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        public override int CollectInformation( IntPtr captureConfigHandle )
        {
            int returnCode = base.CollectInformation( captureConfigHandle );
            if( returnCode == 0 )
            {
                var fixedProperty = false;
                var expansionRect = Rectangle.Empty;
                var isShowing = false;

                // Pre-set the index, as CollectInformation is called on across the whole tree including 
                // post traversal collection of descendant properties.
                this.Index = -1;

                this.AddProperty( "Fixed", false, fixedProperty );
                this.AddProperty( "Expansion Rectangle", true, expansionRect );
                this.AddProperty( "Is Showing", true, isShowing );
            }
            return returnCode;
        }

        /// <summary>
        /// Performs sub type specific filtering on the complete parent and child
        /// properties for that element.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        protected override int DoPostCollectFiltering( IntPtr captureConfigHandle )
        {
            int returnCode = base.DoPostCollectFiltering( captureConfigHandle );
            if( returnCode == 0 )
            {
                int numberOfCells = 0;
                foreach( var childControl in this.childControls )
                {
                    var customControl = childControl as SilverlightCustom;
                    if( customControl != null )
                    {
                        this.gridCellChildren.Add( customControl );
                    }
                    else if( this.rowHeader == null )
                    {
                        var childHeaderItem = childControl as SilverlightHeaderItem;
                        if( childHeaderItem != null )
                        {
                            this.rowHeader = childHeaderItem;
                        }
                    }
                }
                numberOfCells = this.gridCellChildren.Count;

                if( this.rowHeader != null )
                {
                    this.rowHeader.IsColumnHeader = false;
                }
                var rowIndex = this.Index;
                var cellIndex = 0;
                foreach( var childControl in this.gridCellChildren )
                {
                    returnCode = childControl.CaptureAsGridCell( this, rowIndex, cellIndex );
                    cellIndex++;
                    if( returnCode != 0 )
                    {
                        break;
                    }
                }
                this.AddProperty( "Number of Columns", false, numberOfCells );
            }
            return returnCode;
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set
            {
                this.index = value;
                if( this.rowHeader != null )
                {
                    this.rowHeader.Index = value;
                }

                foreach( var childControl in this.gridCellChildren )
                {
                    childControl.RowIndex = value;
                }

                this.RemoveProperty( "Index" );
                this.RemoveProperty( "Row Index" );
                this.AddProperty( "Index", false, this.index );
                this.AddProperty( "Row Index", false, this.index );
            }
        }

        /// <summary>
        /// Gets the IEnumerable of grid cells within this instance.
        /// </summary>
        public IEnumerable<SilverlightElement> Cells
        {
            get
            {
                var returnList = new List<SilverlightElement>( this.FindAllChildren( ( SilverlightElement se ) =>
                 {
                     return ( se.GetArchetype() == "GridCell" );
                 }
                ) );
                return returnList;
            }
        }

        /// <summary>
        /// Captures a parent rows based upon it's dynamically discovered visibility properties.
        /// </summary>
        /// <param name="dataGrid">The parent data grid providing clipping context.</param>
        public void CaptureGridHostedProperties( SilverlightDataGrid dataGrid )
        {
            var isShowing = !dataGrid.ClipsRectangleEntirely( this.ScreenRelativeRectangle );
            foreach( var childControl in this.gridCellChildren )
            {
                childControl.CaptureGridHostedProperties( dataGrid );
            }
            this.RemoveProperty( "Is Showing" );
            this.AddProperty( "Is Showing", true, isShowing );
        }
    }
}
