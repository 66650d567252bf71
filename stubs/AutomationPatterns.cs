/*
 * Stand-in for the UI Automation control patterns, over the described desktop of Automation.cs.
 * A pattern's state is the attributes of its node; each action changes that state the way the
 * real control would, and a click changes nothing, since what it does is the application's.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Automation
{
    public enum ToggleState
    {
        Off,
        On,
        Indeterminate,
    }

    public enum ExpandCollapseState
    {
        Collapsed,
        Expanded,
        PartiallyExpanded,
        LeafNode,
    }

    public enum WindowVisualState
    {
        Normal,
        Maximized,
        Minimized,
    }

    public abstract class BasePattern
    {
        internal readonly AutomationElement Element;
        private readonly XElement state;

        internal BasePattern(AutomationElement element, XElement state)
        {
            Element = element;
            this.state = state;
        }

        internal T Get<T>(string name, T fallback)
        {
            Element.Read();
            return Described.Get(state, name, fallback);
        }

        /// <summary>
        /// UI Automation refuses to act on a disabled element.
        /// </summary>
        internal void RequireEnabled()
        {
            if (!Element.Current.IsEnabled)
            {
                throw new ElementNotEnabledException();
            }
        }

        internal void Set(string name, object value)
        {
            Element.Read();
            Described.Set(state, name, value);
        }
    }

    public sealed class InvokePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("InvokePattern", (e, s) => new InvokePattern(e, s));

        private InvokePattern(AutomationElement element, XElement state) : base(element, state) { }

        public void Invoke()
        {
            RequireEnabled();
        }
    }

    public sealed class TogglePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("TogglePattern", (e, s) => new TogglePattern(e, s));

        private TogglePattern(AutomationElement element, XElement state) : base(element, state) { }

        public TogglePatternInformation Current { get { return new TogglePatternInformation(this); } }

        public void Toggle()
        {
            RequireEnabled();
            // From Indeterminate this goes to Off, and Toggle never sets Indeterminate. In UI
            // Automation, a three-state control cycles through Indeterminate as well.
            Set("ToggleState", Current.ToggleState == ToggleState.Off ? ToggleState.On : ToggleState.Off);
        }

        public struct TogglePatternInformation
        {
            private readonly TogglePattern pattern;
            internal TogglePatternInformation(TogglePattern pattern) { this.pattern = pattern; }
            public ToggleState ToggleState { get { return pattern.Get("ToggleState", ToggleState.Off); } }
        }
    }

    public sealed class ValuePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("ValuePattern", (e, s) => new ValuePattern(e, s));

        private ValuePattern(AutomationElement element, XElement state) : base(element, state) { }

        public ValuePatternInformation Current { get { return new ValuePatternInformation(this); } }

        public void SetValue(string value)
        {
            RequireEnabled();
            if (Current.IsReadOnly)
            {
                throw new InvalidOperationException("The value is read-only.");
            }
            Set("Value", value);
        }

        public struct ValuePatternInformation
        {
            private readonly ValuePattern pattern;
            internal ValuePatternInformation(ValuePattern pattern) { this.pattern = pattern; }
            public string Value { get { return pattern.Get("Value", string.Empty); } }
            public bool IsReadOnly { get { return pattern.Get("IsReadOnly", false); } }
        }
    }

    public sealed class RangeValuePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("RangeValuePattern", (e, s) => new RangeValuePattern(e, s));

        private RangeValuePattern(AutomationElement element, XElement state) : base(element, state) { }

        public RangeValuePatternInformation Current { get { return new RangeValuePatternInformation(this); } }

        public void SetValue(double value)
        {
            RequireEnabled();
            if (Get("IsReadOnly", false))
            {
                throw new InvalidOperationException("The value is read-only.");
            }
            if (value < Current.Minimum || value > Current.Maximum)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            Set("Value", value);
        }

        public struct RangeValuePatternInformation
        {
            private readonly RangeValuePattern pattern;
            internal RangeValuePatternInformation(RangeValuePattern pattern) { this.pattern = pattern; }
            public double Value { get { return pattern.Get("Value", 0.0); } }
            public double Minimum { get { return pattern.Get("Minimum", 0.0); } }
            public double Maximum { get { return pattern.Get("Maximum", 100.0); } }
            public double LargeChange { get { return pattern.Get("LargeChange", 10.0); } }
        }
    }

    /// <summary>
    /// An item of the nearest ancestor that has a SelectionPattern.
    /// </summary>
    public sealed class SelectionItemPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("SelectionItemPattern", (e, s) => new SelectionItemPattern(e, s));

        private SelectionItemPattern(AutomationElement element, XElement state) : base(element, state) { }

        public SelectionItemPatternInformation Current { get { return new SelectionItemPatternInformation(this); } }

        private XElement Container
        {
            get { return Element.Read().Ancestors().FirstOrDefault(node => node.Element("SelectionPattern") != null); }
        }

        /// <summary>
        /// Selects this item alone among the items of its container or, with no container, among its
        /// sibling items (radio buttons in one panel are one group).
        /// </summary>
        public void Select()
        {
            RequireEnabled();
            XElement container = Container;
            IEnumerable<XElement> group = container != null ? SelectionPattern.ItemsOf(container) :
                Desktop.ChildrenOf(Element.Node.Parent).Where(sibling => sibling.Element("SelectionItemPattern") != null);
            foreach (XElement item in group)
            {
                Described.Set(item.Element("SelectionItemPattern"), "IsSelected", false);
            }
            Set("IsSelected", true);
            NameCalendarAfterDay();
        }

        /// <summary>
        /// Silverlight names a calendar, and the date picker holding it, after its selected date.
        /// </summary>
        private void NameCalendarAfterDay()
        {
            XElement calendar = Element.Node.Ancestors().FirstOrDefault(node => AutomationElement.Wrap(node).Current.ControlType == ControlType.Calendar);
            DateTime date;
            if (calendar == null || !DateTime.TryParse(Element.Current.Name, out date))
            {
                return;
            }
            string name = date.ToShortDateString();
            Described.Set(calendar, "Name", name);
            XElement picker = calendar.Ancestors().FirstOrDefault(node => AutomationElement.Wrap(node).Current.ClassName == "DatePicker");
            if (picker != null)
            {
                Described.Set(picker, "Name", name);
            }
        }

        public void AddToSelection()
        {
            RequireEnabled();
            XElement container = Container;
            if (container != null && !Described.Get(container.Element("SelectionPattern"), "CanSelectMultiple", false) &&
                SelectionPattern.SelectedOf(container).Any(item => item != Element.Node))
            {
                throw new InvalidOperationException("The container allows a single selection only.");
            }
            Set("IsSelected", true);
        }

        public void RemoveFromSelection()
        {
            // This stub deselects without checking IsEnabled or the container's
            // IsSelectionRequired. UI Automation throws InvalidOperationException when the removal
            // would empty a selection that is required.
            Set("IsSelected", false);
        }

        public struct SelectionItemPatternInformation
        {
            private readonly SelectionItemPattern pattern;
            internal SelectionItemPatternInformation(SelectionItemPattern pattern) { this.pattern = pattern; }
            public bool IsSelected { get { return pattern.Get("IsSelected", false); } }
        }
    }

    /// <summary>
    /// A container whose items are its nearest descendants that have a SelectionItemPattern.
    /// </summary>
    public sealed class SelectionPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("SelectionPattern", (e, s) => new SelectionPattern(e, s));

        private SelectionPattern(AutomationElement element, XElement state) : base(element, state) { }

        public SelectionPatternInformation Current { get { return new SelectionPatternInformation(this); } }

        internal static IEnumerable<XElement> ItemsOf(XElement container)
        {
            foreach (XElement child in Desktop.ChildrenOf(container))
            {
                if (child.Element("SelectionItemPattern") != null)
                {
                    yield return child;
                }
                else
                {
                    foreach (XElement item in ItemsOf(child))
                    {
                        yield return item;
                    }
                }
            }
        }

        internal static IEnumerable<XElement> SelectedOf(XElement container)
        {
            return ItemsOf(container).Where(item => Described.Get(item.Element("SelectionItemPattern"), "IsSelected", false));
        }

        public struct SelectionPatternInformation
        {
            private readonly SelectionPattern pattern;
            internal SelectionPatternInformation(SelectionPattern pattern) { this.pattern = pattern; }
            public bool CanSelectMultiple { get { return pattern.Get("CanSelectMultiple", false); } }
            public bool IsSelectionRequired { get { return pattern.Get("IsSelectionRequired", false); } }

            public AutomationElement[] GetSelection()
            {
                return SelectedOf(pattern.Element.Read()).Select(AutomationElement.Wrap).ToArray();
            }
        }
    }

    public sealed class ExpandCollapsePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("ExpandCollapsePattern", (e, s) => new ExpandCollapsePattern(e, s));

        private ExpandCollapsePattern(AutomationElement element, XElement state) : base(element, state) { }

        public ExpandCollapsePatternInformation Current { get { return new ExpandCollapsePatternInformation(this); } }

        public void Expand()
        {
            Change(ExpandCollapseState.Expanded);
        }

        public void Collapse()
        {
            Change(ExpandCollapseState.Collapsed);
        }

        private void Change(ExpandCollapseState state)
        {
            if (Current.ExpandCollapseState == ExpandCollapseState.LeafNode)
            {
                throw new InvalidOperationException("A leaf node neither expands nor collapses.");
            }
            Set("ExpandCollapseState", state);
        }

        public struct ExpandCollapsePatternInformation
        {
            private readonly ExpandCollapsePattern pattern;
            internal ExpandCollapsePatternInformation(ExpandCollapsePattern pattern) { this.pattern = pattern; }
            public ExpandCollapseState ExpandCollapseState { get { return pattern.Get("ExpandCollapseState", ExpandCollapseState.Collapsed); } }
        }
    }

    public sealed class ScrollPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("ScrollPattern", (e, s) => new ScrollPattern(e, s));

        private ScrollPattern(AutomationElement element, XElement state) : base(element, state) { }

        public ScrollPatternInformation Current { get { return new ScrollPatternInformation(this); } }

        public struct ScrollPatternInformation
        {
            private readonly ScrollPattern pattern;
            internal ScrollPatternInformation(ScrollPattern pattern) { this.pattern = pattern; }
            public double HorizontalScrollPercent { get { return pattern.Get("HorizontalScrollPercent", 0.0); } }
            public double VerticalScrollPercent { get { return pattern.Get("VerticalScrollPercent", 0.0); } }
            public double HorizontalViewSize { get { return pattern.Get("HorizontalViewSize", 100.0); } }
            public double VerticalViewSize { get { return pattern.Get("VerticalViewSize", 100.0); } }
            public bool HorizontallyScrollable { get { return pattern.Get("HorizontallyScrollable", false); } }
            public bool VerticallyScrollable { get { return pattern.Get("VerticallyScrollable", false); } }
        }
    }

    public sealed class ScrollItemPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("ScrollItemPattern", (e, s) => new ScrollItemPattern(e, s));

        private ScrollItemPattern(AutomationElement element, XElement state) : base(element, state) { }

        /// <summary>
        /// Brings the element onscreen.
        /// </summary>
        public void ScrollIntoView()
        {
            // Only this element's IsOffscreen changes, and the container's ScrollPattern
            // percentages stay as described. In UI Automation, the container scrolls, so its
            // scroll position moves.
            Described.Set(Element.Read(), "IsOffscreen", false);
        }
    }

    public sealed class TransformPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("TransformPattern", (e, s) => new TransformPattern(e, s));

        private TransformPattern(AutomationElement element, XElement state) : base(element, state) { }

        public TransformPatternInformation Current { get { return new TransformPatternInformation(this); } }

        public struct TransformPatternInformation
        {
            private readonly TransformPattern pattern;
            internal TransformPatternInformation(TransformPattern pattern) { this.pattern = pattern; }
            public bool CanMove { get { return pattern.Get("CanMove", false); } }
            public bool CanResize { get { return pattern.Get("CanResize", false); } }
        }
    }

    public sealed class WindowPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("WindowPattern", (e, s) => new WindowPattern(e, s));

        private WindowPattern(AutomationElement element, XElement state) : base(element, state) { }

        public WindowPatternInformation Current { get { return new WindowPatternInformation(this); } }

        public struct WindowPatternInformation
        {
            private readonly WindowPattern pattern;
            internal WindowPatternInformation(WindowPattern pattern) { this.pattern = pattern; }
            public WindowVisualState WindowVisualState { get { return pattern.Get("WindowVisualState", WindowVisualState.Normal); } }
        }
    }

    public sealed class MultipleViewPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("MultipleViewPattern", (e, s) => new MultipleViewPattern(e, s));

        private MultipleViewPattern(AutomationElement element, XElement state) : base(element, state) { }

        public void SetCurrentView(int viewId)
        {
            // Any view ID is stored here. UI Automation throws ArgumentException for an ID that is
            // not among the supported views.
            Set("CurrentView", viewId);
        }
    }

    public sealed class GridPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("GridPattern", (e, s) => new GridPattern(e, s));

        private GridPattern(AutomationElement element, XElement state) : base(element, state) { }
    }

    public sealed class GridItemPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("GridItemPattern", (e, s) => new GridItemPattern(e, s));

        private GridItemPattern(AutomationElement element, XElement state) : base(element, state) { }

        public GridItemPatternInformation Current { get { return new GridItemPatternInformation(this); } }

        public struct GridItemPatternInformation
        {
            private readonly GridItemPattern pattern;
            internal GridItemPatternInformation(GridItemPattern pattern) { this.pattern = pattern; }
            public int Row { get { return pattern.Get("Row", 0); } }
            public int Column { get { return pattern.Get("Column", 0); } }
        }
    }

    public sealed class TablePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("TablePattern", (e, s) => new TablePattern(e, s));

        private TablePattern(AutomationElement element, XElement state) : base(element, state) { }

        public TablePatternInformation Current { get { return new TablePatternInformation(this); } }

        public struct TablePatternInformation
        {
            private readonly TablePattern pattern;
            internal TablePatternInformation(TablePattern pattern) { this.pattern = pattern; }

            /// <summary>
            /// The HeaderItem children of the Header elements under the table.
            /// </summary>
            public AutomationElement[] GetColumnHeaders()
            {
                Condition header = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Header);
                Condition headerItem = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.HeaderItem);
                return pattern.Element.FindAll(TreeScope.Descendants, header).Cast<AutomationElement>()
                    .SelectMany(element => element.FindAll(TreeScope.Children, headerItem).Cast<AutomationElement>()).ToArray();
            }
        }
    }
}
