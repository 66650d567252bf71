using System.Collections;
using Capture.DNET2;
using System.Windows.Automation;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight editbox control
    /// </summary>
    internal class SilverlightEdit : SilverlightElement
    {
        private const int MINMULTILINEEDITHEIGHT = 46;
        private readonly ValuePattern valuePattern;
        private readonly bool readOnly;

        public SilverlightEdit(SilverlightElementInfo elementInfo)
            : base(elementInfo, "EditBox")
        {
            this.valuePattern = this.GetValuePattern();
            if (this.valuePattern != null)
            {
                this.readOnly = valuePattern.Current.IsReadOnly;
            }
        }

        public override int PerformControlCommands(nint captureConfigHandle)
        {
            int errorCode = base.PerformControlCommands(captureConfigHandle);

            if (errorCode == 0)
            {
                // This SetText command wouldn't be driller friendly -- and it wouldn't capture a series of changes
                // that would build up the edit box's text especially if the event was a RealTypeEvent.  However,
                // placing this SET_TEXT Control Command here allows the ultraCapture to determine whether or
                // not a UltraDriller would succeed in setting the text for an editbox or whether it would fail.
                // Otherwise, it would be possible to capture something that wouldn't be drillable.
                if (this.valuePattern != null && !this.readOnly)
                {
                    AddSupportedControlCommand("SetText");
                }

                ArrayList controlCommands = CaptureConfiguration.GetControlCommandInfo(this.controlID, captureConfigHandle);
                foreach (ControlCommandInfo controlCommand in controlCommands)
                {
                    if (controlCommand.Name == "SetText")
                    {
                        if (this.valuePattern != null)
                        {
                            if (controlCommand.Value != null)
                            {
                                try
                                {
                                    // Play the Control Command
                                    string valueString = controlCommand.Value.ToString();
                                    this.valuePattern.SetValue(valueString);

                                    // If playback completes successfully then we will force the Control Command to NoOp so command
                                    // re-invokation doesn't happen
                                    CaptureConfiguration.UpdateControlCommand(captureConfigHandle, controlCommand,
                                        "NoOp",
                                        controlCommand.Name, "STRING");

                                    // we don't need to have the control get stimuluses to this particular Control Command playback
                                    errorCode = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                                }
                                catch (System.InvalidOperationException)
                                {
                                    errorCode = -339;
                                }
                                catch (System.Runtime.InteropServices.COMException)
                                {
                                    errorCode = -339;
                                }
                                catch (ElementNotAvailableException)
                                {
                                    errorCode = -339;
                                }
                            }
                            else
                            {
                                errorCode = -338;
                            }
                        }
                        else
                        {
                            errorCode = -339;
                        }
                    }

                    if (errorCode != 0)
                    {
                        break;
                    }
                }
            }

            return errorCode;
        }

        public override int CollectInformation(nint captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);

            if (errorCode == 0)
            {
                string text = string.Empty;
                bool multipleLines = false;
                bool password = ElementInfo.AutomationElement.Current.IsPassword;

                if (this.valuePattern != null)
                {
                    text = this.valuePattern.Current.Value;
                }

                multipleLines = (this.ScreenRelativeRectangle.Height > MINMULTILINEEDITHEIGHT);
                AddProperty("Text", false, text);
                AddProperty("Multiple Lines", false, multipleLines);
                AddProperty("Read Only", false, readOnly);
                AddProperty("Password", false, password);
                AddProperty("Editbox Range Unsupported", true, true);
            }

            return errorCode;
        }

        protected override bool IsFocusControlCommandSupported()
        {
            return false;
        }

        protected override int DoPostCollectFiltering(nint captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);

            if (errorCode == 0)
            {
                AdoptGrandChildrenOfAllChildrenByType(new System.Type[] { typeof(SilverlightScrollViewer) });
            }

            return errorCode;
        }
    }
}
