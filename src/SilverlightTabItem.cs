/*
 * Captures a Silverlight tab item as a "TabItem" element, taking its selection state from the UI
 * Automation selection item pattern. When the live rectangle has no size, it falls back to a
 * remembered one. A static cache keyed by control id holds the last rectangle of each tab item and
 * is shared by all instances. Calling MarkTabItemsInCacheAsUnreferenced, then constructing a
 * pass's tab items (which re-mark their entries), then ClearUnreferencedTabItemsFromCache drops
 * entries for tabs not seen in that pass. After collection, labels inside the tab's bounds are
 * adopted and children outside are recorded for ReparentChildrenOutsideOfBounds, which only has
 * work once DoPostCollectFiltering has run.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight TabItem.
    /// </summary>
    internal class SilverlightTabItem : SilverlightElement
    {
        public readonly bool IsSelected;
        /// <summary>
        /// Stays -1 until a caller assigns a position through the Index setter.
        /// </summary>
        private int index = -1;
        private List<SilverlightElement> childrenOutsideOfBounds = new List<SilverlightElement>();
        private static Dictionary<string, TabItemRectanglePair> tabItemRectangleCache = new Dictionary<string, TabItemRectanglePair>();

        public SilverlightTabItem(SilverlightElementInfo elementInfo)
            : base(elementInfo, "TabItem")
        {
            var selectionItemPattern = this.GetSelectionItemPattern();
            if (selectionItemPattern != null)
                this.IsSelected = selectionItemPattern.Current.IsSelected;

            // A zero or negative width or height triggers the fallback. For example, a live 0x0
            // rectangle with a cached 80x24 one for the same control id takes the cached
            // rectangle, while a cached Rectangle.Empty is ignored.
            if (this.ScreenRelativeRectangle.Width <= 0 || this.ScreenRelativeRectangle.Height <= 0)
            {
                var rectangle = GetTabItemRectangleFromCache(controlID);
                if (rectangle.Width > 0 && rectangle.Height > 0)
                {
                    this.ScreenRelativeRectangle = rectangle;
                }
            }
            // Runs on every construction, so the entry is marked referenced again. When neither
            // the live nor the cached rectangle had a size, the empty rectangle is stored again.
            UpdateTabItemRectangleInCache(controlID, this.ScreenRelativeRectangle);
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            var errorCode = base.CollectInformation(captureConfigHandle);
            if (errorCode == 0)
            {
                var text = this.UIAName;
                this.AddProperty("Text", false, text);

                this.AddProperty("Selected", false, this.IsSelected);

                // Going through the setter replaces any existing Index property with -1.
                this.Index = -1;
            }
            return errorCode;
        }

        protected override int DoPostCollectFiltering(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);
            if (errorCode == 0)
            {
                // Rectangle.IsEmpty is true only when X, Y, Width and Height are all zero, so a
                // zero-size rectangle at a nonzero position keeps its value. Only the first child
                // is consulted for the substitute.
                if (this.ScreenRelativeRectangle.IsEmpty)
                {
                    if (childControls.Count > 0 && childControls[0] is SilverlightElement)
                    {
                        this.ScreenRelativeRectangle = (childControls[0] as SilverlightElement).ScreenRelativeRectangle;
                        this.AddProperty("Screen Relative Rectangle", false, this.ScreenRelativeRectangle);
                    }
                }

                var childrenLabels = new List<SilverlightElement>();
                foreach (CaptureElement childControl in childControls)
                {
                    var childSilverlightElement = childControl as SilverlightElement;
                    if (childSilverlightElement != null)
                    {
                        // Contains requires full containment. A child that sticks out of the tab's
                        // rectangle by even one pixel goes to the outside list and is never
                        // adopted, even if it is a label.
                        if (this.ScreenRelativeRectangle.Contains(childSilverlightElement.ScreenRelativeRectangle))
                        {
                            if (childSilverlightElement.GetArchetype() == "Label")
                                childrenLabels.Add(childSilverlightElement);
                        }
                        else
                        {
                            childrenOutsideOfBounds.Add(childSilverlightElement);
                        }
                    }
                }

                if (childrenLabels.Count > 0)
                {
                    foreach (var label in childrenLabels)
                        this.AdoptChildren(label);
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Removes each recorded child from this tab's children and adds it under the given
        /// element, using the list that DoPostCollectFiltering built.
        /// </summary>
        public void ReparentChildrenOutsideOfBounds(SilverlightElement parentSilverlightElement)
        {
            foreach (var childOutsideOfBounds in childrenOutsideOfBounds)
            {
                this.childControls.Remove(childOutsideOfBounds);
                parentSilverlightElement.AddChildControl(childOutsideOfBounds);
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                this.index = value;
                this.RemoveProperty("Index");
                this.AddProperty("Index", false, this.index);
            }
        }

        /// <summary>
        /// Returns Rectangle.Empty for an unknown id, which the constructor's size check treats as
        /// a miss.
        /// </summary>
        public static Rectangle GetTabItemRectangleFromCache(string controlId)
        {
            var tabItemRectangle = Rectangle.Empty;
            if (tabItemRectangleCache.ContainsKey(controlId))
            {
                tabItemRectangle = tabItemRectangleCache[controlId].TabItemRectangle;
            }
            return tabItemRectangle;
        }

        public static void UpdateTabItemRectangleInCache(string controlId, Rectangle tabItemRectangle)
        {
            tabItemRectangleCache[controlId] = new TabItemRectanglePair(tabItemRectangle, true);
        }

        public static void MarkTabItemsInCacheAsUnreferenced()
        {
            foreach (var tabItemPair in tabItemRectangleCache.Values)
                tabItemPair.Referenced = false;
        }

        /// <summary>
        /// Keys are gathered first because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        public static void ClearUnreferencedTabItemsFromCache()
        {
            var unreferencedKeys = new List<string>();
            foreach (var kvp in tabItemRectangleCache)
            {
                if (!kvp.Value.Referenced)
                    unreferencedKeys.Add(kvp.Key);
            }

            foreach (var key in unreferencedKeys)
                tabItemRectangleCache.Remove(key);
        }

        /// <summary>
        /// The rectangle is fixed per entry; only Referenced changes. The mark pass clears it, and
        /// it is set again when UpdateTabItemRectangleInCache replaces the entry.
        /// </summary>
        private class TabItemRectanglePair
        {
            public bool Referenced;
            public readonly Rectangle TabItemRectangle = Rectangle.Empty;
            public TabItemRectanglePair(Rectangle tabItemRectangle, bool referenced)
            {
                this.TabItemRectangle = tabItemRectangle;
                this.Referenced = referenced;
            }
        }

    }
}
