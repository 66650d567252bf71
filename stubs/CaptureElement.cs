/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): the capture element that
 * the module's controls derive from, and its captured properties. It holds a control ID, an
 * archetype, ordered properties, the supported control commands and the children, runs the
 * host's post-processing hooks over a finished tree and writes the tree as indented text, as the
 * host does. Only what the module calls, and what the host does with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Capture.DNET2
{
    public class CapturedProperty
    {
        public enum ValueType
        {
            STRING,
            INTEGER,
            BOOLEAN,
            DOUBLE,
            RECTANGLE,
            OBJECT,
        }

        public readonly string Name;
        public readonly bool Hidden;
        public readonly object PropertyValue;

        public CapturedProperty(string name, bool hidden, object value)
        {
            Name = name;
            Hidden = hidden;
            PropertyValue = value;
        }

        public CapturedProperty(string name, bool hidden, object value, bool isUrl)
            : this(name, hidden, value)
        {
        }

        public ValueType PropertyValueType
        {
            get
            {
                if (PropertyValue is string) return ValueType.STRING;
                if (PropertyValue is int) return ValueType.INTEGER;
                if (PropertyValue is bool) return ValueType.BOOLEAN;
                if (PropertyValue is double) return ValueType.DOUBLE;
                if (PropertyValue is Rectangle) return ValueType.RECTANGLE;
                return ValueType.OBJECT;
            }
        }

        public int GetPropertyValueAsInt32()
        {
            return Convert.ToInt32(PropertyValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as the host writes it out: invariant culture, and a list as its items.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                IEnumerable items = PropertyValue as IEnumerable;
                if (items != null && !(PropertyValue is string))
                {
                    return "[" + string.Join(", ", items.Cast<object>().Select(item => Convert.ToString(item, CultureInfo.InvariantCulture))) + "]";
                }
                return Convert.ToString(PropertyValue, CultureInfo.InvariantCulture);
            }
        }
    }

    public class CaptureElement
    {
        /// <summary>
        /// The archetypes that the host knows.
        /// </summary>
        private static readonly HashSet<string> KnownArchetypes = new HashSet<string>
        {
            "Calendar", "CheckButton", "ComboBox", "DateTimePicker", "EditBox", "GenericControl", "Grid",
            "GridCell", "GridHeaderItem", "GridLeftHeaderItem", "GridRow", "Image", "Label", "Link",
            "ListBox", "ListBoxItem", "ProgressBar", "PushButton", "RadioButton", "ScrollBar", "Slider",
            "SpinBox", "TabBar", "TabItem", "Tree", "TreeItem", "Window",
        };

        protected string controlID;
        protected string archetype;
        protected ArrayList childControls = new ArrayList();
        private readonly List<CapturedProperty> properties = new List<CapturedProperty>();
        private readonly List<string> supportedControlCommands = new List<string>();

        public CaptureElement(string controlID, string archetype)
        {
            this.controlID = controlID;
            this.archetype = archetype;
        }

        public string ControlID
        {
            get { return controlID; }
        }

        public IList Children
        {
            get { return childControls; }
        }

        public IEnumerable<CapturedProperty> Properties
        {
            get { return properties; }
        }

        public IEnumerable<string> SupportedControlCommands
        {
            get { return supportedControlCommands; }
        }

        public ScrollBarMixin VerticalScrollBar { get; set; }

        public ScrollBarMixin HorizontalScrollBar { get; set; }

        public string GetArchetype()
        {
            return archetype;
        }

        public void SetArchetype(string archetype)
        {
            this.archetype = archetype;
        }

        public virtual string GetSubType()
        {
            return archetype;
        }

        public virtual int CollectInformation(IntPtr captureConfigHandle)
        {
            AddProperty("Subtype", false, GetSubType());
            return 0;
        }

        public virtual int PerformControlCommands(IntPtr captureConfigHandle)
        {
            return 0;
        }

        /// <summary>
        /// Stores a property, replacing one of the same name in its place.
        /// </summary>
        public void AddProperty(CapturedProperty property)
        {
            int index = properties.FindIndex(existing => existing.Name == property.Name);
            if (index == -1)
            {
                properties.Add(property);
            }
            else
            {
                properties[index] = property;
            }
        }

        public void AddProperty(string name, bool hidden, object value)
        {
            AddProperty(new CapturedProperty(name, hidden, value));
        }

        public void RemoveProperty(string name)
        {
            properties.RemoveAll(property => property.Name == name);
        }

        public CapturedProperty GetProperty(string name)
        {
            return properties.Find(property => property.Name == name);
        }

        public void AddSupportedControlCommand(string name)
        {
            if (!supportedControlCommands.Contains(name))
            {
                supportedControlCommands.Add(name);
            }
        }

        public void AddBaseProperties(bool enabled, bool visible, bool focused, bool transient,
            Rectangle screenRelativeRectangle, Rectangle screenRelativeClientRectangle, bool constituent, bool requested)
        {
            AddProperty("Enabled", false, enabled);
            AddProperty("Visible", false, visible);
            AddProperty("Focused", false, focused);
            AddProperty("Transient", false, transient);
            AddProperty("Screen Relative Rectangle", false, screenRelativeRectangle);
            AddProperty("Screen Relative Client Rectangle", false, screenRelativeClientRectangle);
            AddProperty("Constituent", true, constituent);
            AddProperty("Requested", true, requested);
        }

        public void AddChildControl(CaptureElement child)
        {
            childControls.Add(child);
        }

        /// <summary>
        /// The element's children take its place among this element's children (or follow them,
        /// when it is not one of them), and it leaves.
        /// </summary>
        public void AdoptChildren(CaptureElement element)
        {
            ArrayList adopted = new ArrayList(element.childControls);
            element.childControls.Clear();
            int index = childControls.IndexOf(element);
            if (index == -1)
            {
                childControls.AddRange(adopted);
            }
            else
            {
                childControls.RemoveAt(index);
                childControls.InsertRange(index, adopted);
            }
        }

        /// <summary>
        /// Records the scroll bars' layout as properties.
        /// </summary>
        public void AddUpdateScrollBarProperties()
        {
            AddScrollBarProperties("Vertical", VerticalScrollBar);
            AddScrollBarProperties("Horizontal", HorizontalScrollBar);
        }

        private void AddScrollBarProperties(string prefix, ScrollBarMixin scrollBar)
        {
            AddProperty("Has " + prefix + " Scroll Bar", false, scrollBar != null);
            if (scrollBar != null)
            {
                AddProperty(prefix + " Scroll Bar Rectangle", false, scrollBar.ScrollBarRectangle);
                AddProperty(prefix + " Scroll Bar Visible", false, scrollBar.ScrollBarVisible);
                AddProperty(prefix + " Scroll Bar Enabled", false, scrollBar.ScrollBarEnabled);
                AddProperty(prefix + " Scroll Bar Standalone", true, scrollBar.IsStandaloneControl);
                AddProperty(prefix + " Scroll Position", false, scrollBar.ScrollPos);
                AddProperty(prefix + " Scroll Range", false, scrollBar.MinScrollPos + ".." + scrollBar.MaxScrollPos);
                AddProperty(prefix + " Scroll Page Size", false, scrollBar.PageSize);
                AddProperty(prefix + " Scroll Top Left Arrow Rectangle", false, scrollBar.TopLeftArrowRectangle);
                AddProperty(prefix + " Scroll Page Up Left Rectangle", false, scrollBar.PageUpLeftRegionRectangle);
                AddProperty(prefix + " Scroll Thumb Rectangle", false, scrollBar.ThumbRectangle);
                AddProperty(prefix + " Scroll Page Down Right Rectangle", false, scrollBar.PageDownRightRegionRectangle);
                AddProperty(prefix + " Scroll Bottom Right Arrow Rectangle", false, scrollBar.BottomRightArrowRectangle);
            }
        }

        /// <summary>
        /// The children whose archetype the host does not know.
        /// </summary>
        protected ArrayList GetChildrenItemsWithInvalidArchetypes()
        {
            ArrayList invalid = new ArrayList();
            foreach (CaptureElement child in childControls)
            {
                if (!KnownArchetypes.Contains(child.GetArchetype()))
                {
                    invalid.Add(child);
                }
            }
            return invalid;
        }

        protected virtual int DoPrePostProcessing()
        {
            return 0;
        }

        protected virtual int DoPostProcessing()
        {
            return 0;
        }

        /// <summary>
        /// The host's post-processing of a finished capture, called on the root: the pre-pass on
        /// the way down the tree, the post-pass on the way back up. Stops at the first error.
        /// </summary>
        public int PerformPostProcessing()
        {
            int result = DoPrePostProcessing();
            foreach (CaptureElement child in new ArrayList(childControls))
            {
                if (result == 0)
                {
                    result = child.PerformPostProcessing();
                }
            }
            return result == 0 ? DoPostProcessing() : result;
        }

        /// <summary>
        /// Writes the tree as the host does: archetype and control ID, each property (hidden ones
        /// marked), the supported control commands, then the children, indented.
        /// </summary>
        public void WriteTree(TextWriter writer, int depth)
        {
            string indent = new string(' ', depth * 2);
            writer.WriteLine(indent + archetype + " " + controlID);
            foreach (CapturedProperty property in properties)
            {
                writer.WriteLine(indent + "  " + property.Name + (property.Hidden ? " (hidden)" : string.Empty) + " = " + property.FormattedValue);
            }
            if (supportedControlCommands.Count > 0)
            {
                writer.WriteLine(indent + "  Commands: " + string.Join(", ", supportedControlCommands));
            }
            foreach (CaptureElement child in childControls)
            {
                child.WriteTree(writer, depth + 1);
            }
        }
    }
}
