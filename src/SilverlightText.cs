/*
 * Captures a Silverlight text control as a "Label" whose Text property is its UI Automation name,
 * or an empty string when that name is null. When the control has zero or negative width or
 * height, each child lacking a "Clipping Parent" property is given one holding the control id of
 * this element's Silverlight parent.
 */
using System;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight text control.
    /// </summary>
    internal class SilverlightText : SilverlightElement
    {
        public SilverlightText(SilverlightElementInfo elementInfo)
            : base(elementInfo, "Label")
        {
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);
            if (errorCode == 0)
            {
                // The null fallback ensures Text is always a string, unlike the tab item, which
                // passes UIAName through as is.
                var text = this.UIAName ?? string.Empty;
                this.AddProperty("Text", false, text);
            }
            return errorCode;
        }

        protected override int DoPostCollectFiltering(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);
            if (errorCode == 0 &&
                (this.ScreenRelativeRectangle.Height <= 0 || this.ScreenRelativeRectangle.Width <= 0))
            {
                // Skipped when no parent id is known, and children that already carry a Clipping
                // Parent keep theirs.
                if (!String.IsNullOrEmpty(this.ElementInfo.ParentSilverlightElementControlId))
                {
                    foreach (CaptureElement childControl in childControls)
                    {
                        var childClippingParentElementProperty = childControl.GetProperty("Clipping Parent");
                        if (childClippingParentElementProperty == null)
                        {
                            childControl.AddProperty("Clipping Parent", true, this.ElementInfo.ParentSilverlightElementControlId);
                        }
                    }
                }
            }
            return errorCode;
        }
    }
}
