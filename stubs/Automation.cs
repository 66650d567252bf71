/*
 * Stand-in for Windows UI Automation (UIAutomationClient and UIAutomationTypes), the browser and
 * the Silverlight application under test. The desktop is an XML description that a host or test
 * loads: every node below <Desktop> is one automation element, its child nodes are its automation
 * children in document order, and a child node whose name ends in "Pattern" is a pattern of its
 * parent, with the pattern's state in its attributes. Element state lives in the attributes, so
 * what a pattern changes is what later reads see. Only the members that the module calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Automation
{
    /// <summary>
    /// The described desktop, process-wide; loading replaces the previous one.
    /// </summary>
    public static class Desktop
    {
        private static XElement root = new XElement("Desktop");
        private static Dictionary<XElement, int> runtimeIds = new Dictionary<XElement, int>();

        public static void Load(string path)
        {
            Use(XDocument.Load(path).Root);
        }

        public static void LoadXml(string xml)
        {
            Use(XDocument.Parse(xml).Root);
        }

        private static void Use(XElement desktop)
        {
            Dictionary<XElement, int> ids = new Dictionary<XElement, int>();
            foreach (XElement node in desktop.Descendants())
            {
                ids[node] = ids.Count + 1;
            }
            runtimeIds = ids;
            root = desktop;
        }

        internal static XElement Root
        {
            get { return root; }
        }

        internal static int RuntimeIdOf(XElement node)
        {
            return runtimeIds[node];
        }

        internal static XElement FindWindow(IntPtr handle)
        {
            return root.Descendants("Window").FirstOrDefault(window => Described.Get(window, "Handle", 0L) == handle.ToInt64());
        }

        internal static bool IsElementNode(XElement node)
        {
            return !node.Name.LocalName.EndsWith("Pattern", StringComparison.Ordinal);
        }

        internal static IEnumerable<XElement> ChildrenOf(XElement node)
        {
            return node.Elements().Where(IsElementNode);
        }
    }

    /// <summary>
    /// Reads and writes the state that the desktop description keeps in attributes.
    /// </summary>
    internal static class Described
    {
        public static T Get<T>(XElement node, string name, T fallback)
        {
            XAttribute attribute = node.Attribute(name);
            if (attribute == null)
            {
                return fallback;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), attribute.Value, true);
            }
            if (typeof(T) == typeof(Rect))
            {
                double[] parts = attribute.Value.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                return (T)(object)new Rect(parts[0], parts[1], parts[2], parts[3]);
            }
            return (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void Set(XElement node, string name, object value)
        {
            node.SetAttributeValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    public enum TreeScope
    {
        Element = 1,
        Children = 2,
        Descendants = 4,
    }

    public enum OrientationType
    {
        None,
        Horizontal,
        Vertical,
    }

    public class ElementNotAvailableException : SystemException
    {
        public ElementNotAvailableException()
            : base("The element is not available.")
        {
        }
    }

    public class ElementNotEnabledException : InvalidOperationException
    {
        public ElementNotEnabledException()
            : base("The element is not enabled.")
        {
        }
    }

    public class NoClickablePointException : SystemException
    {
    }

    public sealed class ControlType
    {
        public static readonly ControlType Button = new ControlType();
        public static readonly ControlType Calendar = new ControlType();
        public static readonly ControlType CheckBox = new ControlType();
        public static readonly ControlType ComboBox = new ControlType();
        public static readonly ControlType Custom = new ControlType();
        public static readonly ControlType DataGrid = new ControlType();
        public static readonly ControlType DataItem = new ControlType();
        public static readonly ControlType Document = new ControlType();
        public static readonly ControlType Edit = new ControlType();
        public static readonly ControlType Group = new ControlType();
        public static readonly ControlType Header = new ControlType();
        public static readonly ControlType HeaderItem = new ControlType();
        public static readonly ControlType Hyperlink = new ControlType();
        public static readonly ControlType Image = new ControlType();
        public static readonly ControlType List = new ControlType();
        public static readonly ControlType ListItem = new ControlType();
        public static readonly ControlType Menu = new ControlType();
        public static readonly ControlType MenuItem = new ControlType();
        public static readonly ControlType Pane = new ControlType();
        public static readonly ControlType ProgressBar = new ControlType();
        public static readonly ControlType RadioButton = new ControlType();
        public static readonly ControlType ScrollBar = new ControlType();
        public static readonly ControlType Separator = new ControlType();
        public static readonly ControlType Slider = new ControlType();
        public static readonly ControlType Spinner = new ControlType();
        public static readonly ControlType StatusBar = new ControlType();
        public static readonly ControlType Tab = new ControlType();
        public static readonly ControlType TabItem = new ControlType();
        public static readonly ControlType Table = new ControlType();
        public static readonly ControlType Text = new ControlType();
        public static readonly ControlType Thumb = new ControlType();
        public static readonly ControlType ToolBar = new ControlType();
        public static readonly ControlType ToolTip = new ControlType();
        public static readonly ControlType Tree = new ControlType();
        public static readonly ControlType TreeItem = new ControlType();
        public static readonly ControlType Window = new ControlType();

        private ControlType()
        {
        }

        internal static ControlType Named(string name)
        {
            FieldInfo field = typeof(ControlType).GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new ArgumentException("Unknown control type " + name);
            }
            return (ControlType)field.GetValue(null);
        }
    }

    public sealed class AutomationProperty
    {
        internal readonly Func<AutomationElement, object> Read;

        internal AutomationProperty(Func<AutomationElement, object> read)
        {
            Read = read;
        }
    }

    public sealed class AutomationPattern
    {
        internal readonly string Name;
        internal readonly Func<AutomationElement, XElement, BasePattern> Create;

        internal AutomationPattern(string name, Func<AutomationElement, XElement, BasePattern> create)
        {
            Name = name;
            Create = create;
        }
    }

    public abstract class Condition
    {
        internal abstract bool Matches(AutomationElement element);
    }

    public class PropertyCondition : Condition
    {
        private readonly AutomationProperty property;
        private readonly object value;

        public PropertyCondition(AutomationProperty property, object value)
        {
            this.property = property;
            this.value = value;
        }

        internal override bool Matches(AutomationElement element)
        {
            return Equals(element.GetCurrentPropertyValue(property), value);
        }
    }

    public class AndCondition : Condition
    {
        private readonly Condition[] conditions;

        public AndCondition(params Condition[] conditions)
        {
            this.conditions = conditions;
        }

        internal override bool Matches(AutomationElement element)
        {
            return conditions.All(condition => condition.Matches(element));
        }
    }

    public class OrCondition : Condition
    {
        private readonly Condition[] conditions;

        public OrCondition(params Condition[] conditions)
        {
            this.conditions = conditions;
        }

        internal override bool Matches(AutomationElement element)
        {
            return conditions.Any(condition => condition.Matches(element));
        }
    }

    public sealed class AutomationElementCollection : IEnumerable
    {
        private readonly List<AutomationElement> elements;

        internal AutomationElementCollection(List<AutomationElement> elements)
        {
            this.elements = elements;
        }

        public int Count
        {
            get { return elements.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }
    }

    public sealed class TreeWalker
    {
        public static readonly TreeWalker RawViewWalker = new TreeWalker();

        private TreeWalker()
        {
        }

        public AutomationElement GetFirstChild(AutomationElement element)
        {
            return AutomationElement.Wrap(Desktop.ChildrenOf(element.Node).FirstOrDefault());
        }

        public AutomationElement GetNextSibling(AutomationElement element)
        {
            return AutomationElement.Wrap(element.Node.ElementsAfterSelf().FirstOrDefault(Desktop.IsElementNode));
        }
    }

    /// <summary>
    /// One described node. Every read of an element described with IsAvailable="false" throws
    /// ElementNotAvailableException, as for an element that vanished while the tree was walked.
    /// </summary>
    public sealed class AutomationElement
    {
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(e => e.Current.AutomationId);
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(e => e.Current.ClassName);
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(e => e.Current.ControlType);
        public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(e => e.Current.IsEnabled);
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(e => e.Current.IsKeyboardFocusable);
        public static readonly AutomationProperty IsOffscreenProperty = new AutomationProperty(e => e.Current.IsOffscreen);
        public static readonly AutomationProperty IsTogglePatternAvailableProperty = new AutomationProperty(e => e.HasPattern(TogglePattern.Pattern));
        public static readonly AutomationProperty IsValuePatternAvailableProperty = new AutomationProperty(e => e.HasPattern(ValuePattern.Pattern));
        public static readonly AutomationProperty NameProperty = new AutomationProperty(e => e.Current.Name);

        internal readonly XElement Node;

        private AutomationElement(XElement node)
        {
            Node = node;
        }

        internal static AutomationElement Wrap(XElement node)
        {
            return node == null ? null : new AutomationElement(node);
        }

        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            XElement window = Desktop.FindWindow(hwnd);
            if (window == null)
            {
                throw new ElementNotAvailableException();
            }
            return new AutomationElement(window);
        }

        public AutomationElementInformation Current
        {
            get { return new AutomationElementInformation(this); }
        }

        internal XElement Read()
        {
            if (!Described.Get(Node, "IsAvailable", true))
            {
                throw new ElementNotAvailableException();
            }
            return Node;
        }

        internal T Get<T>(string name, T fallback)
        {
            return Described.Get(Read(), name, fallback);
        }

        private bool HasPattern(AutomationPattern pattern)
        {
            return Read().Element(pattern.Name) != null;
        }

        public int[] GetRuntimeId()
        {
            // The first element of the runtime ID is fixed, and the second is the node's position
            // in the loaded description. A later Load therefore numbers the elements afresh. In UI
            // Automation, the provider supplies the ID.
            return new int[] { 42, Desktop.RuntimeIdOf(Read()) };
        }

        public object GetCurrentPropertyValue(AutomationProperty property)
        {
            return property.Read(this);
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            XElement state = Read().Element(pattern.Name);
            patternObject = state == null ? null : pattern.Create(this, state);
            return state != null;
        }

        /// <summary>
        /// Moves keyboard focus to this element, away from every other element of the desktop.
        /// </summary>
        public void SetFocus()
        {
            if (!Current.IsKeyboardFocusable)
            {
                throw new InvalidOperationException("The element is not keyboard-focusable.");
            }
            foreach (XElement focused in Desktop.Root.Descendants().Where(node => node.Attribute("HasKeyboardFocus") != null))
            {
                Described.Set(focused, "HasKeyboardFocus", false);
            }
            Described.Set(Node, "HasKeyboardFocus", true);
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            return Find(scope, condition).FirstOrDefault();
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            return new AutomationElementCollection(Find(scope, condition).ToList());
        }

        private IEnumerable<AutomationElement> Find(TreeScope scope, Condition condition)
        {
            XElement node = Read();
            // Only a scope of exactly TreeScope.Descendants looks below the children. Element,
            // Children and every combined flag search the direct children only, and the element
            // itself is never a candidate. In UI Automation, TreeScope.Element and Subtree include
            // the element itself, and Subtree also reaches all descendants.
            IEnumerable<XElement> candidates = scope == TreeScope.Descendants ? node.Descendants() : node.Elements();
            // The stub matches over every described node, with no view filter. UI Automation's
            // FindFirst and FindAll search the control view.
            return candidates.Where(Desktop.IsElementNode).Select(Wrap).Where(condition.Matches);
        }

        public override bool Equals(object obj)
        {
            AutomationElement other = obj as AutomationElement;
            return other != null && other.Node == Node;
        }

        public override int GetHashCode()
        {
            return Node.GetHashCode();
        }

        public struct AutomationElementInformation
        {
            private readonly AutomationElement element;

            internal AutomationElementInformation(AutomationElement element)
            {
                this.element = element;
            }

            public string AutomationId { get { return element.Get("AutomationId", string.Empty); } }
            public Rect BoundingRectangle { get { return element.Get("BoundingRectangle", Rect.Empty); } }
            public string ClassName { get { return element.Get("ClassName", string.Empty); } }
            /// <summary>
            /// A node with no ControlType attribute reads as Pane if it is a Window node and as
            /// Custom otherwise. A value that names no public ControlType field throws
            /// ArgumentException.
            /// </summary>
            public ControlType ControlType { get { return ControlType.Named(element.Get("ControlType", element.Node.Name.LocalName == "Window" ? "Pane" : "Custom")); } }
            public bool HasKeyboardFocus { get { return element.Get("HasKeyboardFocus", false); } }
            public bool IsEnabled { get { return element.Get("IsEnabled", true); } }
            public bool IsKeyboardFocusable { get { return element.Get("IsKeyboardFocusable", false); } }
            public bool IsOffscreen { get { return element.Get("IsOffscreen", false); } }
            public bool IsPassword { get { return element.Get("IsPassword", false); } }
            public string LocalizedControlType { get { return element.Get("LocalizedControlType", string.Empty); } }
            public string Name { get { return element.Get("Name", string.Empty); } }
            public OrientationType Orientation { get { return element.Get("Orientation", OrientationType.None); } }
        }
    }
}
