/*
 * Tests how the capture walks the described Silverlight window. It covers archetypes, Text, and
 * the UIA class paths by index and by AutomationId. It also checks which window classes count as
 * Silverlight, which elements are skipped or dropped, how the page URL is read from the browser
 * windows around the plug-in, and what a capture returns when its root is gone. Most tests load an
 * element fragment with Host.Load; the window-level tests build a whole desktop with Host.Desktop
 * or literal XML and call Host.LoadDesktop before capturing.
 */
using System;
using System.Diagnostics;
using System.Windows.Automation;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class CaptureWalkTests
    {
        /// <summary>
        /// Every button made from this template has the same bounding rectangle and differs only in
        /// its name.
        /// </summary>
        private const string Button = "<Element ControlType='Button' ClassName='Button' Name='{0}' BoundingRectangle='10,10,80,24'><InvokePattern /></Element>";

        private static string ButtonNamed(string name)
        {
            return string.Format(Button, name);
        }

        [Fact]
        public void CapturesTheWindowWithItsButtonAndLabel()
        {
            CaptureElement root = Host.Load(ButtonNamed("OK") +
                "<Element ControlType='Text' ClassName='TextBlock' Name='Hello' BoundingRectangle='10,40,80,20' />");

            Assert.Equal("Window", root.GetArchetype());
            // Paths are built from class names, each with a 1-based index among siblings, starting
            // at the root's MicrosoftSilverlight class.
            Assert.Equal("MicrosoftSilverlight[1]", Host.Value(root, "UIA Class Path By Index"));
            Assert.Equal(new[] { "PushButton", "Label" }, Host.Archetypes(root));
            CaptureElement button = Host.Child(root, 0), label = Host.Child(root, 1);
            Assert.Equal("OK", Host.Value(button, "Text"));
            Assert.Equal("MicrosoftSilverlight[1]/Button[1]", Host.Value(button, "UIA Class Path By Index"));
            Assert.Equal("Hello", Host.Value(label, "Text"));
            Assert.Equal("MicrosoftSilverlight[1]/TextBlock[1]", Host.Value(label, "UIA Class Path By Index"));
        }

        /// <summary>
        /// Only MicrosoftSilverlight and ATL:0A1B2ED8 are expected to count. The neighbouring ATL
        /// class and the Internet Explorer and Gecko host classes are not.
        /// </summary>
        [Theory]
        [InlineData("MicrosoftSilverlight", true)]
        [InlineData("ATL:0A1B2ED8", true)]
        [InlineData("ATL:0A1B2ED9", false)]
        [InlineData("Internet Explorer_Server", false)]
        [InlineData("GeckoPluginWindow", false)]
        public void RecognisesSilverlightWindowsByClass(string className, bool expected)
        {
            Host.LoadDesktop(Host.Desktop(string.Empty, "ClassName='" + className + "' ProcessId='" + Process.GetCurrentProcess().Id + "'"));
            SilverlightCaptureModule module = new SilverlightCaptureModule();

            Assert.Equal(expected, module.IsNETControl(new IntPtr(Host.SilverlightWindow)));
            // Handle 999 has no Window node, so it reads as a window with an empty class name and
            // is expected to be rejected.
            Assert.False(module.IsNETControl(new IntPtr(999)));
        }

        [Fact]
        public void PatchesTheRootClassAndCountsSameClassSiblingsInThePaths()
        {
            // The second argument sets the root window's attributes to the ATL class, yet the
            // root's class is still expected to be reported as MicrosoftSilverlight.
            CaptureElement root = Host.Load(
                "<Element ControlType='Pane' ClassName='Grid'>" + ButtonNamed("First") +
                "<Element ControlType='Text' ClassName='TextBlock' Name='Between' />" +
                "<Element ControlType='Button' ClassName='button' Name='Second' AutomationId='ok'><InvokePattern /></Element></Element>",
                "ClassName='ATL:0A1B2ED8' Name='Silverlight Control'");

            Assert.Equal("MicrosoftSilverlight", Host.Value(root, "UIA Class Name"));
            CaptureElement second = Host.Find(root, "Second");
            // Sibling counting ignores case, so 'button' after 'Button' gets index 2, while the
            // path keeps each element's own spelling.
            Assert.Equal("MicrosoftSilverlight[1]/Grid[1]/button[2]", Host.Value(second, "UIA Class Path By Index"));
            // When an element has an AutomationId, the last step of this path uses it instead of
            // an index; First has none and falls back to Button[1].
            Assert.Equal("MicrosoftSilverlight[1]/Grid[1]/button[@AutomationId='ok']", Host.Value(second, "UIA Class Path By Automation Id"));
            Assert.Equal("MicrosoftSilverlight[1]/Grid[1]/Button[1]", Host.Value(Host.Find(root, "First"), "UIA Class Path By Automation Id"));
        }

        [Fact]
        public void SkipsOffscreenWindowsDataItemsAndHeaderItemsAndDropsPopups()
        {
            // An offscreen ChildWindow, DataItem and HeaderItem are left out along with their
            // contents. The Popup window is dropped but its button is kept under the Grid, and the
            // offscreen Button is still captured.
            CaptureElement root = Host.Load(
                "<Element ControlType='Window' ClassName='ChildWindow' IsOffscreen='true'>" + ButtonNamed("InWindow") + "</Element>" +
                "<Element ControlType='DataItem' IsOffscreen='true' />" +
                "<Element ControlType='HeaderItem' IsOffscreen='true' />" +
                "<Element ControlType='Pane' ClassName='Grid'><Element ControlType='Window' ClassName='Popup'>" + ButtonNamed("InPopup") + "</Element></Element>" +
                "<Element ControlType='Button' ClassName='Button' Name='Offscreen' IsOffscreen='true'><InvokePattern /></Element>");

            Assert.Equal(new[] { "GenericControl", "PushButton" }, Host.Archetypes(root));
            Assert.Equal(new[] { "PushButton" }, Host.Archetypes(Host.Child(root, 0)));
            Assert.Equal("InPopup", Host.Value(Host.Child(Host.Child(root, 0), 0), "Text"));
            Assert.Null(Host.Find(root, "InWindow"));
        }

        /// <summary>
        /// Each case pairs a desktop with the URL the test expects. The first is the default
        /// desktop. The second is a Firefox window whose content window holds both the plug-in and
        /// a ValuePattern URL. The third is a browser window where an offscreen document, and a
        /// document under an offscreen Custom element, are passed over in favour of the onscreen
        /// nested one.
        /// </summary>
        public static readonly object[][] PageDesktops =
        {
            new object[] { Host.Desktop(string.Empty), "http://localhost/app.html" },
            new object[] { "<Desktop><Window Handle='200' ClassName='MozillaWindowClass'>" +
                "<Window Handle='201' ClassName='MozillaContentWindowClass'><ValuePattern Value='http://localhost/firefox.html' />" +
                "<Window Handle='102' ClassName='GeckoPluginWindow' ControlType='Window' Name='Silverlight Control' /></Window></Window></Desktop>",
                "http://localhost/firefox.html" },
            new object[] { "<Desktop><Window Handle='300' ClassName='MozillaWindowClass'>" +
                "<Element ControlType='Document' IsOffscreen='true'><ValuePattern Value='http://localhost/hidden.html' /></Element>" +
                "<Element ControlType='Custom' IsOffscreen='true'><Element ControlType='Document'><ValuePattern Value='http://localhost/behind.html' /></Element></Element>" +
                "<Element ControlType='Custom'><Element ControlType='Custom'><Element ControlType='Document'><ValuePattern Value='http://localhost/webpart.html' /></Element></Element></Element>" +
                "<Window Handle='102' ClassName='GeckoPluginWindow' ControlType='Window' Name='Silverlight Control' /></Window></Desktop>",
                "http://localhost/webpart.html" },
        };

        [Theory]
        [MemberData(nameof(PageDesktops))]
        public void TakesThePageUrlFromTheBrowsersContentWindow(string desktop, string url)
        {
            Host.LoadDesktop(desktop);
            CaptureElement root = Host.Capture();

            Assert.Equal(url, Host.Value(root, "URL"));
            // Whatever the browser, the root's path still starts at MicrosoftSilverlight[1].
            Assert.Equal("MicrosoftSilverlight[1]", Host.Value(root, "UIA Class Path By Index"));
        }

        [Fact]
        public void DropsWhatVanishesMidWalkAndKeepsItsSiblings()
        {
            // The middle Pane holds only a Button marked IsAvailable false. The test expects the
            // whole Pane gone, not just the button, with After still captured as child 1.
            CaptureElement root = Host.Load(ButtonNamed("Before") +
                "<Element ControlType='Pane' ClassName='Grid'><Element ControlType='Button' IsAvailable='false' /></Element>" +
                ButtonNamed("After"));

            Assert.Equal(new[] { "PushButton", "PushButton" }, Host.Archetypes(root));
            Assert.Equal("After", Host.Value(Host.Child(root, 1), "Text"));
        }

        [Fact]
        public void AnswersOkWithNoTreeForAVanishedRootOrAnUnknownWindow()
        {
            CaptureElement root;
            // Marking the root window unavailable leaves nothing to capture, yet the result is
            // still a single 0 with a null root.
            Host.LoadDesktop(Host.Desktop(ButtonNamed("OK"), Host.DefaultAttributes + " IsAvailable='false'"));
            Assert.Equal(new[] { 0 }, Host.Capture(new CaptureConfiguration(), out root));
            Assert.Null(root);

            // The extra argument targets handle 999, which has no window in the desktop.
            Assert.Equal(new[] { 0 }, Host.Capture(new CaptureConfiguration(), out root, 999));
            Assert.Null(root);
        }
    }
}
