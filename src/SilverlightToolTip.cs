/*
 * Captures a Silverlight tooltip exactly like a window, except that after successful collection
 * its "Transient" property is forced to true.
 */
using System;
using Capture.DNET2;
using System.Windows.Automation;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight ToolTip window.
    /// </summary>
    internal class SilverlightToolTip : SilverlightWindow
    {
        public SilverlightToolTip(SilverlightElementInfo elementInfo) : base(elementInfo) { }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);
            if (errorCode == 0)
            {
                // Removing first leaves a single Transient entry, whatever the base chain added.
                this.RemoveProperty("Transient");
                this.AddProperty("Transient", false, true);
            }
            return errorCode;
        }
    }
}
