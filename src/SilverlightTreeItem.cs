/*
 * Captures a Silverlight tree item as a "TreeItem", reading selection from the selection item
 * pattern and expanded, collapsed and has-children flags from the expand/collapse pattern.
 * Post-collect filtering finds the expander and header children and falls back to concatenated
 * child text when the UI Automation name is empty. It trims an expanded item to end where its
 * topmost child item starts, adopts the header and expander, drops a collapsed item's child items
 * and builds an escaped slash-separated item path. Because a child's own filtering overwrites its
 * ItemPath, children must be filtered before their parent for paths to carry every ancestor.
 * SilverlightTree then calls FlattenTreeItems to lift nested items.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Capture.DNET2;
using System.Windows.Automation;
using System.Drawing;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a child element of a tree.
    /// </summary>
    internal class SilverlightTreeItem : SilverlightElement
    {
        private readonly bool isSelected;
        private readonly bool isExpanded;
        private readonly bool isCollapsed;
        private readonly bool hasChildren;
        private string itemPath = string.Empty;

        /// <summary>
        /// Filled during DoPostCollectFiltering with the direct child tree items; FlattenTreeItems
        /// and PrependParentItemPath see no descendants before that.
        /// </summary>
        private List<SilverlightTreeItem> childrenTreeItems = new List<SilverlightTreeItem>();

        public SilverlightTreeItem(SilverlightElementInfo elementInfo)
            : base(elementInfo, "TreeItem")
        {
            var selectionItemPattern = GetSelectionItemPattern();
            if (selectionItemPattern != null)
                this.isSelected = selectionItemPattern.Current.IsSelected;

            var expandCollapsePattern = GetExpandCollapsePattern();
            if (expandCollapsePattern != null)
            {
                var state = expandCollapsePattern.Current.ExpandCollapseState;

                // LeafNode counts as collapsed and as having no children. PartiallyExpanded is
                // neither expanded nor collapsed, but still has children.
                this.isExpanded = state == ExpandCollapseState.Expanded;
                this.isCollapsed = (state == ExpandCollapseState.LeafNode || state == ExpandCollapseState.Collapsed);
                this.hasChildren = (state != ExpandCollapseState.LeafNode);
            }
        }

        protected override int DoPostCollectFiltering(System.IntPtr captureConfigHandle)
        {
            var errorCode = base.DoPostCollectFiltering(captureConfigHandle);
            if (errorCode == 0)
            {
                bool hasExpansionBox = false;
                // The text rectangle defaults to the whole item unless a header child supplies
                // one.
                Rectangle expansionBoxRectangle = Rectangle.Empty, textRectangle = this.ScreenRelativeRectangle;
                var text = this.UIAName;
                var sb = new StringBuilder();
                // Starts at the item's bottom and is lowered to the highest child item top. For
                // example, an item spanning 100 to 160 whose child items start at 121 and 142 ends
                // with top 121.
                var top = ScreenRelativeRectangle.Bottom;

                var cellChildren = new List<SilverlightElement>();
                foreach (CaptureElement childControl in childControls)
                {
                    var childControlSilverlight = childControl as SilverlightElement;
                    if (childControlSilverlight != null)
                    {
                        if (childControlSilverlight.AutomationId == SilverlightConstants.AUTOMATIONID_EXPANDERBUTTON)
                        {
                            expansionBoxRectangle = childControlSilverlight.ScreenRelativeRectangle;
                            // An expander with zero width or height is still adopted but not
                            // reported as an expansion box.
                            hasExpansionBox = expansionBoxRectangle.Width > 0 && expansionBoxRectangle.Height > 0;
                            cellChildren.Add(childControlSilverlight);
                        }
                        else if (childControlSilverlight.AutomationId == SilverlightConstants.AUTOMATIONID_HEADER)
                        {
                            textRectangle = childControlSilverlight.ScreenRelativeRectangle;
                            cellChildren.Add(childControlSilverlight);
                        }

                        // Every non-item child with a Text property contributes, header and
                        // expander included, concatenated with no separator.
                        if (!(childControlSilverlight is SilverlightTreeItem))
                        {
                            var childTextProperty = childControlSilverlight.GetProperty("Text");
                            if (childTextProperty != null)
                            {
                                if (childTextProperty.PropertyValue != null)
                                    sb.Append(childTextProperty.PropertyValue.ToString());
                            }
                        }
                    }

                    var childControlTreeItem = childControl as SilverlightTreeItem;
                    if (childControlTreeItem != null)
                    {
                        if (childControlTreeItem.ScreenRelativeRectangle.Top < top)
                            top = childControlTreeItem.ScreenRelativeRectangle.Top;
                        childrenTreeItems.Add(childControlTreeItem);
                    }
                }

                // The UI Automation name wins; the collected child text is only a fallback.
                if (string.IsNullOrEmpty(text))
                    text = sb.ToString();

                //adjust boundaries for expanded tree items
                if (this.isExpanded)
                {
                    // Only the Expanded state shrinks the rectangle. With the example above it
                    // becomes 100 to 121, covering just this item's own line, and both rectangle
                    // properties are replaced to match.
                    this.ScreenRelativeRectangle = Rectangle.FromLTRB(
                        ScreenRelativeRectangle.Left, ScreenRelativeRectangle.Top,
                        ScreenRelativeRectangle.Right, top);
                    this.RemoveProperty("Screen Relative Rectangle");
                    this.RemoveProperty("Screen Relative Client Rectangle");
                    this.AddProperty("Screen Relative Rectangle", false, this.ScreenRelativeRectangle);
                    this.AddProperty("Screen Relative Client Rectangle", false, this.ScreenRelativeRectangle);
                }

                //collect information by adopting specific header and expander button children
                foreach (var cellChild in cellChildren)
                {
                    this.AdoptChildren(cellChild);
                }

                //if text is not available at this point, enumerate all child arrangement labels
                if (string.IsNullOrEmpty(text))
                {
                    // This second pass sees the child list as AdoptChildren left it. The builder
                    // is still empty here, because text can only be empty if the first pass
                    // appended nothing.
                    foreach (CaptureElement childControl in childControls)
                    {
                        var childControlSilverlight = childControl as SilverlightElement;
                        if (childControlSilverlight != null)
                        {
                            if (!(childControlSilverlight is SilverlightTreeItem))
                            {
                                var childTextProperty = childControlSilverlight.GetProperty("Text");
                                if (childTextProperty != null)
                                {
                                    if (childTextProperty.PropertyValue != null)
                                        sb.Append(childTextProperty.PropertyValue.ToString());
                                }
                            }
                        }
                    }
                    text = sb.ToString();
                }

                //remove all child tree items if collapsed
                if (this.isCollapsed)
                {
                    // Removing a collapsed item's child items here means they get no parent path,
                    // and FlattenTreeItems has nothing to move for this item.
                    foreach (var childTreeItem in childrenTreeItems)
                        this.childControls.Remove(childTreeItem);
                    childrenTreeItems.Clear();
                }

                //build item paths
                this.ItemPath = EscapedTreeItemText(text);
                // Only direct children are called; PrependParentItemPath recurses into their
                // descendants.
                foreach (var childTreeItem in childrenTreeItems)
                    childTreeItem.PrependParentItemPath(this.ItemPath);

                //add properties
                this.AddProperty("Text", false, text);
                this.AddProperty("Has Expansion Box", true, hasExpansionBox);
                this.AddProperty("Expansion Rectangle", true, expansionBoxRectangle);
                this.AddProperty("Text Rectangle", true, textRectangle);
                this.AddProperty("Selected", false, this.isSelected);
                this.AddProperty("Expanded", false, this.isExpanded);
                this.AddProperty("Has Children", true, this.hasChildren);
                // Line Rectangle carries the rectangle after the expanded trim, not the original
                // one.
                this.AddProperty("Line Rectangle", true, this.ScreenRelativeRectangle);
            }
            return errorCode;
        }

        public string ItemPath
        {
            get
            {
                return itemPath;
            }
            set
            {
                // Null is ignored, keeping the previous path and property.
                if (value != null)
                {
                    this.itemPath = value;
                    RemoveProperty("Item Path");
                    AddProperty("Item Path", false, itemPath);
                }
            }
        }

        /// <summary>
        /// Inserts this item's direct child items after it in the tree's list, recurses so each
        /// child's own items follow that child, then removes them from this item's children.
        /// Applied at every level, the tree ends with each parent followed by its descendants.
        /// </summary>
        public void FlattenTreeItems(SilverlightTree parentSilverlightTree)
        {
            if (childrenTreeItems.Count > 0)
            {
                parentSilverlightTree.InsertRangeAfterChild(this, childrenTreeItems);
            }
            //call the same for all children
            foreach (var childTreeItem in childrenTreeItems)
            {
                childTreeItem.FlattenTreeItems(parentSilverlightTree);
            }
            //remove all children from this tree item
            foreach (var childTreeItem in childrenTreeItems)
            {
                childControls.Remove(childTreeItem);
            }
        }

        /// <summary>
        /// Trace for A containing B containing C, filtered in the order C, B, A. C sets "C"; B sets
        /// "B" and makes C "B/C"; A sets "A", makes B "A/B" and passes "A" on, so C becomes
        /// "A/B/C". Passing parentItemPath rather than the new path keeps the parent's segment from
        /// being added twice.
        /// </summary>
        protected void PrependParentItemPath(string parentItemPath)
        {
            //update my item path
            this.ItemPath = parentItemPath + "/" + this.ItemPath;

            //update item path of all descendant items
            foreach (var child in childrenTreeItems)
                child.PrependParentItemPath(parentItemPath);
        }

        /// <summary>
        /// Escapes raw tree item text so that backslashes and slashes inside
        /// the text are not taken for item path separators.
        /// <example>Changes the following raw tree item text:
        /// Root/Child1
        /// Child2
        /// 
        /// Into:
        /// Root\/Child1
        /// Child2
        /// </example>
        /// </summary>
        private static string EscapedTreeItemText(string rawTreeItemText)
        {
            var itemPath = string.Empty;
            if (!string.IsNullOrEmpty(rawTreeItemText))
            {
                // Backslashes are doubled before slashes are escaped; in the reverse order the
                // backslash added before each slash would itself be doubled. In this order "a/b\c"
                // becomes "a\/b\\c".
                itemPath = rawTreeItemText.Replace(@"\", @"\\");
                itemPath = itemPath.Replace("/", @"\/");
            }
            // Null or empty input yields an empty path.
            return itemPath;
        }
    }
}
