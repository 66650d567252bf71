/*
 * Tests calendar and date-picker capture. Helpers build XML for a March 2026 calendar whose day
 * buttons are named with their long date, and for a DatePicker combo box whose popup holds such a
 * calendar. Tests load the XML through Host and check the captured Date, Start Date, End Date,
 * Time and focus values. They then run SetDate, SetDateRange, SetDateTime and SetTime, and verify
 * the outcome through the returned codes and by reading SelectionItemPattern or ValuePattern from
 * the automation tree under Host.SilverlightWindow. Expected strings are built with the current
 * culture, so they match the names the helpers produce in any locale.
 */
using System;
using System.Linq;
using System.Windows.Automation;
using Capture.DNET2;
using Xunit;

namespace Capture.Silverlight.Tests
{
    public class CalendarTests
    {
        /// <summary>
        /// Builds a button element that has an InvokePattern by default; content replaces that
        /// whole pattern list.
        /// </summary>
        private static string Button(string automationId, string className, string name, string content = "<InvokePattern />")
        {
            return "<Element ControlType='Button' AutomationId='" + automationId + "' ClassName='" + className + "' Name='" + name + "'>" + content + "</Element>";
        }

        /// <summary>
        /// Day buttons have an empty AutomationId, class CalendarDayButton, a long date name and a
        /// SelectionItemPattern. The single '&lt;Element ' in the button string receives the
        /// HasKeyboardFocus attribute.
        /// </summary>
        private static string Day(int day, string focused = "false")
        {
            return Button(string.Empty, "CalendarDayButton", LongName(day), "<SelectionItemPattern />")
                .Replace("<Element ", "<Element HasKeyboardFocus='" + focused + "' ");
        }

        /// <summary>
        /// A calendar named for a day of March 2026, on the decade 2020 - 2029, showing the days given.
        /// </summary>
        private static string Calendar(int namedDay, string days, bool nextButton = true)
        {
            // Element order: Previous, the decade header, Next (left out when nextButton is
            // false), the year and month buttons, then the days in the order given, then the month
            // caption. The calendar's own Name is the long name of namedDay.
            return "<Element ControlType='Calendar' ClassName='Calendar' AutomationId='cal' Name='" + LongName(namedDay) + "'>" +
                "<MultipleViewPattern CurrentView='0' /><SelectionPattern CanSelectMultiple='true' />" +
                Button("PreviousButton", "Button", "Previous") + Button("HeaderButton", "Button", "2020 - 2029") +
                (nextButton ? Button("NextButton", "Button", "Next") : string.Empty) +
                Button(string.Empty, "CalendarButton", "2026") + Button(string.Empty, "CalendarButton", "Mar") + days +
                "<Element ControlType='Text' Name='March 2026' /></Element>";
        }

        private static string DatePicker(string name)
        {
            // Builds a collapsed DatePicker whose DateText editor holds name as its value and
            // whose Popup window holds a calendar named for 1 March with days 1 and 2.
            return "<Element ControlType='ComboBox' ClassName='DatePicker' Name='" + name + "'>" +
                "<ExpandCollapsePattern ExpandCollapseState='Collapsed' />" +
                "<Element ControlType='Edit' Name='DateText' IsKeyboardFocusable='true'><ValuePattern Value='" + name + "' /></Element>" +
                "<Element ControlType='Button' ClassName='Button' Name='Show calendar'><InvokePattern /></Element>" +
                "<Element ControlType='Text' Name='Date:' />" +
                "<Element ControlType='Window' ClassName='Popup'>" + Calendar(1, Day(1) + Day(2)) + "</Element></Element>";
        }

        private static bool IsSelected(string name)
        {
            // Reads the selection state of a day button, found by its long name, from the
            // automation tree of the Silverlight window rather than from a capture. A missing day
            // leaves day null, and the pattern lookup then throws.
            AutomationElement day = AutomationElement.FromHandle(new IntPtr(Host.SilverlightWindow))
                .FindFirst(TreeScope.Descendants, new AndCondition(new PropertyCondition(AutomationElement.NameProperty, name),
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button)));
            object pattern;
            day.TryGetCurrentPattern(SelectionItemPattern.Pattern, out pattern);
            return ((SelectionItemPattern)pattern).Current.IsSelected;
        }

