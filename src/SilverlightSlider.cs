using System;
using System.Windows.Automation;

/// <summary>
/// Represents an instance of an Silverlight Slider that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight Slider element 
    /// </summary>
    internal class SilverlightSlider
    : SilverlightRangeBase
    {
        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightSlider (SilverlightElementInfo elementInfo)
            : base (elementInfo, "Slider", true)
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight Slider
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            int result = base.CollectInformation (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                System.Windows.Automation.OrientationType ot = this.ElementInfo.AutomationElement.Current.Orientation;
                string orientation = ot.ToString ();
                if (ot == OrientationType.None || string.IsNullOrEmpty (orientation))
                    orientation = OrientationType.Horizontal.ToString ();

                AddProperty (DNET2.Semantics.Orientation,
                    false,
                    orientation);
            }

            return result;
        }

        /// <summary>
        /// Handles execution of native control commands for this Silverlight Slider
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int PerformControlCommands (IntPtr captureConfigHandle)
        {
            int result = base.PerformControlCommands (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                AddSupportedControlCommand (Capture.DNET2.Semantics.SetValue);

                // retrieve any control commands that may exist and apply them
                System.Collections.ArrayList commands = Capture.DNET2.CaptureConfiguration.GetControlCommandInfo (
                    this.controlID, captureConfigHandle);

                if (commands.Count > 0)
                {
                    foreach (Capture.DNET2.ControlCommandInfo commandInfo in commands)
                    {
                        if (commandInfo.Name == Capture.DNET2.Semantics.SetValue)
                        {
                            object value = commandInfo.Value;
                            string valueStr = Convert.ToString (value);

                            double valueToSet = -1;
                            try
                            {
                                valueToSet = double.Parse (valueStr);
                            }
                            catch (ArgumentNullException) { result = DNET2.ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE; }
                            catch (FormatException) { result = DNET2.ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE; }
                            catch (OverflowException) { result = DNET2.ErrorCodes.CAPTURE_ERROR_SETVALUE_INVALID_VALUE; }

                            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
                            {
                                RangeValuePattern pattern = GetRangeValuePattern ();
                                if (pattern != null)
                                {
                                    try
                                    {
                                        pattern.SetValue (valueToSet);

                                        Capture.DNET2.CaptureConfiguration.UpdateControlCommand (
                                            captureConfigHandle, commandInfo, Capture.DNET2.Semantics.NoOp,
                                            Capture.DNET2.Semantics.SetValue, "STRING");

                                        result = Capture.DNET2.ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                                    }
                                    catch (System.ArgumentOutOfRangeException)
                                    {
                                        result = DNET2.ErrorCodes.CAPTURE_ERROR_SETVALUE_OUT_OF_RANGE;
                                    }
                                    catch (System.Exception)
                                    {
                                        result = DNET2.ErrorCodes.CAPTURE_ERROR_FAILED_SETVALUE;
                                    }
                                }
                                else
                                    result = DNET2.ErrorCodes.CAPTURE_ERROR_FAILED_SETVALUE;
                            }
                        }

                        if (result != Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This is the last step taken during capture will potentially use logic gathered from other 
        /// child controls or itself to alter how the control is captured.
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        protected override int DoPostCollectFiltering (IntPtr captureConfigHandle)
        {
            int result = base.DoPostCollectFiltering (captureConfigHandle);
            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                AdoptGrandChildrenOfAllChildrenByType (
                    typeof (SilverlightRepeatButton),
                    typeof (SilverlightThumb)
                    );
            }

            return result;
        }
    }
}
