/*
 * Base class for range-valued controls. The constructor reads the current value, maximum, minimum
 * and large change once from the range value pattern. CollectInformation reports the first three
 * as properties, but only when the subclass asks for them. Changes made to the control afterwards
 * are not reflected in these fields.
 */
using Capture.DNET2;
using System.Windows.Automation;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a type of Silverlight control whose value falls within a range
    /// </summary>
    internal abstract class SilverlightRangeBase : SilverlightElement
    {
        protected readonly double currentValue;
        protected readonly double maxValue;
        protected readonly double minValue;
        protected readonly double largeChange;

        private readonly bool collectValueProperties;

        protected SilverlightRangeBase(SilverlightElementInfo elementInfo, string archetype, bool collectValueProperties)
            : base(elementInfo, archetype)
        {
            this.collectValueProperties = collectValueProperties;
            RangeValuePattern rangeValuePattern = this.GetRangeValuePattern();
            // Without the pattern, all four values stay 0.
            if (rangeValuePattern != null)
            {
                currentValue = rangeValuePattern.Current.Value;

                maxValue = rangeValuePattern.Current.Maximum;
                minValue = rangeValuePattern.Current.Minimum;

                largeChange = rangeValuePattern.Current.LargeChange;
            }
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.CollectInformation(captureConfigHandle);

            // The large change value is kept for subclasses; it is never added as a property here.
            if (errorCode == 0 && this.collectValueProperties)
            {
                AddProperty("Value", false, currentValue);
                AddProperty("Maximum Value", false, maxValue);
                AddProperty("Minimum Value", false, minValue);
            }

            return errorCode;
        }
    }
}
