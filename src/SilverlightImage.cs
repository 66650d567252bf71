namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight image control
    /// </summary>
    internal class SilverlightImage : SilverlightElement
    {
        public SilverlightImage(SilverlightElementInfo elementInfo)
            : base(elementInfo, "Image")
        {
        }
    }
}
