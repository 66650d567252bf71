/*
 * Checks how SilverlightCaptureModule, driven through Host, captures edit boxes and range controls
 * such as spin boxes, sliders and progress bars, and how their SetText and SetValue commands act.
 * Each fact loads one of two element fragments into the Silverlight window and captures it. It
 * then looks elements up by name and compares their captured properties, child archetypes and
 * supported commands. Command facts capture once to get control IDs, then capture again with the
 * commands. A command that is carried out yields two pass results, -521 and then 0, because Host
 * repeats a capture while a pass asks for another. A refused command ends after one pass with its
 * error code.
 */
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class EditAndRangeTests
    {
        /// <summary>
        /// Notes is a 60-pixel-tall edit with text and a ScrollViewer pane holding a Text child.
        /// Code is a 20-pixel-tall password edit with an empty, read-only value. The facts expect
        /// Notes to be multi-line and Code not.
        /// </summary>
        private const string Edits =
            "<Element ControlType='Edit' Name='Notes' BoundingRectangle='10,10,200,60'><ValuePattern Value='first line' />" +
            "<Element ControlType='Pane' ClassName='ScrollViewer'><Element ControlType='Text' Name='inner' /></Element></Element>" +
            "<Element ControlType='Edit' Name='Code' IsPassword='true' BoundingRectangle='10,80,200,20'><ValuePattern Value='' IsReadOnly='true' /></Element>";

        /// <summary>
        /// Count is a spinner holding an edit and two buttons. Volume is a slider with a repeat
        /// button, a thumb and no Orientation attribute. Level is a vertical slider and Progress a
        /// progress bar, and each of these four carries RangeValuePattern values.
        /// </summary>
        private const string Ranges =
            "<Element ControlType='Spinner' Name='Count'><RangeValuePattern Value='5' Minimum='0' Maximum='10' />" +
            "<Element ControlType='Edit' Name='CountText' BoundingRectangle='0,0,40,20'><ValuePattern Value='5' IsReadOnly='true' /></Element>" +
            "<Element ControlType='Button' ClassName='Button' Name='Up'><InvokePattern /><Element ControlType='Text' Name='+' /></Element>" +
            "<Element ControlType='Button' ClassName='Button' Name='Down'><InvokePattern /></Element></Element>" +
            "<Element ControlType='Slider' Name='Volume'><RangeValuePattern Value='0.25' Minimum='0' Maximum='1' />" +
            "<Element ControlType='Button' ClassName='RepeatButton' Name='Less'><Element ControlType='Text' Name='-' /></Element>" +
            "<Element ControlType='Thumb' Name='Knob' /></Element>" +
            "<Element ControlType='Slider' Name='Level' Orientation='Vertical'><RangeValuePattern Value='3' Minimum='1' Maximum='9' /></Element>" +
            "<Element ControlType='ProgressBar' Name='Progress'><RangeValuePattern Value='40' Minimum='0' Maximum='100' /></Element>";

        [Fact]
        public void CapturesEditBoxes()
        {
            CaptureElement root = Host.Load(Edits);

            CaptureElement notes = Host.Find(root, "Notes"), code = Host.Find(root, "Code");
            Assert.Equal("EditBox", notes.GetArchetype());
            Assert.Equal("first line", Host.Value(notes, "Text"));
            Assert.Equal(true, Host.Value(notes, "Multiple Lines"));
            Assert.Equal(false, Host.Value(notes, "Read Only"));
            // Only the inner Text remains as a child, captured as a Label. The ScrollViewer pane
            // between Notes and that Text does not appear among the children.
            Assert.Equal(new[] { "Label" }, Host.Archetypes(notes));
            Assert.Equal(new[] { "SetText" }, notes.SupportedControlCommands);
            Assert.Equal(false, Host.Value(code, "Multiple Lines"));
            Assert.Equal(true, Host.Value(code, "Read Only"));
            Assert.Equal(true, Host.Value(code, "Password"));
            // A read-only password box offers no commands at all, not even SetText.
            Assert.Empty(code.SupportedControlCommands);
        }

        [Fact]
        public void SetTextStoresTheValue()
        {
            CaptureElement root;
            // The first pass makes Host capture again and the second returns 0. The root of that
            // second pass shows the stored text.
            Assert.Equal(new[] { -521, 0 }, Host.Command(Host.Load(Edits), out root, "Notes", "SetText", "second line"));
            Assert.Equal("second line", Host.Value(Host.Find(root, "Notes"), "Text"));
        }

        [Fact]
        public void SetTextFailsOnAReadOnlyBoxAndWithoutAValue()
        {
            CaptureElement first = Host.Load(Edits), root;
            // Each refusal stops after a single pass, with its own code: one for the read-only box
            // and one for a missing (null) value.
            Assert.Equal(new[] { -339 }, Host.Command(first, out root, "Code", "SetText", "1234"));
            Assert.Equal(new[] { -338 }, Host.Command(first, out root, "Notes", "SetText", null));
        }

        [Fact]
        public void CapturesSpinBoxesSlidersAndProgressBars()
        {
            CaptureElement root = Host.Load(Ranges);

            CaptureElement spinBox = Host.Find(root, "Count");
            Assert.Equal("SpinBox", spinBox.GetArchetype());
            // Range values come back as doubles, so the pattern's 5 is compared as 5.0.
            Assert.Equal(5.0, Host.Value(spinBox, "Value"));
            Assert.Equal(10.0, Host.Value(spinBox, "Maximum Value"));
            Assert.Equal(0.0, Host.Value(spinBox, "Minimum Value"));
            // Text and Read Only come from the CountText edit's ValuePattern, not from the
            // spinner's range pattern.
            Assert.Equal("5", Host.Value(spinBox, "Text"));
            Assert.Equal(true, Host.Value(spinBox, "Read Only"));
            // The Up and Down buttons are not kept as children. Only the edit remains, and it is
            // marked Constituent.
            Assert.Equal(new[] { "EditBox" }, Host.Archetypes(spinBox));
            Assert.Equal(true, Host.Value(Host.Child(spinBox, 0), "Constituent"));

            CaptureElement volume = Host.Find(root, "Volume");
            Assert.Equal("Slider", volume.GetArchetype());
            Assert.Equal(0.25, Host.Value(volume, "Value"));
            // Volume has no Orientation attribute and is captured as Horizontal. Its repeat button
            // and thumb are dropped, which leaves it with no children.
            Assert.Equal("Horizontal", Host.Value(volume, "Orientation"));
            Assert.Empty(volume.Children);
            Assert.Equal("Vertical", Host.Value(Host.Find(root, "Level"), "Orientation"));
            Assert.Equal(new[] { "SetValue" }, Host.Find(root, "Level").SupportedControlCommands);

            CaptureElement progress = Host.Find(root, "Progress");
            Assert.Equal("ProgressBar", progress.GetArchetype());
            Assert.Equal(40.0, Host.Value(progress, "Value"));
            Assert.Equal(100.0, Host.Value(progress, "Maximum Value"));
        }

        [Theory]
        [InlineData("Count")]
        [InlineData("Level")]
        public void SetValueSetsTheRange(string name)
        {
            CaptureElement root;
            // The value 7 lies inside both ranges, 0 to 10 for Count and 1 to 9 for Level, and it
            // is read back as 7.0.
            Assert.Equal(new[] { -521, 0 }, Host.Command(Host.Load(Ranges), out root, name, "SetValue", 7));
            Assert.Equal(7.0, Host.Value(Host.Find(root, name), "Value"));
        }

        [Theory]
        [InlineData("Count")]
        [InlineData("Level")]
        public void SetValueRejectsWhatIsNotANumberOrOutOfRangeOrADisabledControl(string name)
        {
            CaptureElement first = Host.Load(Ranges), root;
            Assert.Equal(new[] { -315 }, Host.Command(first, out root, name, "SetValue", "seven"));
            // 20 exceeds both maxima, 10 and 9, so it is out of range for either control.
            Assert.Equal(new[] { -313 }, Host.Command(first, out root, name, "SetValue", 20));

            // The search text includes the closing quote, so Name='Count' does not also match
            // Name='CountText'. IsEnabled='false' therefore goes only onto the named control.
            first = Host.Load(Ranges.Replace("Name='" + name + "'", "Name='" + name + "' IsEnabled='false'"));
            Assert.Equal(new[] { -314 }, Host.Command(first, out root, name, "SetValue", 7));
        }
    }
}
