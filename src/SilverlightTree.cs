/*
 * Captures a Silverlight tree as a "Tree" element, reading the multi-select and selection-required
 * flags from the UI Automation selection pattern. After collection it captures scroll bars and
 * lifts every nested tree item into the tree's own flat child list. It then restacks the items
 * vertically, starting from the first one visible inside the tree, and writes the item count and
 * selection properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight tree element.
    /// </summary>
    internal class SilverlightTree : SilverlightElement
    {
        /// <summary>
        /// Pixel gap placed between the bottom of one restacked item and the top of the next.
        /// </summary>
        private const int PADDINGBETWEENITEMS = 1;

        private readonly bool isMultiSelect;
        private readonly bool isSelectionRequired;

        public SilverlightTree(SilverlightElementInfo elementInfo)
            : base(elementInfo, "Tree")
        {
            // Without a selection pattern both flags stay false.
            var selectionPattern = GetSelectionPattern();
            if (selectionPattern != null)
            {
                this.isMultiSelect = selectionPattern.Current.CanSelectMultiple;
                this.isSelectionRequired = selectionPattern.Current.IsSelectionRequired;
            }
        }

        protected override int DoPostCollectFiltering(System.IntPtr captureConfigHandle)
        {
            var errorCode = base.DoPostCollectFiltering(captureConfigHandle);
            if (errorCode == 0)
            {
                var rowSelect = false;
                var numberOfAccessibleItems = 0;
                this.CaptureScrollBarsByScrollPatternAndUpdate();

                //collect children tree items into temporary storage
                var childrenTreeItems = new List<SilverlightTreeItem>();
                // Top-level items are copied out first because FlattenTreeItems then inserts into
                // this.childControls, and changing a list while a foreach walks it throws.
                foreach (CaptureElement childControl in this.childControls)
                {
                    var childTreeItem = childControl as SilverlightTreeItem;
                    if (childTreeItem != null)
                        childrenTreeItems.Add(childTreeItem);
                }

                //flatten all tree items and their children
                foreach (var childTreeItem in childrenTreeItems)
                    childTreeItem.FlattenTreeItems(this);

                //stack the flattened tree items below each other, starting with the first visible one
                bool first = false;
                SilverlightTreeItem previousTreeItem = null;
                for (int i = 0; i < this.childControls.Count; i++)
                {
                    var treeItem = childControls[i] as SilverlightTreeItem;
                    if (treeItem != null)
                    {
                        // Counts every tree item in the flattened list, including ones before the
                        // first visible item.
                        numberOfAccessibleItems++;

                        //find the first item
                        if (!first)
                        {
                            var rect = treeItem.ScreenRelativeRectangle;
                            var x = rect.Left + rect.Width / 2;
                            var y = rect.Top + rect.Height / 2;
                            // An item is the first visible one when its left edge, centre or right
                            // edge, taken at its vertical midpoint, lies in the tree. For example,
                            // item (10, 90, 100, 20) gives y = 100, which Contains accepts for a
                            // tree at (0, 100, 200, 300) because the top edge is inclusive.
                            if (ScreenRelativeRectangle.Contains(new Point(rect.Left, y)) ||
                                ScreenRelativeRectangle.Contains(new Point(x, y)) ||
                                ScreenRelativeRectangle.Contains(new Point(rect.Right, y)))
                            {
                                first = true;
                            }
                        }

                        //determine default boundaries of tree items
                        if (first)
                        {
                            if (previousTreeItem != null)
                            {
                                // The first visible item keeps its place, and items before it are
                                // not moved. Each later item keeps its X, width and height but
                                // moves to the previous bottom plus the padding. For example,
                                // previous Y 100 and height 20 give Bottom 120 and a new Y of 121.
                                var rectNew = new Rectangle(treeItem.ScreenRelativeRectangle.X, previousTreeItem.ScreenRelativeRectangle.Bottom + PADDINGBETWEENITEMS,
                                                            treeItem.ScreenRelativeRectangle.Width, treeItem.ScreenRelativeRectangle.Height);
                                treeItem.RemoveProperty("Screen Relative Rectangle");
                                treeItem.AddProperty(new CapturedProperty("Screen Relative Rectangle", false, rectNew));
                                treeItem.RemoveProperty("Screen Relative Client Rectangle");
                                treeItem.AddProperty(new CapturedProperty("Screen Relative Client Rectangle", false, rectNew));
                                treeItem.ScreenRelativeRectangle = rectNew;
                            }
                            previousTreeItem = treeItem;
                        }
                    }
                }

                //add properties
                this.AddProperty("Number of Accessible Items", false, numberOfAccessibleItems);
                // Always false here.
                this.AddProperty("Row Select", false, rowSelect);
                this.AddProperty("Multiple Selections", false, this.isMultiSelect);
                this.AddProperty("Select Causes Expand", false, this.isSelectionRequired);
            }
            return errorCode;
        }
    }
}
