using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Automation;
using Capture.DNET2;

/// <summary>
/// Represents an instance of an Silverlight List Item that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight selectable List items
    /// </summary>
    internal class SilverlightListItem
    : SilverlightElement
    {
        /// <summary>
        /// Position within list, to be set by our parent once our captured
        /// children are determind.  This is to make sure we use the same index
        /// that is provided to the client.
        /// </summary>
        private int index = -1;
        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;

                // bug in core code .. fails to update value if
                // if not removed first
                RemoveProperty (DNET2.Semantics.Index);
                AddProperty (DNET2.Semantics.Index, false, index);
            }
        }

        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightListItem (SilverlightElementInfo elementInfo)
            : base (elementInfo, "ListBoxItem")
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight List Item
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            int result = base.CollectInformation (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                bool isSelected = false;
                SelectionItemPattern itemPattern = GetSelectionItemPattern ();
                if (itemPattern != null)
                    isSelected = itemPattern.Current.IsSelected;

                Index = -1; // set before query, index loser = -1 will be the expected
                AddProperty (DNET2.Semantics.Selected,
                    false, 
                    isSelected);

                // bug in expected no collected item has it, so I set it
                //  to force update expected
                AddProperty ("Data Requires Visiblity",
                    true,
                    true);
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
            if (result == Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                string text = this.UIAName;
                List<SilverlightElement> elemChildren = new List<SilverlightElement> (
                    AdoptGrandChildrenOfAllChildrenByArchetype (
                        "Label")
                    );

                // Without a name of its own, the item text is built from its labels
                if (string.IsNullOrEmpty (text))
                {
                    StringBuilder sbText = new StringBuilder ();
                    foreach (SilverlightElement se in elemChildren)
                    {
                        CapturedProperty textProp = se.GetProperty (
                            Capture.DNET2.SharedProperties.Text);
                        if (textProp != null)
                            sbText.Append (textProp.PropertyValue.ToString ());
                    }

                    text = sbText.ToString ();
                }

                AddProperty (Capture.DNET2.SharedProperties.Text, 
                    false,
                    text);
            }

            return result;
        }
    }
}
