/*
 * Checks the generic Focus and ScrollIntoViewSimple commands on an offscreen Image whose
 * focusability and patterns are filled into the Image format string. A performed Focus costs an
 * extra capture pass and is renamed NoOp in the configuration. A Focus on an element that cannot
 * take it does nothing in a single pass. ScrollIntoViewSimple without a ScrollItemPattern fails
 * with an error code and leaves no root.
 */
using System;
using System.Windows.Automation;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class GenericCommandTests
    {
        /// <summary>
        /// {0} fills IsKeyboardFocusable and {1} the element's pattern markup. The element always
        /// starts offscreen.
        /// </summary>
        private const string Image =
            "<Element ControlType='Image' Name='Logo' IsKeyboardFocusable='{0}' IsOffscreen='true'>{1}</Element>";

        private static bool IsOffscreen(string name)
        {
            // Reads the live automation tree under the Silverlight window rather than a captured
            // tree, so it shows what a command has changed.
            return AutomationElement.FromHandle(new IntPtr(Host.SilverlightWindow))
                .FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.NameProperty, name)).Current.IsOffscreen;
        }

        [Fact]
        public void FocusMovesTheFocusAndBecomesNoOp()
        {
            CaptureElement first = Host.Load(string.Format(Image, "true", string.Empty));
            Assert.Contains("Focus", Host.Find(first, "Logo").SupportedControlCommands);
            Assert.Equal(false, Host.Value(Host.Find(first, "Logo"), "Focused"));

            CaptureConfiguration configuration = new CaptureConfiguration();
            // The configuration is built here instead of through Host.Command, so its command list
            // can be inspected after the capture.
            configuration.AddControlCommand(Host.Find(first, "Logo").ControlID, "Focus", null);
            CaptureElement root;
            Assert.Equal(new[] { -521, 0 }, Host.Capture(configuration, out root));

            // Once the focus is applied, the command is renamed NoOp, so a later pass does not
            // focus again.
            Assert.Equal("NoOp", configuration.Commands[0].Name);
            Assert.Equal(true, Host.Value(Host.Find(root, "Logo"), "Focused"));
        }

        [Fact]
        public void FocusOnAnElementThatCannotTakeItBecomesNoOpWithoutAnotherPass()
        {
            CaptureElement first = Host.Load(string.Format(Image, "false", string.Empty));
            Assert.DoesNotContain("Focus", Host.Find(first, "Logo").SupportedControlCommands);

            CaptureElement root;
            // There is only one pass, returning 0. The unsupported Focus changes nothing and asks
            // for no second capture.
            Assert.Equal(new[] { 0 }, Host.Command(first, out root, "Logo", "Focus", null));
            Assert.Equal(false, Host.Value(Host.Find(root, "Logo"), "Focused"));
        }

        [Fact]
        public void ScrollIntoViewSimpleBringsTheElementOnscreen()
        {
            CaptureElement first = Host.Load(string.Format(Image, "false", "<ScrollItemPattern />"));
            Assert.Contains("ScrollIntoViewSimple", Host.Find(first, "Logo").SupportedControlCommands);
            Assert.True(IsOffscreen("Logo"));

            CaptureElement root;
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Logo", "ScrollIntoViewSimple", null));
            Assert.False(IsOffscreen("Logo"));
        }

        [Fact]
        public void ScrollIntoViewSimpleWithoutAScrollItemPatternFails()
        {
            CaptureElement first = Host.Load(string.Format(Image, "false", string.Empty));
            Assert.DoesNotContain("ScrollIntoViewSimple", Host.Find(first, "Logo").SupportedControlCommands);

            CaptureElement root;
            Assert.Equal(new[] { -335 }, Host.Command(first, out root, "Logo", "ScrollIntoViewSimple", null));
            // Host clears root before each pass, so a failing pass leaves it null.
            Assert.Null(root);
        }
    }
}
