/*
 * Holds the UIA identity of one Silverlight element (names, class paths, the control IDs of its
 * root and parent, its window handle and its URL) together with a snapshot of its direct children.
 * The constructor walks the children once with the supplied TreeWalker and numbers each one by
 * class name. GetChildClassNameIndex then reports a child's 1-based position among its siblings of
 * the same class. The identity fields are readonly and are set only in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Contains information about a Silverlight AutomationElement
    /// </summary>
    internal class SilverlightElementInfo
    {
        public readonly bool IsRootSilverlightWindowHandle;
        public readonly AutomationElement AutomationElement;
        public readonly string UIAName = string.Empty;
        public readonly string UIAClassName = string.Empty;
        public readonly string AutomationId = string.Empty;
        public readonly WindowHandleInfo WindowHandleInfo;
        public readonly string RootWindowUrl = string.Empty;
        public readonly string ParentSilverlightElementControlId = string.Empty;

        public readonly string UIAClassPathByIndex = string.Empty;
        public readonly string UIAClassPathByAutomationId = string.Empty;

        public readonly string RootSilverlightElementControlId = string.Empty;

        /// <summary>
        /// Maps each child to its 1-based position among siblings that share its class name; filled
        /// only in the constructor.
        /// </summary>
        private Dictionary<AutomationElement, int> childrenIndices = new Dictionary<AutomationElement, int>();
        /// <summary>
        /// Keeps the children in walker order, so AutomationElementChildren lists them in the same
        /// order in which their indices were assigned.
        /// </summary>
        private List<AutomationElement> automationElementChildren = new List<AutomationElement>();

        public SilverlightElementInfo(AutomationElement automationElement,
            string uiaName,
            string uiaClassName,
            string automationId,
            WindowHandleInfo windowHandleInfo,
            string uiaClassPathByIndex,
            string uiaClassPathByAutomationId,
            TreeWalker walker,
            string rootSilverlightElementControlId,
            string parentSilverlightElementControlId,
            string rootWindowUrl,
            bool isRootSilverlightWindowHandle)
        {
            this.AutomationElement = automationElement;
            this.UIAName = uiaName;
            this.UIAClassName = uiaClassName;
            this.AutomationId = automationId;
            this.WindowHandleInfo = windowHandleInfo;
            this.UIAClassPathByIndex = uiaClassPathByIndex;
            this.UIAClassPathByAutomationId = uiaClassPathByAutomationId;
            this.RootSilverlightElementControlId = rootSilverlightElementControlId;
            this.ParentSilverlightElementControlId = parentSilverlightElementControlId;
            this.RootWindowUrl = rootWindowUrl;
            this.IsRootSilverlightWindowHandle = isRootSilverlightWindowHandle;

            // Build all the child UIA tree indices based on their ClassName
            Dictionary<string, int> childClassNameIndex = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
            // Only direct children, as the given walker sees them, are visited. Class names are
            // counted case-insensitively, so children with class names Button, Text and button get
            // the indices 1, 1 and 2.
            for (AutomationElement automationElementChild = walker.GetFirstChild(automationElement); automationElementChild != null; automationElementChild = walker.GetNextSibling(automationElementChild))
            {
                string childClassName = automationElementChild.Current.ClassName;
                int classNameCount = UpdateClassCounts(childClassNameIndex, childClassName);
                
                this.childrenIndices[automationElementChild] = classNameCount;
                
                this.automationElementChildren.Add(automationElementChild);
            }
        }

        public IEnumerable<AutomationElement> AutomationElementChildren
        {
            get
            {
                return automationElementChildren;
            }
        }
        
        /// <summary>
        /// Returns the index recorded for the child. An element that was not among the children
        /// found at construction time gets 1, as if it were the first of its class.
        /// </summary>
        public int GetChildClassNameIndex(AutomationElement childAutomationElement)
        {
            int index = 1;
            
            if (this.childrenIndices.ContainsKey(childAutomationElement))
            {
                index = this.childrenIndices[childAutomationElement];
            }

            return index;
        }

        /// <summary>
        /// Raises the count for className, starting at 1 the first time the name is seen, and
        /// returns the new count. That count becomes the current child's index.
        /// </summary>
        private int UpdateClassCounts(Dictionary <string, int> classCounts, string className)
        {
            if (classCounts.ContainsKey(className))
            {
                ++classCounts[className];
            }
            else
            {
                classCounts[className] = 1;
            }
            int index = classCounts[className];

            return index;
        }
    }
}
