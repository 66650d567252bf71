using System.Collections.Generic;

namespace Capture.Silverlight
{
    /// <summary>
    /// A row hosted by a Silverlight data grid.
    /// </summary>
    internal interface IGridRow
    {
        int Index { get; set; }

        IEnumerable<SilverlightElement> Cells { get; }

        void CaptureGridHostedProperties(SilverlightDataGrid dataGrid);
    }
}
