/*
 * A tab-list capture element. After normal collection it also captures the scroll bars found
 * through the scroll pattern. After post-collect filtering it numbers its tab-item children,
 * measures the area they cover, records the selected tab, moves out-of-bounds children of tab
 * items up to itself, and publishes these as properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Capture.DNET2;

namespace Capture.Silverlight
{
    internal class SilverlightTab : SilverlightElement
    {
        public SilverlightTab(SilverlightElementInfo elementInfo)
            : base(elementInfo, "TabBar")
        { }

        public override int CollectInformation(IntPtr captureConfigHandle)
        {
            // Scroll bars are captured only when the base collection returned OK.
            int returnVal = base.CollectInformation(captureConfigHandle);
            if (returnVal == Defines.CAPRETURN_OK)
            {
                // the scroll bars for the list are at this level
                CaptureScrollBarsByScrollPatternAndUpdate();
            }

            return returnVal;
        }

        protected override int DoPostCollectFiltering(IntPtr captureConfigHandle)
        {
            // Runs after the base filtering and only when that filtering returned OK. By then the
            // child list is complete, because ProcessAutomationElement filters only after all
            // children are processed.
            int returnVal = base.DoPostCollectFiltering(captureConfigHandle);
            if (returnVal == Defines.CAPRETURN_OK)
            {
                int selectedIndex = -1;
                bool clickThrough = false;
                Rectangle tabRect = Rectangle.Empty;
                string fabricatedAsName = "Tab List";
                string text = string.Empty;
                int tabIndex = 0;
                List<SilverlightTabItem> tabItems = new List<SilverlightTabItem>();

                // Children that are not SilverlightTabItem are skipped and not counted, so indexes
                // run 0 to n-1 over tab items only.
                foreach (CaptureElement tabItem in childControls)
                {
                    SilverlightTabItem slTabItem = tabItem as SilverlightTabItem;
                    if (slTabItem != null)
                    {
                        tabItems.Add(slTabItem);

                        slTabItem.Index = tabIndex;

                        // Tabs with zero width or height are indexed but left out of the area. For
                        // example, tabs at (0,0,50,20) and (50,0,60,20) give an area of
                        // (0,0,110,20).
                        if (slTabItem.ScreenRelativeRectangle.Width > 0 && slTabItem.ScreenRelativeRectangle.Height > 0)
                        {
                            if (tabRect.IsEmpty)
                            {
                                tabRect = slTabItem.ScreenRelativeRectangle;
                            }
                            else
                            {
                                // this is important we are determining the width/height of the list of tab items
                                tabRect = Rectangle.Union(tabRect, slTabItem.ScreenRelativeRectangle);
                            }
                        }

                        // If several tabs report selected, the last one wins. If none does, the
                        // selected index stays -1 and the text stays empty.
                        if (slTabItem.IsSelected)
                        {
                            text = slTabItem.UIAName;
                            selectedIndex = slTabItem.Index;
                        }

                        tabIndex++;
                    }
                }

                // re-parent any children of a SilverlightTabItem that are outside of the ScreenRelativeRectangle to this tab
                foreach (SilverlightTabItem slTabItem in tabItems)
                {
                    slTabItem.ReparentChildrenOutsideOfBounds(this);
                }

                // Click Through is always false here, and the rectangle stays Rectangle.Empty when
                // no tab had a positive size.
                AddProperty("Selected Index", false, selectedIndex);
                AddProperty("Text", false, text);
                AddProperty("Click Through", true, clickThrough);
                AddProperty("UseFabricatedAsProperty", true, fabricatedAsName);
                AddProperty("Item Area Rectangle", false, tabRect);
            }

            return returnVal;
        }
    }
}
