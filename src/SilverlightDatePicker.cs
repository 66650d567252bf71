/*
 * Captures a Silverlight date picker and carries out SetDate and SetDateTime commands on it.
 * CollectInformation parses the automation name into date and time strings, PerformControlCommands
 * parses each command's arguments and calls SetDateImpl, and DoPostCollectFiltering flattens inner
 * edit boxes, buttons and labels and moves calendar focus onto the picker. SetDateImpl first
 * focuses the picker or its inner edit box, expands it and delegates to the inner calendar, always
 * trying to collapse afterwards; if that path ends with the unknown error code, it falls back to
 * writing a formatted string through the value pattern.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Definition of the SilverlightDatePicker type.
    /// Date Picker features substructure.
    /// </summary>
    internal class SilverlightDatePicker : SilverlightElement
    {
        /// <summary>
        /// Constructor for SilverlightDatePicker containing the element information object.
        /// </summary>
        /// <param name="elementInfo">AutomationElement information.</param>
        public SilverlightDatePicker( SilverlightElementInfo elementInfo )
            : base( elementInfo, "DateTimePicker" )
        {
        }

        /// <summary>
        /// Collects the parent properties.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        public override int CollectInformation( IntPtr captureConfigHandle )
        {
            // Picker properties are added only when base collection succeeded.
            int returnCode = base.CollectInformation( captureConfigHandle );
            if( returnCode == 0 )
            {
                DateTime dt = DateTime.Today;
                var dateString = string.Empty;
                var timeString = string.Empty;
                var textString = this.UIAName;
                // Range bounds are fixed to DateTime's full range, formatted in the current
                // culture's short date pattern.
                var rangeMinimumDateString = DateTime.MinValue.ToShortDateString();
                var rangeMaximumDateString = DateTime.MaxValue.ToShortDateString();
                // An empty name leaves Date and Time empty, while Text still carries the name.
                if( this.UIAName.Length > 0 )
                {
                    try
                    {
                        // Parsing uses the current culture; a name that does not parse leaves both
                        // date and time strings empty instead of failing collection.
                        dt = DateTime.Parse( this.UIAName );
                        dateString = dt.ToShortDateString();
                        timeString = dt.ToLongTimeString();
                    }
                    catch( ArgumentException )
                    {
                        // ignore.
                    }
                    catch( System.FormatException )
                    {
                        // ignore.
                    }
                }
                this.AddProperty( "Date", false, dateString );
                this.AddProperty( "Time", false, timeString );
                // Text keeps the raw automation name whether or not it parsed as a date.
                this.AddProperty( "Text", false, textString );
                this.AddProperty( "Minimum Date", false, rangeMinimumDateString );
                this.AddProperty( "Maximum Date", false, rangeMaximumDateString );
            }
            return returnCode;
        }

        /// <summary>
        /// Performs Date Picker specific control commands.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        public override int PerformControlCommands( IntPtr captureConfigHandle )
        {
            int returnCode = base.PerformControlCommands( captureConfigHandle );
            if( returnCode == 0 )
            {
                // SetTime is advertised as supported alongside the two date commands.
                this.AddSupportedControlCommand( "SetDate" );
                this.AddSupportedControlCommand( "SetTime" );
                this.AddSupportedControlCommand( "SetDateTime" );
                // Commands are handled in configured order; the loop ends at the first one that
                // returns a nonzero code.
                var relativeControlCommands = CaptureConfiguration.GetControlCommandInfo( this.controlID, captureConfigHandle );
                foreach( ControlCommandInfo requestableCommand in relativeControlCommands )
                {
                    var shouldSetDate = requestableCommand.Name == "SetDate";
                    var shouldSetDateTime = requestableCommand.Name == "SetDateTime";
                    var shouldSetTime = requestableCommand.Name == "SetTime";

                    if( shouldSetDate || shouldSetDateTime )
                    {
                        var valueToSet = DateTime.Now;
                        // In both branches the range and unknown codes are given the same value,
                        // so SetDateImpl treats a calendar failure the same way as an exception.
                        int setOutOfRangeErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;
                        int setUnknownErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;

                        if( shouldSetDate )
                        {
                            // A nonzero parse result skips SetDateImpl and ends the loop with that
                            // code.
                            returnCode = requestableCommand.ParseSetDateArgs( ref valueToSet );
                            setOutOfRangeErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;
                            setUnknownErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;
                        }
                        else // must be "SetDateTime")
                        {
                            returnCode = requestableCommand.ParseSetDateTimeArgs( ref valueToSet );
                            setOutOfRangeErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT;
                            setUnknownErrorCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT;
                        }

                        if( returnCode == 0 )
                        {
                            returnCode = this.SetDateImpl( valueToSet, setOutOfRangeErrorCode, setUnknownErrorCode );
                        }
                    }
                    else if( shouldSetTime )
                    {
                        var valueToSet = DateTime.Now;
                        // A successfully parsed time produces the resolution-finished code, which
                        // the next step turns into a NoOp.
                        returnCode = requestableCommand.ParseSetTimeArgs( ref valueToSet );
                        if( returnCode == 0 )
                        {
                            // Guessing at this piece. Seems like a Date/Time picker would allow setting a time independently. Of course, one
                            // could argue that all of the date pickers in IE5.5 were time pickers simply by having said time.
                            returnCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED;
                        }
                    }

                    if( returnCode == Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED )
                    {
                        // A finished command is rewritten as NoOp, carrying its original name as
                        // the value, so it is not applied again.
                        CaptureConfiguration.UpdateControlCommand( captureConfigHandle, requestableCommand, "NoOp", requestableCommand.Name, "STRING" );
                    }

                    // The resolution-finished code is nonzero too, so a successful set also ends
                    // the loop and is returned to the caller.
                    if( returnCode != 0 )
                    {
                        break;
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Implements post-collection filtering in the main traversal and serialization.
        /// </summary>
        /// <param name="captureConfigHandle">RunConfig configuration handle.</param>
        /// <returns>0 on success, error code on error.</returns>
        protected override int DoPostCollectFiltering( IntPtr captureConfigHandle )
        {
            int returnCode = base.DoPostCollectFiltering( captureConfigHandle );
            if( returnCode == 0 )
            {
                // Inner edit boxes and push buttons are adopted from child containers so the focus
                // check below sees them as direct children.
                var innerButtons = new List<SilverlightElement>( this.AdoptGrandChildrenOfAllChildrenByArchetype( new string[] { "EditBox", "PushButton" } ) );
                var innerLabels = new List<SilverlightElement>( this.AdoptGrandChildrenOfAllChildrenByArchetype( new string[] { "Label" } ) );
                var popupHasFocus = false;
                foreach( CaptureElement childControl in this.childControls )
                {
                    // Only the first Calendar child is processed; the break below skips any later
                    // ones.
                    if( childControl.GetArchetype() == "Calendar" )
                    {
                        var calendarControl = childControl;
                        var calendarFocusedProperty = calendarControl.GetProperty( "Focused" );
                        if( calendarFocusedProperty != null )
                        {
                            // The cast assumes Focused holds a bool; a focused calendar passes its
                            // focus to the picker below.
                            popupHasFocus = (bool)calendarFocusedProperty.PropertyValue;
                            if( popupHasFocus )
                            {
                                // Let the buttons or labels inside handle the focus, allow the popup itself to be unfocused to
                                // indicate that its children are focused.
                                calendarControl.RemoveProperty( "Focused" );
                                calendarControl.AddProperty( "Focused", false, false );
                            }
                        }

                        // The calendar is marked as a constituent of the picker and is clipped by
                        // the root Silverlight element instead of by the picker itself.
                        calendarControl.RemoveProperty( "Constituent" );
                        calendarControl.AddProperty( "Constituent", true, true );

                        calendarControl.RemoveProperty( "Clipping Parent" );
                        calendarControl.AddProperty( "Clipping Parent", true, this.ElementInfo.RootSilverlightElementControlId );
                        break;
                    }
                }

                // An element counts as focused only when it has a Focused property whose value is
                // true.
                Predicate<SilverlightElement> findFocusedControl = ( SilverlightElement se ) =>
                {
                    var fromProperty = se.GetProperty( "Focused" );
                    var foundMatch = ( fromProperty != null ) && ( (bool)fromProperty.PropertyValue );
                    return foundMatch;
                };
                var controlIndexInButtons = innerButtons.FindIndex( findFocusedControl );
                var controlIndexInLabels = innerLabels.FindIndex( findFocusedControl );
                // Focus in any adopted button, edit box or label, or in the calendar, marks the
                // whole picker as focused.
                if( ( controlIndexInButtons != -1 ) || ( controlIndexInLabels != -1 ) || popupHasFocus )
                {
                    // Inner button has focus or the popup itself does not have focus inside the date picker.
                    this.RemoveProperty( "Focused" );
                    this.AddProperty( "Focused", false, true );
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Tries to set the date through the inner calendar and returns the resolution-finished
        /// code on success, the range code when the calendar refuses, or the unknown code on an
        /// exception, in which case the value-pattern fallback below may still succeed.
        /// </summary>
        private int SetDateImpl( DateTime dateToSet, int rangeErrorCode, int unknownErrorCode )
        {
            int returnCode = 0;
            // This level of complexity seems simply untenable. However, as we have no explicit grounds, nor any hottable to query these
            // properties from, we need to do this "strongly enough" to handle all cases. Therefore we try to set or jump in through all
            // arenas of possibility.
            try
            {
                // A focusable picker gets focus itself; otherwise the first focusable Edit child
                // is focused, if any.
                if( this.IsKeyboardFocusable )
                {
                    // This is for the "ridiculous date picker"
                    this.ElementInfo.AutomationElement.SetFocus();
                }
                else
                {
                    var innerEditBox = this.ElementInfo.AutomationElement.FindFirst( TreeScope.Children, new AndCondition( new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Edit ), new PropertyCondition( AutomationElement.IsKeyboardFocusableProperty, true ) ) );
                    if( innerEditBox != null )
                    {
                        // This is for an IE5.5 date picker...
                        innerEditBox.SetFocus();
                    }
                }
                // If the pattern is missing and the access throws, the outer catch sets the
                // unknown code and the fallback path runs.
                var expandCollapsePattern = this.GetExpandCollapsePattern();
                try
                {
                    // Expand is called only when collapsed, so an already open picker is left as
                    // it is before the calendar search.
                    if( expandCollapsePattern.Current.ExpandCollapseState == ExpandCollapseState.Collapsed )
                    {
                        // Back to the easy stuff
                        expandCollapsePattern.Expand();
                    }

                    var innerCalendar = this.ElementInfo.AutomationElement.FindFirst( TreeScope.Descendants, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Calendar ) );
                    // The calendar helper does the actual date selection; a false result means the
                    // date could not be set and yields the range code.
                    if( SilverlightCalendar.PerformSetDateControlCommandImpl( innerCalendar, dateToSet, false ) )
                    {
                        returnCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED;
                    }
                    else
                    {
                        returnCode = rangeErrorCode;
                    }
                }
                finally
                {
                    try
                    {
                        // Collapse is attempted after every expand attempt, and any exception from
                        // it is ignored so it cannot replace the code chosen above.
                        expandCollapsePattern.Collapse();
                    }
#pragma warning disable 168
                    catch( Exception collapseEx )
                    {
                    }
#pragma warning restore 168
                }
            }
#pragma warning disable 168
            catch( Exception setFocusEx )
            {
                returnCode = unknownErrorCode;
            }
#pragma warning restore 168
            // Because both codes are equal for every caller shown, a calendar refusal also reaches
            // this fallback.
            if( returnCode == unknownErrorCode )
            {
                try
                {
                    // This is for a TimeFormatString style descendant restrictive value editor.
                    // Just be content to set the value out from under it...
                    var valuePattern = this.GetValuePattern();
                    // A read-only value pattern leaves the error code unchanged.
                    if( !valuePattern.Current.IsReadOnly )
                    {
                        var innerEditBox = this.ElementInfo.AutomationElement.FindFirst( TreeScope.Children, new AndCondition( new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Edit ), new PropertyCondition( AutomationElement.IsKeyboardFocusableProperty, true ) ) );
                        if( innerEditBox != null )
                        {
                            var innerText = innerEditBox.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Text ) );
                            if( innerText != null )
                            {
                                var currentName = innerText.Current.Name;
                                // The inner text is read as a format string with surrounding angle
                                // brackets trimmed; an empty result skips setting the value.
                                var dateFormat = currentName.Trim( new char[] { '<', '>' } );
                                if( dateFormat.Length > 0 )
                                {
                                    // The date is formatted with that format string and written
                                    // through the value pattern in one call.
                                    var stringToSet = dateToSet.ToString( dateFormat );
                                    valuePattern.SetValue( stringToSet );
                                    returnCode = Capture.DNET2.ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED;
                                }
                            }
                        }
                    }
                }
#pragma warning disable 168
                catch( Exception ivf )
                {
                    // Any exception during the fallback, such as a missing value pattern or an
                    // invalid format string, keeps the unknown code.
                    returnCode = unknownErrorCode;
                }
#pragma warning restore 168
            }

            return returnCode;
        }
    }
}
