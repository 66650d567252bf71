/*
 * Models a spin box. It reports its base class's range values and supports a "SetValue" control
 * command that parses the requested number and writes it through the range value pattern. A
 * successful set rewrites the command to "NoOp" in the capture configuration so it is not
 * replayed, and the handled-update code is returned. After filtering, the spinner copies text,
 * multiline, read-only and password properties from its first child edit box. It then hands its
 * button, toggle-button and text children to AdoptGrandChildrenOfAllChildrenByType.
 */
using System.Windows.Automation;
using Capture.DNET2;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight control for spin controls
    /// </summary>
    internal class SilverlightSpinner : SilverlightRangeBase
    {
        /// <summary>
        /// Passes true, so the base class adds Value, Maximum Value and Minimum Value.
        /// </summary>
        public SilverlightSpinner(SilverlightElementInfo elementInfo)
            : base(elementInfo, "SpinBox", true)
        {
        }

        /// <summary>
        /// Returns the base result, the handled-update code after a successful set, or an error
        /// code. The loop stops at the first SetValue command that leaves a nonzero code.
        /// </summary>
        public override int PerformControlCommands(nint captureConfigHandle)
        {
            int errorCode = base.PerformControlCommands(captureConfigHandle);

            if (errorCode == 0)
            {
                // SetValue works for changing the value of all Silverlight controls that support the value pattern
                AddSupportedControlCommand("SetValue");

                // The commands are fetched for this control's ID after SetValue has been announced
                // as supported.
                ArrayList controlCommands = CaptureConfiguration.GetControlCommandInfo(this.controlID, captureConfigHandle);
                if (controlCommands.Count > 0)
                {
                    foreach (ControlCommandInfo controlCommand in controlCommands)
                    {
                        if (controlCommand.Name == "SetValue")
                        {
                            // Play the Control Command
                            string valueString = controlCommand.Value.ToString();

                            // The parsed value is used only if errorCode is still 0 after parsing.
                            double valueToSetTo = -1;
                            try
                            {
                                // double.Parse uses the current culture, so "1.5" raises
                                // FormatException where the decimal separator is a comma, which
                                // maps to the invalid-value code.
                                valueToSetTo = double.Parse(valueString);
                            }
                            catch (ArgumentNullException)
                            {
                                errorCode = ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE;
                            }
                            catch (FormatException)
                            {
                                errorCode = ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE;
                            }
                            catch (OverflowException)
                            {
                                errorCode = ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE;
                            }

                            // try to set value
                            if (errorCode == 0)
                            {
                                // The pattern is fetched again here instead of using the values
                                // read in the constructor.
                                RangeValuePattern rangeValuePattern = this.GetRangeValuePattern();
                                if (rangeValuePattern != null)
                                {
                                    try
                                    {
                                        rangeValuePattern.SetValue(valueToSetTo);

                                        // If playback completes successfully then we will force the Control Command to NoOp so command
                                        // re-invokation doesn't happen
                                        CaptureConfiguration.UpdateControlCommand(captureConfigHandle, controlCommand,
                                            "NoOp",
                                            "SetValue", "STRING");

                                        // we don't need to have the control get stimuluses to this particular Control Command playback
                                        errorCode = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        // A value outside the control's range gets its own code;
                                        // any other failure while setting maps to the generic
                                        // failed-set code.
                                        errorCode = ErrorCodes.CAPTURE_ERROR_SETVALUE_OUT_OF_RANGE;
                                    }
                                    catch (Exception)
                                    {
                                        errorCode = ErrorCodes.CAPTURE_ERROR_FAILED_SETVALUE;
                                    }
                                }
                                else
                                {
                                    // A spinner without the range value pattern cannot take the
                                    // value.
                                    errorCode = ErrorCodes.CAPTURE_ERROR_FAILED_SETVALUE;
                                }
                            }

                            if (errorCode != 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Copies its edit-box properties from the first SilverlightEdit child only. With no such
        /// child, the text stays empty and the three flags stay false.
        /// </summary>
        protected override int DoPostCollectFiltering(nint captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);

            if (errorCode == 0)
            {
                string text = "";
                bool multipleLines = false;
                bool readOnly = false;
                bool password = false;

                foreach (CaptureElement child in childControls)
                {
                    SilverlightEdit edit = child as SilverlightEdit;
                    if (edit != null)
                    {
                        CapturedProperty property = edit.GetProperty("Text");
                        if (property != null)
                        {
                            text = (string)property.PropertyValue;
                        }

                        property = edit.GetProperty("Multiple Lines");
                        if (property != null)
                        {
                            multipleLines = (bool)property.PropertyValue;
                        }

                        property = edit.GetProperty("Read Only");
                        if (property != null)
                        {
                            readOnly = (bool)property.PropertyValue;
                        }

                        property = edit.GetProperty("Password");
                        if (property != null)
                        {
                            password = (bool)property.PropertyValue;
                        }

                        // Marks the copied edit box as a constituent of the spinner.
                        edit.AddProperty("Constituent", true, true);

                        break;
                    }
                }

                this.AddProperty("Text", false, text);
                this.AddProperty("Multiple Lines", false, multipleLines);
                this.AddProperty("Read Only", false, readOnly);
                this.AddProperty("Password", false, password);

                // Runs after the edit properties are copied: children of these three types are
                // passed to AdoptGrandChildrenOfAllChildrenByType.
                AdoptGrandChildrenOfAllChildrenByType(new List<Type> { typeof(SilverlightButton), typeof(SilverlightToggleButton), typeof(SilverlightText) });
            }

            return errorCode;
        }
    }
}
