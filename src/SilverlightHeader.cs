using System;

namespace Capture.Silverlight
{
    /// <summary>
    /// Defines a Header class wrapping in GenericControl SilverlightElement for a mixed Hyperlink pattern
    /// containing column headers.
    /// </summary>
    internal class SilverlightHeader : SilverlightElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SilverlightHeader"/> class.
        /// </summary>
        /// <param name="elementInfo">AutomationElement information.</param>
        public SilverlightHeader( SilverlightElementInfo elementInfo )
            : base( elementInfo, "GenericControl" )
        {
        }

        /// <summary>
        /// Implements post-collection filtering in the main traversal and serialization.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        protected override int DoPostCollectFiltering( IntPtr captureConfigHandle )
        {
            int returnCode = base.DoPostCollectFiltering( captureConfigHandle );
            if( returnCode == 0 )
            {
                var index = 0;
                foreach( var childControl in this.childControls )
                {
                    var childHeaderItem = childControl as SilverlightHeaderItem;
                    if( childHeaderItem != null )
                    {
                        childHeaderItem.Index = index;
                        index++;
                    }
                }
            }
            return returnCode;
        }
    }
}
