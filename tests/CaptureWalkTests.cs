using System.Linq;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class CaptureWalkTests
    {
        [Fact]
        public void CapturesTheWindowWithItsButtonAndLabel()
        {
            CaptureElement root = Host.Load(
                "<Element ControlType='Button' ClassName='Button' Name='OK' BoundingRectangle='10,10,80,24'><InvokePattern /></Element>" +
                "<Element ControlType='Text' ClassName='TextBlock' Name='Hello' BoundingRectangle='10,40,80,20' />");

            Assert.Equal("Window", root.GetArchetype());
            Assert.Equal("MicrosoftSilverlight[1]", Host.Value(root, "UIA Class Path By Index"));
            Assert.Equal(new[] { "PushButton", "Label" }, Host.Archetypes(root));
            CaptureElement button = Host.Child(root, 0), label = Host.Child(root, 1);
            Assert.Equal("OK", Host.Value(button, "Text"));
            Assert.Equal("MicrosoftSilverlight[1]/Button[1]", Host.Value(button, "UIA Class Path By Index"));
            Assert.Equal("Hello", Host.Value(label, "Text"));
            Assert.Equal("MicrosoftSilverlight[1]/TextBlock[1]", Host.Value(label, "UIA Class Path By Index"));
        }
    }
}
