using System;
using System.Windows.Automation;
using Capture.DNET2;

/// <summary>
/// Represents an instance of an Silverlight ScrollViewer that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures ScrollVeiwer as a special case of a panel.
    /// </summary>
    internal class SilverlightScrollViewer
    : SilverlightPane
    {
        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightScrollViewer (SilverlightElementInfo elementInfo)
            : base (elementInfo)
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight ScrollViewer
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            int result = base.CollectInformation (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                CaptureScrollBarsByScrollPatternAndUpdate ();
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
                // due to the curious nature of clipping scroll bars Capture Control,
                //  if the area is 0 or below in width or height, clipping parent must be manually
                //  set to this silverlight element.
                if (this.ScreenRelativeRectangle.Width <= 0 || this.ScreenRelativeRectangle.Height <= 0)
                {
                    // This was manual fixup, no choice but to have to manually fix
                    // after the post filter was run.  Works, but hacky we will not
                    // likely see a case where this is needed in the future
                    foreach (Capture.DNET2.CaptureElement ce in this.childControls)
                    {
                        ce.RemoveProperty("Clipping Parent");
                        ce.AddProperty ("Clipping Parent",
                            true,
                            this.ElementInfo.ParentSilverlightElementControlId);
                    }
                }
            }
            return result;
        }
    }
}
