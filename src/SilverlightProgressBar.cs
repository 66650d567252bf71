using System;

/// <summary>
/// Represents an instance of Silverlight Progress Bar that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight ProgressBars
    /// </summary>
    internal class SilverlightProgressBar
    : SilverlightRangeBase
    {
        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightProgressBar (SilverlightElementInfo elementInfo)
            : base (elementInfo, "ProgressBar", true)
        {
        }
    }
}
