/*
 * Does the capture host's part, no more: loads a described desktop, asks the Silverlight capture
 * module whether a window is one of its own, captures it with the control commands given on the
 * command line, capturing again while the module asks for it, post-processes the root and prints
 * the tree.
 *
 *   CaptureHost.exe DESKTOP.xml HANDLE [CONTROL-ID COMMAND [VALUE]]...
 *
 * A value that parses as an integer is an int, else a string; a command without a value has null.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Automation;
using Capture.DNET2;
using Capture.Silverlight;

namespace CaptureHost
{
    public static class Program
    {
        private const int MaximumPasses = 10;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CaptureHost.exe DESKTOP.xml HANDLE [CONTROL-ID COMMAND [VALUE]]...");
                return 2;
            }

            Desktop.Load(args[0]);
            IntPtr windowHandle = new IntPtr(long.Parse(args[1]));
            SilverlightCaptureModule module = new SilverlightCaptureModule();
            Console.WriteLine("IsNETControl: " + module.IsNETControl(windowHandle));

            CaptureConfiguration configuration = new CaptureConfiguration();
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                object value = null;
                if (i + 2 < args.Length && !IsControlId(args[i + 2]))
                {
                    int number;
                    value = int.TryParse(args[i + 2], out number) ? (object)number : args[i + 2];
                }
                configuration.AddControlCommand(args[i], args[i + 1], value);
                if (value != null)
                {
                    i++;
                }
            }

            CaptureElement root = null;
            int result;
            int pass = 0;
            do
            {
                pass++;
                result = module.CreateCaptureElement(windowHandle, configuration.Handle, ref root);
                Console.WriteLine("Pass " + pass + ": " + result);
            }
            while ((result == ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG ||
                    result == ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED) && pass < MaximumPasses);

            if (root != null)
            {
                Console.WriteLine("Post-processing: " + root.PerformPostProcessing());
                root.WriteTree(Console.Out, 0);
            }
            return 0;
        }

        /// <summary>
        /// A control ID is the window handle, a colon and the element's runtime ID.
        /// </summary>
        private static bool IsControlId(string argument)
        {
            return Regex.IsMatch(argument, @"^\d+:\d+( \d+)+$");
        }
    }
}
