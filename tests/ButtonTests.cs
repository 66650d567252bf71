/*
 * Checks how the capture host classifies and drives button-like controls described as automation
 * elements. Each test loads the XML in Controls through Host and then checks one of two things:
 * the archetypes, values and supported commands of the captured tree, or the result codes and
 * rewritten commands after a capture runs configured commands. Commands are keyed by the ControlID
 * of an element found in a first capture and then run by a fresh capture, so the loading step has
 * to come before any command is added.
 */
using System.Linq;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class ButtonTests
    {
        /// <summary>
        /// The {0} placeholder sets IsEnabled on both Save and Remember. The labelled button has no
        /// Name, so its text can only come from its two Text children, the first of which ends in a
        /// space.
        /// </summary>
        private const string Controls =
            "<Element ControlType='Button' ClassName='Button' Name='Save' IsEnabled='{0}'><InvokePattern /></Element>" +
            "<Element ControlType='Button' ClassName='Button' AutomationId='labelled'><InvokePattern />" +
            "<Element ControlType='Text' Name='Save ' /><Element ControlType='Text' Name='all' /></Element>" +
            "<Element ControlType='CheckBox' Name='Remember' IsEnabled='{0}'><TogglePattern ToggleState='Indeterminate' /></Element>" +
            "<Element ControlType='Button' ClassName='ToggleButton' Name='Bold'><TogglePattern ToggleState='On' /></Element>" +
            "<Element ControlType='RadioButton' Name='Large'><SelectionItemPattern IsSelected='false' /></Element>" +
            "<Element ControlType='Hyperlink' Name='Home'><InvokePattern /></Element>" +
            "<Element ControlType='Button' ClassName='RepeatButton' Name='More'><InvokePattern /></Element>" +
            "<Element ControlType='Button' ClassName='Button' Name='Inert' />";

        /// <summary>
        /// One flag fills both IsEnabled placeholders, so Save and Remember are always enabled or
        /// disabled together.
        /// </summary>
        private static CaptureElement Load(bool enabled = true)
        {
            return Host.Load(string.Format(Controls, enabled ? "true" : "false"));
        }

        [Fact]
        public void CapturesEachKindOfButton()
        {
            CaptureElement root = Load();

            // Eight archetypes in document order. Bold, a ToggleButton-class button, is expected
            // as CheckButton, and More, a RepeatButton, as GenericControl. Inert, which has no
            // pattern at all, still counts as a PushButton.
            Assert.Equal(new[] { "PushButton", "PushButton", "CheckButton", "CheckButton", "RadioButton", "Link", "GenericControl", "PushButton" }, Host.Archetypes(root));
            Assert.Equal("Save", Host.Value(Host.Find(root, "Save"), "Text"));
            // The names 'Save ' and 'all' give 'Save all', and the next line expects those Text
            // children to be absorbed, leaving the button with no children.
            Assert.Equal("Save all", Host.Value(Host.Find(root, "labelled"), "Text"));
            Assert.Empty(Host.Find(root, "labelled").Children);
            CaptureElement checkBox = Host.Find(root, "Remember");
            // The Indeterminate toggle state is reported as not Checked, with a separate
            // Indeterminate flag set.
            Assert.Equal(false, Host.Value(checkBox, "Checked"));
            Assert.Equal(true, Host.Value(checkBox, "Indeterminate"));
            Assert.Equal(new[] { "Set", "Clear" }, checkBox.SupportedControlCommands);
            Assert.Equal(true, Host.Value(Host.Find(root, "Bold"), "Checked"));
            Assert.Equal(false, Host.Value(Host.Find(root, "Large"), "Checked"));
            // A radio button offers only Click, unlike the check box's Set and Clear.
            Assert.Equal(new[] { "Click" }, Host.Find(root, "Large").SupportedControlCommands);
            Assert.Equal(false, Host.Value(Host.Find(root, "Home"), "Visited"));
            Assert.Equal(false, Host.Value(Host.Find(root, "More"), "Enable Auto Transmutation"));
            // Without InvokePattern, Inert advertises no commands at all.
            Assert.Empty(Host.Find(root, "Inert").SupportedControlCommands);
        }

        [Fact]
        public void ClickInvokesSelectsOrTogglesAndBecomesNoOp()
        {
            // This first capture only supplies the ControlIDs; the commands act on the later
            // capture.
            CaptureElement first = Load();
            CaptureConfiguration configuration = new CaptureConfiguration();
            foreach (string name in new[] { "Save", "Large", "Remember" })
            {
                configuration.AddControlCommand(Host.Find(first, name).ControlID, "Click", null);
            }

            CaptureElement root;
            // The test expects one -521 for each of the three Clicks and then a final 0, all
            // within the single capture.
            Assert.Equal(new[] { -521, -521, -521, 0 }, Host.Capture(configuration, out root));
            // Each executed Click is expected to be renamed NoOp inside the configuration itself.
            Assert.All(configuration.Commands, command => Assert.Equal("NoOp", command.Name));
            // Click selects the radio button, and on the indeterminate check box it leaves a
            // definite state.
            Assert.Equal(true, Host.Value(Host.Find(root, "Large"), "Checked"));
            Assert.Equal(false, Host.Value(Host.Find(root, "Remember"), "Indeterminate"));
        }

        [Fact]
        public void SetAndClearToggleUntilTheStateHolds()
        {
            CaptureElement first = Load(), root;

            // Host.Command wraps a single command for the named element. Set on the indeterminate
            // Remember returns -521 and then 0.
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "Remember", "Set", null));
            Assert.Equal(true, Host.Value(Host.Find(root, "Remember"), "Checked"));

            CaptureConfiguration configuration = new CaptureConfiguration();
            configuration.AddControlCommand(Host.Find(first, "Remember").ControlID, "Clear", null);
            configuration.AddControlCommand(Host.Find(first, "Bold").ControlID, "Clear", null);
            // Clear runs on both Remember and the On-state Bold. The value passed was null, yet
            // afterwards each command's Value is expected to read Clear, and the commands keep
            // their names.
            Assert.Equal(new[] { -521, -521, 0 }, Host.Capture(configuration, out root));
            Assert.All(configuration.Commands, command => Assert.Equal("Clear", command.Value));
            Assert.Equal(false, Host.Value(Host.Find(root, "Remember"), "Checked"));
            Assert.Equal(false, Host.Value(Host.Find(root, "Bold"), "Checked"));
        }

        [Fact]
        public void CommandsThatTheButtonCannotPerformFail()
        {
            // Loading with enabled false disables Save and Remember. The test expects -327 for
            // Click on Inert, which has no pattern, and on the disabled Save; -328 for Set on
            // Save, which cannot toggle, and on the disabled Remember; and -329 for Clear on the
            // radio button. A failing command returns only its code, without the trailing 0.
            CaptureElement first = Load(enabled: false), root;

            Assert.Equal(new[] { -327 }, Host.Command(first, out root, "Inert", "Click", null));
            Assert.Equal(new[] { -327 }, Host.Command(first, out root, "Save", "Click", null));
            Assert.Equal(new[] { -328 }, Host.Command(first, out root, "Save", "Set", null));
            Assert.Equal(new[] { -328 }, Host.Command(first, out root, "Remember", "Set", null));
            Assert.Equal(new[] { -329 }, Host.Command(first, out root, "Large", "Clear", null));
        }
    }
}
