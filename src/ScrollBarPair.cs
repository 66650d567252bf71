/*
 * Pairs a vertical and a horizontal ScrollBarMixin, with both references fixed once constructed.
 */
using Capture.DNET2;

namespace Capture.Silverlight
{
	class ScrollBarPair
	{
		public readonly ScrollBarMixin VScrollBarInfo;
		public readonly ScrollBarMixin HScrollBarInfo;

		/// <summary>
		/// Vertical comes first; both parameters share one type, so swapped arguments still
		/// compile.
		/// </summary>
		public ScrollBarPair(ScrollBarMixin vScrollBarInfo, ScrollBarMixin hScrollBarInfo)
		{
			VScrollBarInfo = vScrollBarInfo;
			HScrollBarInfo = hScrollBarInfo;
		}

	}
}
