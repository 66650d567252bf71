using System;

/// <summary>
/// Represents an instance of an Silverlight Button that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight Repeat Buttons
    /// </summary>
    internal class SilverlightRepeatButton
    : SilverlightButtonBase
    {
        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightRepeatButton (SilverlightElementInfo elementInfo)
            :
            base (elementInfo, "GenericControl")
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight Repeat Button
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            int result = base.CollectInformation (captureConfigHandle);
            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                AddProperty ("Enable Auto Transmutation", true, false);
            }

            return result;
        }
    }
}
