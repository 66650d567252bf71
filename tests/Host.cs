using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Automation;
using Capture.DNET2;
using Xunit;

// The described desktop is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Capture.Silverlight.Tests
{
    /// <summary>
    /// Does the capture host's part for the tests: loads a desktop and captures a window through
    /// SilverlightCaptureModule, again while the module asks for it, then post-processes the root.
    /// </summary>
    internal static class Host
    {
        public const long SilverlightWindow = 102;
        public const string DefaultAttributes = "ClassName='MicrosoftSilverlight' Name='Silverlight Control' HasFocus='true'";

        /// <summary>
        /// A browser window holding an Internet Explorer server window that shows a page, holding
        /// the Silverlight window with the given content.
        /// </summary>
        public static string Desktop(string content, string silverlightAttributes = DefaultAttributes)
        {
            return "<Desktop><Window Handle='100' ClassName='IEFrame' ProcessId='" + Process.GetCurrentProcess().Id + "' BoundingRectangle='0,0,1024,768'>" +
                "<Window Handle='101' ClassName='Internet Explorer_Server'><ValuePattern Value='http://localhost/app.html' />" +
                "<Window Handle='102' ControlType='Window' BoundingRectangle='0,0,800,600' " +
                silverlightAttributes + ">" + content + "</Window></Window></Window></Desktop>";
        }

        /// <summary>
        /// Loads a desktop around the content and captures the Silverlight window.
        /// </summary>
        public static CaptureElement Load(string content, string silverlightAttributes = DefaultAttributes)
        {
            LoadDesktop(Desktop(content, silverlightAttributes));
            return Capture();
        }

        /// <summary>
        /// Captures the loaded desktop's Silverlight window with no commands.
        /// </summary>
        public static CaptureElement Capture(long handle = SilverlightWindow)
        {
            CaptureElement root;
            Assert.Equal(new[] { 0 }, Capture(new CaptureConfiguration(), out root, handle));
            return root;
        }

        public static void LoadDesktop(string xml)
        {
            System.Windows.Automation.Desktop.LoadXml(xml);
        }

        /// <summary>
        /// Captures as the host does and returns every pass's result.
        /// </summary>
        public static List<int> Capture(CaptureConfiguration configuration, out CaptureElement root, long handle = SilverlightWindow)
        {
            SilverlightCaptureModule module = new SilverlightCaptureModule();
            List<int> results = new List<int>();
            do
            {
                root = null;
                results.Add(module.CreateCaptureElement(new IntPtr(handle), configuration.Handle, ref root));
            }
            while ((results.Last() == ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG ||
                    results.Last() == ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED) && results.Count < 10);
            if (root != null)
            {
                Assert.Equal(0, root.PerformPostProcessing());
            }
            return results;
        }

        /// <summary>
        /// Captures the loaded desktop again with the commands, given as control name (or
        /// automation ID), command name and value, for the controls of the first capture.
        /// </summary>
        public static List<int> Command(CaptureElement firstCapture, out CaptureElement root, params object[] commands)
        {
            CaptureConfiguration configuration = new CaptureConfiguration();
            for (int i = 0; i < commands.Length; i += 3)
            {
                configuration.AddControlCommand(Find(firstCapture, (string)commands[i]).ControlID, (string)commands[i + 1], commands[i + 2]);
            }
            return Capture(configuration, out root);
        }

        public static IEnumerable<CaptureElement> All(CaptureElement element)
        {
            return new[] { element }.Concat(element.Children.Cast<CaptureElement>().SelectMany(All));
        }

        /// <summary>
        /// The first element, depth first, with that UIA name or automation ID.
        /// </summary>
        public static CaptureElement Find(CaptureElement root, string name)
        {
            return All(root).FirstOrDefault(e => (string)Value(e, "UIA Name") == name || (string)Value(e, "Automation Id") == name);
        }

        public static CaptureElement Child(CaptureElement element, int index)
        {
            return (CaptureElement)element.Children[index];
        }

        public static string[] Archetypes(CaptureElement element)
        {
            return element.Children.Cast<CaptureElement>().Select(child => child.GetArchetype()).ToArray();
        }

        /// <summary>
        /// A property of each child, null where a child has none.
        /// </summary>
        public static object[] ChildValues(CaptureElement element, string property)
        {
            return element.Children.Cast<CaptureElement>().Select(child => Value(child, property)).ToArray();
        }

        public static object Value(CaptureElement element, string property)
        {
            CapturedProperty captured = element.GetProperty(property);
            return captured == null ? null : captured.PropertyValue;
        }
    }
}
