using System;
using System.Windows.Automation;

/// <summary>
/// Represents an instance of Silverlight Radio Button that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight RadioButton
    /// </summary>
    internal class SilverlightRadioButton
    : SilverlightToggleButton
    {
        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightRadioButton (SilverlightElementInfo elementInfo)
            : base (elementInfo, "RadioButton", false)
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight RadioButton
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            int result = base.CollectInformation (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                bool isChecked = false;
                SelectionItemPattern itemPattern = GetSelectionItemPattern ();
                if (itemPattern != null)
                    isChecked = itemPattern.Current.IsSelected;

                AddProperty (DNET2.Semantics.Checked,
                    false, isChecked);
            }

            return result;
        }
    }
}