        private static string LongName(int day)
        {
            // Uses the current culture. For example, day 2 in an English culture gives 'Monday,
            // March 2, 2026'.
            return new DateTime(2026, 3, day).ToString("dddd, MMMM d, yyyy");
        }

        private static string Short(int day)
        {
            // The captured Date values are compared against these short date strings.
            return new DateTime(2026, 3, day).ToShortDateString();
        }

        [Fact]
        public void CapturesTheCalendarDateAdoptingItsParts()
        {
            // Child 0 of the root is the calendar, which is named for day 2 and has day 2 focused.
            CaptureElement calendar = Host.Child(Host.Load(Calendar(2, Day(1) + Day(2, "true"))), 0);

            Assert.Equal("Calendar", calendar.GetArchetype());
            Assert.Equal(Short(2), Host.Value(calendar, "Date"));
            Assert.Equal(Short(2), Host.Value(calendar, "Start Date"));
            // The buttons and text inside are absorbed into the calendar, leaving it with no
            // children, and the focused day makes the calendar itself Focused.
            Assert.Empty(calendar.Children);
            Assert.Equal(true, Host.Value(calendar, "Focused"));
            Assert.Equal(new[] { "SetDate", "SetDateRange" }, calendar.SupportedControlCommands);
        }

        [Fact]
        public void SetDateSelectsAShownDayAndChecksTheCalendarsName()
        {
            CaptureElement first = Host.Load(Calendar(1, Day(1) + Day(2))), root;
            // SetDate takes a yyyy-MM-dd value. Day 2 is shown, so the command returns -521 and
            // then 0.
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "cal", "SetDate", "2026-03-02"));
            Assert.True(IsSelected(LongName(2)));
            Assert.Equal(Short(2), Host.Value(Host.Child(root, 0), "Date"));

            // Day 5 has no button in this calendar, so the command fails alone with -302.
            Assert.Equal(new[] { -302 }, Host.Command(first, out root, "cal", "SetDate", "2026-03-05"));
        }

        [Fact]
        public void SetDateRangeAddsTheDaysUpToTheEndDate()
        {
            CaptureElement root;
            // The start and end dates are separated by a semicolon. A range from the 1st to the
            // 3rd over days 1 to 4 leaves Start Date on the 1st, End Date on the 3rd, and day 4
            // unselected.
            Assert.Equal(new[] { -521, 0 }, Host.Command(Host.Load(Calendar(1, Day(1) + Day(2) + Day(3) + Day(4))), out root, "cal", "SetDateRange", "2026-03-01;2026-03-03"));

            CaptureElement calendar = Host.Child(root, 0);
            Assert.Equal(Short(1), Host.Value(calendar, "Start Date"));
            Assert.Equal(Short(3), Host.Value(calendar, "End Date"));
            Assert.False(IsSelected(LongName(4)));
        }

        [Fact]
        public void SetDateRangePagesOnWhenTheEndDateIsNotShownAfterTheStart()
        {
            // Days are listed 3 then 2, so the end date's button comes before the start's in the
            // tree. With a Next button the command still succeeds and day 3 ends up selected;
            // without one it fails with -305.
            CaptureElement first = Host.Load(Calendar(2, Day(3) + Day(2))), root;
            Assert.Equal(new[] { -521, 0 }, Host.Command(first, out root, "cal", "SetDateRange", "2026-03-02;2026-03-03"));
            Assert.True(IsSelected(LongName(3)));

            first = Host.Load(Calendar(2, Day(3) + Day(2), nextButton: false));
            Assert.Equal(new[] { -305 }, Host.Command(first, out root, "cal", "SetDateRange", "2026-03-02;2026-03-03"));
        }

        [Fact]
        public void SetDateRejectsWhatIsNotADate()
        {
            CaptureElement root;
            // Text that does not parse as a date returns only the incorrect-date-format code.
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT },
                Host.Command(Host.Load(Calendar(2, Day(2))), out root, "cal", "SetDate", "the second"));
        }

        [Fact]
        public void CapturesTheDatePickerWithItsCalendarAsAConstituent()
        {
            // The time of day checks that the picker splits the editor's full date-time text into
            // separate Date and Time values.
            DateTime date = new DateTime(2026, 3, 1, 10, 30, 0);
            // The text is formatted with CurrentCulture, as the expected Date and Time strings
            // are.
            CaptureElement root = Host.Load(DatePicker(date.ToString(System.Globalization.CultureInfo.CurrentCulture)));

            CaptureElement picker = Host.Child(root, 0);
            Assert.Equal("DateTimePicker", picker.GetArchetype());
            Assert.Equal(date.ToShortDateString(), Host.Value(picker, "Date"));
            Assert.Equal(date.ToLongTimeString(), Host.Value(picker, "Time"));
            // The popup's calendar is the picker's only child. It is marked Constituent, and its
            // clipping parent is the root capture.
            Assert.Equal(new[] { "Calendar" }, Host.Archetypes(picker));
            CaptureElement calendar = Host.Child(picker, 0);
            Assert.Equal(true, Host.Value(calendar, "Constituent"));
            Assert.Equal(root.ControlID, Host.Value(calendar, "Clipping Parent"));
            Assert.Equal(false, Host.Value(picker, "Focused"));
        }

        [Theory]
        [InlineData("SetDate", "2026-03-02")]
        [InlineData("SetDateTime", "2026-03-02 09:15")]
        public void SetDateSetsTheInnerCalendarAndBecomesNoOp(string command, string value)
        {
            // The picker's name is not a date, yet SetDate and SetDateTime are expected to reach
            // the popup calendar and select day 2.
            CaptureElement first = Host.Load(DatePicker("Pick a date"));
            CaptureConfiguration configuration = new CaptureConfiguration();
            configuration.AddControlCommand(Host.Child(first, 0).ControlID, command, value);

            CaptureElement root;
            // Both variants end with the resolution-finished code and 0, and the command is
            // renamed NoOp.
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED, 0 }, Host.Capture(configuration, out root));
            Assert.Equal("NoOp", configuration.Commands[0].Name);
            Assert.True(IsSelected(LongName(2)));
            Assert.Equal(Short(2), Host.Value(Host.Child(root, 0), "Date"));
            // After the command the picker is expected to report Focused, unlike the picker on
            // first load.
            Assert.Equal(true, Host.Value(Host.Child(root, 0), "Focused"));
        }

        [Fact]
        public void SetDateTimeWithoutACalendarSetsTheValueInTheEditorsFormat()
        {
            // This combo box is marked only by its localized type 'date picker' and has no
            // calendar. Its editor holds a Text whose name, escaped as &lt; and &gt;, gives the
            // format M/d/yyyy HH:mm in angle brackets.
            CaptureElement first = Host.Load("<Element ControlType='ComboBox' LocalizedControlType='date picker' Name='When'><ValuePattern Value='' />" +
                "<Element ControlType='Edit' IsKeyboardFocusable='true'><Element ControlType='Text' Name='&lt;M/d/yyyy HH:mm&gt;' /></Element></Element>"), root;

            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED, 0 }, Host.Command(first, out root, "When", "SetDateTime", "2015-11-20 09:05"));
            object pattern;
            AutomationElement.FromHandle(new IntPtr(Host.SilverlightWindow))
                .FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.NameProperty, "When")).TryGetCurrentPattern(ValuePattern.Pattern, out pattern);
            // The value written follows that format: 2015-11-20 09:05 becomes 11/20/2015 09:05 in
            // a culture whose date separator is '/'.
            Assert.Equal(new DateTime(2015, 11, 20, 9, 5, 0).ToString("M/d/yyyy HH:mm"), ((ValuePattern)pattern).Current.Value);
        }

        [Fact]
        public void DatePickerCommandsRejectBadValuesAndSetTimeBecomesNoOp()
        {
            CaptureElement first = Host.Load(DatePicker("Pick a date")), root;

            // Each bad value fails with its own format code and no trailing 0, while SetTime is
            // accepted and finishes.
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT }, Host.Command(first, out root, "Pick a date", "SetDate", "soon"));
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT }, Host.Command(first, out root, "Pick a date", "SetDateTime", "later"));
            Assert.Equal(new[] { ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED, 0 }, Host.Command(first, out root, "Pick a date", "SetTime", "09:15"));
        }
    }
}
