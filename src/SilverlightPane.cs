/*
 * Wraps a UIA pane that is not a ScrollViewer as a generic control; once base collection succeeds,
 * it adds "Enable Auto Transmutation" set to false.
 */
namespace Capture.Silverlight
{
    internal class SilverlightPane : SilverlightElement
    {
        public SilverlightPane(SilverlightElementInfo elementInfo)
            : base(elementInfo, "GenericControl")
        {
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);

            if (errorCode == 0)
            {
                AddProperty("Enable Auto Transmutation", true, false);
            }

            return errorCode;
        }
    }
}
