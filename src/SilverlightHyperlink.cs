using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight hyperlink control
    /// </summary>
    internal class SilverlightHyperlink : SilverlightButtonBase
    {
        public SilverlightHyperlink(SilverlightElementInfo elementInfo)
            : base(elementInfo, "Link")
        {
        }

        public override int CollectInformation(nint captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);

            if (errorCode == 0)
            {
                // Always false as we can't be sure to know when/if the url has been visited
                bool visited = false;
                this.AddProperty("Visited", false, visited);
            }

            return errorCode;
        }
    }
}
