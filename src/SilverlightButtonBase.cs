using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Encapsulates base functionality for a Silverlight Button and CheckBox element.
    /// </summary>
    internal abstract class SilverlightButtonBase : SilverlightElement
    {
        public SilverlightButtonBase(SilverlightElementInfo elementInfo, string archetype)
            : base(elementInfo, archetype)
        {
        }

        /// <summary>
        /// Called when SilverlightCapture is asked to collect information about associated Silverlight controls.
        /// </summary>
        /// <param name="captureConfigHandle">Handle for the pending SilverlightCapture information being collected.</param>
        /// <returns>0 if successful, otherwise an error code.</returns>
        public override int CollectInformation(IntPtr captureConfigHandle)
        {
            int hResult = base.CollectInformation(captureConfigHandle);
            if (hResult == 0)
            {
                // When the Automation Element is first created, its name has already been determined.
                string elementText = ElementInfo.AutomationElement.Current.Name;

                // At this stage, we don't no if we're going to adopt any child Label information
                // so just store whatever is in the automation Element here.
                AddProperty("Text", false, elementText);
            }
            return hResult;
        }

        /// <summary>
        /// Called when SilverlightCapture is asked to run a captured element's supported control commands.
        /// </summary>
        /// <param name="captureConfigHandle">Handle for the pending SilverlightCapture information being processed.</param>
        /// <returns>0 if successful, otherwise an error code.</returns>
        public override int PerformControlCommands(IntPtr captureConfigHandle)
        {
            int hResult = base.PerformControlCommands(captureConfigHandle);
            if (hResult == 0)
            {
                InvokePattern invokePattern = GetInvokePattern();
                TogglePattern togglePattern = GetTogglePattern();
                SelectionItemPattern selectionItemPattern = GetSelectionItemPattern();

                if (invokePattern != null || selectionItemPattern != null)
                {
                    // If we have an invoke pattern or selection item patten,
                    // then we support the Click control command.
                    AddSupportedControlCommand("Click");
                }
                if (togglePattern != null)
                {
                    // If we have a toggle pattern, then we support the Set and Clear control commands.
                    AddSupportedControlCommand("Set");
                    AddSupportedControlCommand("Clear");
                }

                // Perform the requested Control Commands
                ArrayList arrCommands = CaptureConfiguration.GetControlCommandInfo(controlID, 
                                                                captureConfigHandle);
                foreach (ControlCommandInfo cmdInfo in arrCommands)
                {
                    if (cmdInfo.Name == "Click")
                    {
                        hResult = PerformClickControlCommand(cmdInfo, captureConfigHandle, 
                                        invokePattern, selectionItemPattern, togglePattern);
                    }
                    else if (cmdInfo.Name == "Set")
                    {
                        hResult = PerformSetOrClearControlCommand(cmdInfo, captureConfigHandle,
                                        togglePattern, ToggleState.On);
                    }
                    else if (cmdInfo.Name == "Clear")
                    {
                        hResult = PerformSetOrClearControlCommand(cmdInfo, captureConfigHandle,
                                        togglePattern, ToggleState.Off);
                    }

                    if (hResult != 0)
                    {
                        break;
                    }
                }
            }
            return hResult;
        }

        /// <summary>
        /// Override to allow element specific filtering to take place.
        /// </summary>
        /// <param name="captureConfigHandle">Handle for the pending SilverlightCapture information being collected.</param>
        /// <returns>0 if successful, otherwise an error code.</returns>
        protected override int DoPostCollectFiltering(IntPtr captureConfigHandle)
        {
            int hResult = base.DoPostCollectFiltering(captureConfigHandle);
            if (hResult == 0)
            {
                String elementText = this.UIAName;
                // Use any child label text if we can
                IEnumerable<SilverlightElement> labels = AdoptGrandChildrenOfAllChildrenByArchetype(new string[] { "Label" });
                List<SilverlightElement> lblList = new List<SilverlightElement>(labels);
                if (lblList.Count > 0)
                {
                    elementText = string.Empty;
                    foreach (SilverlightElement lblElem in lblList)
                    {
                        CapturedProperty prop = lblElem.GetProperty("Text");
                        if (prop != null)
                        {
                            String txt = prop.PropertyValue.ToString();
                            if (txt.Length > 0)
                            {
                                elementText += txt;
                            }
                        }
                    }
                }
                AddProperty("Text", false, elementText);

            }
            return hResult;
        }

        /// <summary>
        /// Do the NoOp + Click control command.
        /// </summary>
        /// <param name="commandInfo">SupportedCommand to perform</param>
        /// <param name="captureConfigHandle">Handle for the pending SilverlightCapture information being processed.</param>
        /// <returns>0 if sucessful, otherwise an error code.</returns>
        protected int PerformClickControlCommand(ControlCommandInfo commandInfo, 
                                                IntPtr captureConfigHandle,
                                                InvokePattern invokePattern, 
                                                SelectionItemPattern selectionItemPattern,
                                                TogglePattern togglePattern)
        {
            int hResult = 0;
            try
            {
                if (invokePattern != null) 
                {
                    invokePattern.Invoke();
                }
                else if (selectionItemPattern != null)
                {
                    selectionItemPattern.Select();
                }
                else if (togglePattern != null)
                {
                    togglePattern.Toggle();
                }
                else
                {
                    hResult = -327;
                }

                // If we were able to inform the control to perform the expected operation,
                // then update the matching control command and add it to the return data.
                if (hResult == 0)
                {
                    CaptureConfiguration.UpdateControlCommand(captureConfigHandle, commandInfo,
                                            "NoOp", "Click", "STRING");
                    hResult = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                }
            }
            catch (InvalidOperationException)
            {
                hResult = -327;
            }
            catch (COMException)
            {
                hResult = -327;
            }
            catch (ElementNotAvailableException)
            {
                hResult = -327;
            }
            return hResult;
        }


        /// <summary>
        /// Do the NoOp + SetOrClear control command.
        /// </summary>
        /// <param name="commandInfo">SupportedCommand to perform</param>
        /// <param name="captureConfigHandle">Handle for the pending SilverlightCapture information being processed.</param>
        /// <returns>0 if sucessful, otherwise an error code.</returns>
        protected int PerformSetOrClearControlCommand(ControlCommandInfo commandInfo,
                                                IntPtr captureConfigHandle,
                                                TogglePattern togglePattern,
                                                ToggleState desiredState)
        {
            int hResult = 0;
            int errorCode = -328;
            if (desiredState == ToggleState.Off)
            {
                errorCode = -329;
            }
            try
            {
                if (togglePattern != null)
                {
                    // NOTE: We are sometimes having to toggle the checkbox state twice for it's number
                    // to 'take'. There appears to be a bug in the underlying control get/set 
                    // implementation - similarly to the WPF radio button 'issue'.
                    int toggleCount = 0;
                    bool stateWasSet = false;
                    while (toggleCount < 3 && !stateWasSet)
                    {
                        toggleCount++;
                        ToggleState currentState = togglePattern.Current.ToggleState;
                        if (currentState != desiredState)
                        {
                            togglePattern.Toggle();
                        }
                        else
                        {
                            stateWasSet = true;
                        }
                    }
                }
                else
                {
                    hResult = errorCode;
                }
 
                // If we were able to inform the control to perform the expected operation,
                // then update the matching control command and add it to the return data.
                if (hResult == 0)
                {
                    CaptureConfiguration.UpdateControlCommand(captureConfigHandle, commandInfo,
                                            "NoOp", commandInfo.Name, "STRING");
                    hResult = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                }
            }
            catch (InvalidOperationException)
            {
                hResult = errorCode;
            }
            return hResult;
        }
    }
}
