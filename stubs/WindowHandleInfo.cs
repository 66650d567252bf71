/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): what the host knows of a
 * native window, read from the <Window> nodes of the described desktop (see Automation.cs). An
 * unknown handle gives a window with an empty class name and nothing else.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Xml.Linq;

namespace Capture.DNET2
{
    public class WindowHandleInfo
    {
        private readonly XElement window;

        public WindowHandleInfo(IntPtr windowHandle)
        {
            WindowHandle = windowHandle;
            window = Desktop.FindWindow(windowHandle);
        }

        public IntPtr WindowHandle { get; private set; }

        public string WindowClassName
        {
            get { return Get("ClassName", string.Empty); }
        }

        public uint ProcessId
        {
            get
            {
                // A child window belongs to the process of the nearest window around it that names one.
                XElement owner = window == null ? null : window.AncestorsAndSelf("Window").FirstOrDefault(node => node.Attribute("ProcessId") != null);
                return owner == null ? 0u : Described.Get(owner, "ProcessId", 0u);
            }
        }

        public bool HasFocus
        {
            get { return Get("HasFocus", false); }
        }

        public bool IsVisible
        {
            get { return Get("IsVisible", true); }
        }

        public Rectangle ScreenRelativeCoordinates
        {
            get
            {
                Rect bounds = Get("BoundingRectangle", Rect.Empty);
                return bounds.IsEmpty ? Rectangle.Empty : new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
            }
        }

        /// <summary>
        /// The nearest window around this one, or null.
        /// </summary>
        public WindowHandleInfo GetParentWindowHandleInfo()
        {
            XElement parent = window == null ? null : window.Ancestors("Window").FirstOrDefault();
            return parent == null ? null : new WindowHandleInfo(HandleOf(parent));
        }

        /// <summary>
        /// The outermost window around this one, or this window when it is top-level.
        /// </summary>
        public WindowHandleInfo GetTopLevelWindowHandleInfo()
        {
            XElement top = window == null ? null : window.AncestorsAndSelf("Window").Last();
            return top == null ? null : new WindowHandleInfo(HandleOf(top));
        }

        private static IntPtr HandleOf(XElement node)
        {
            return new IntPtr(Described.Get(node, "Handle", 0L));
        }

        private T Get<T>(string name, T fallback)
        {
            return window == null ? fallback : Described.Get(window, name, fallback);
        }
    }
}
