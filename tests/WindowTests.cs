/*
 * Checks how Silverlight window-like elements are captured: a child window's state, title bar and
 * place among its siblings, the title bar's dependence on the move capability, tool tips as
 * transient windows, and which element reports keyboard focus. Each test builds markup, loads it
 * through Host and asserts on archetypes and property values.
 */
using System.Drawing;
using System.Windows.Automation;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// {0} fills CanMove, which decides in the tests below whether a title bar is reported.
        /// </summary>
        private const string Dialog =
            "<Element ControlType='Window' ClassName='ChildWindow' Name='Settings' BoundingRectangle='100,100,300,200'>" +
            "<TransformPattern CanMove='{0}' CanResize='true' /><WindowPattern WindowVisualState='Maximized' />" +
            "<Element ControlType='Text' ClassName='TextBlock' Name='Settings' BoundingRectangle='110,100,100,20' />" +
            "<Element ControlType='Button' ClassName='Button' AutomationId='CloseButton' BoundingRectangle='370,100,20,20'><InvokePattern /></Element>" +
            "</Element>";

        [Fact]
        public void CapturesAChildWindowWithItsStateAndTitleBarAfterItsSiblings()
        {
            CaptureElement root = Host.Load(string.Format(Dialog, "true") +
                "<Element ControlType='Button' ClassName='Button' Name='OK'><InvokePattern /></Element>");

            // The dialog is declared before the OK button, yet it is expected last.
            Assert.Equal(new[] { "PushButton", "Window" }, Host.Archetypes(root));
            CaptureElement dialog = Host.Child(root, 1);
            Assert.Equal("Silverlight Window", Host.Value(dialog, "Subtype"));
            Assert.Equal(true, Host.Value(dialog, "Window Is Maximized"));
            Assert.Equal(false, Host.Value(dialog, "Window Is Restored"));
            Assert.Equal(true, Host.Value(dialog, "Can Resize"));
            Assert.Equal("http://localhost/app.html", Host.Value(dialog, "URL"));
            Assert.Equal(true, Host.Value(dialog, "Title Bar Visible"));
            // Spans from the title text's left edge at 110 to the close button's right edge at 370
            // + 20 = 390, giving a width of 280 at the row height of 20.
            Assert.Equal(new Rectangle(110, 100, 280, 20), Host.Value(dialog, "Title Bar Rectangle"));
            Assert.Equal(new Rectangle(370, 100, 20, 20), Host.Value(dialog, "Title Bar Close Button Rectangle"));
        }

        [Fact]
        public void AWindowThatCannotMoveHasNoTitleBar()
        {
            CaptureElement dialog = Host.Find(Host.Load(string.Format(Dialog, "false")), "Settings");

            Assert.Equal(false, Host.Value(dialog, "Title Bar Visible"));
            // Without a title bar the rectangle property is absent (null) rather than an empty
            // rectangle.
            Assert.Null(dialog.GetProperty("Title Bar Rectangle"));
        }

        [Fact]
        public void AToolTipIsATransientWindow()
        {
            CaptureElement tip = Host.Child(Host.Load("<Element ControlType='ToolTip' Name='Saves the file' />"), 0);

            Assert.Equal("Window", tip.GetArchetype());
            Assert.Equal(true, Host.Value(tip, "Transient"));
        }

        [Theory]
        [InlineData("true", false)]
        [InlineData("false", true)]
        public void TheRootWindowGivesUpFocusToAFocusedDescendant(string buttonFocused, bool rootFocused)
        {
            // The second argument extends the root's attributes so that the root itself starts out
            // focused.
            CaptureElement root = Host.Load(
                "<Element ControlType='Pane' ClassName='Grid'><Element ControlType='Button' Name='OK' HasKeyboardFocus='" + buttonFocused + "'><InvokePattern /></Element></Element>",
                Host.DefaultAttributes + " HasKeyboardFocus='true'");

            // When the button holds focus, the root reports false, so only one of the two is
            // focused.
            Assert.Equal(rootFocused, Host.Value(root, "Focused"));
            Assert.Equal(buttonFocused == "true", Host.Value(Host.Find(root, "OK"), "Focused"));
        }
    }
}
