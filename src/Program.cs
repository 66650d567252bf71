/*
 * Entry point of the helper process. Given a process ID and an event name, it starts a
 * SilverlightCaptureServer, sets the named event to report the start, and blocks until the server
 * shuts down. Given the single word "stop", in any case, it signals a running instance to stop.
 * Any other arguments do nothing.
 */
using System;
using Capture.DNET2;

namespace Capture.Silverlight
{
    public static class Program
    {
        [MTAThread]
        private static void Main(string[] args)
        {
            if (args.Length==2)
            {
                // int.Parse throws on a non-numeric argument, so the process ends before the
                // server starts.
                int processId = int.Parse(args[0]);
                string startEventName = args[1];
                SilverlightCaptureServer server = new SilverlightCaptureServer(processId);
                server.Start();

                // signal back to main process that the capture server started so the main process can stop waiting for it
                IntPtr startEventPtr = NativeUtils.OpenEvent(0x100002u, false, startEventName);
                if (startEventPtr != IntPtr.Zero)
                {
                    try
                    {
                        NativeUtils.SetEvent(startEventPtr);
                    }
                    finally
                    {
                        // Closed in finally so the handle is released even if SetEvent throws.
                        NativeUtils.CloseHandle(startEventPtr);
                    }
                }

                server.WaitForServerToShutDown();
            }
            else if (args.Length == 1 && !string.IsNullOrEmpty(args[0]) && String.Compare(args[0], "stop", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SilverlightCaptureServer.SignalStopProcessingEvent();
            }
        }
    }
}
