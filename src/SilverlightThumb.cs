/*
 * Captures a Silverlight thumb as a "GenericControl". Once base collection succeeds, it adds an
 * "Enable Auto Transmutation" property set to false.
 */
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight Thumb control.
    /// </summary>
    internal class SilverlightThumb : SilverlightElement
    {
        public SilverlightThumb(SilverlightElementInfo elementInfo)
            : base(elementInfo, "GenericControl")
        {
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);
            if (errorCode == 0)
            {
                this.AddProperty("Enable Auto Transmutation", true, false);
            }
            return errorCode;
        }
    }
}
