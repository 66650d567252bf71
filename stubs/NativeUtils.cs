/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): its native helpers. The
 * system scroll-bar metrics are those of a default desktop. Named events work across processes
 * through the temp folder: event "N" is the file N.event there. CreateEvent creates the file and
 * returns a real wait handle, which a background thread sets whenever a signal is written to the
 * file; OpenEvent gives a handle only while the file exists; SetEvent writes a signal to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Capture.DNET2
{
    public static class NativeUtils
    {
        private const int SystemScrollBarSize = 17;

        /// <summary>
        /// The events this process created, kept alive with their wait handles.
        /// </summary>
        private static readonly Dictionary<IntPtr, EventWaitHandle> createdEvents = new Dictionary<IntPtr, EventWaitHandle>();
        /// <summary>
        /// The event files behind the handles that OpenEvent gave out.
        /// </summary>
        private static readonly Dictionary<IntPtr, string> openedEvents = new Dictionary<IntPtr, string>();
        private static int lastOpenedHandle;

        public static int GetSystemVerticalScrollBarWidth()
        {
            return SystemScrollBarSize;
        }

        public static int GetSystemVerticalScrollBarArrowHeight()
        {
            return SystemScrollBarSize;
        }

        public static int GetSystemHorizontalScrollBarHeight()
        {
            return SystemScrollBarSize;
        }

        public static int GetSystemHorizontalScrollBarArrowWidth()
        {
            return SystemScrollBarSize;
        }

        private static string EventFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), name + ".event");
        }

        public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            string file = EventFile(name);
            File.WriteAllText(file, string.Empty);
            EventWaitHandle waitHandle = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
            IntPtr handle = waitHandle.SafeWaitHandle.DangerousGetHandle();
            lock (createdEvents)
            {
                createdEvents[handle] = waitHandle;
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(file);

            Thread watcher = new Thread(() => WatchEventFile(file, waitHandle));
            watcher.IsBackground = true;
            watcher.Name = "EventFileWatcher " + name;
            watcher.Start();
            return handle;
        }

        private static void WatchEventFile(string file, EventWaitHandle waitHandle)
        {
            long signalsSeen = 0;
            while (true)
            {
                Thread.Sleep(20);
                FileInfo info = new FileInfo(file);
                long signals = info.Exists ? info.Length : 0;
                if (signals > signalsSeen)
                {
                    waitHandle.Set();
                }
                signalsSeen = signals;
            }
        }

        public static IntPtr OpenEvent(uint desiredAccess, bool inheritHandle, string name)
        {
            string file = EventFile(name);
            if (!File.Exists(file))
            {
                return IntPtr.Zero;
            }
            lock (openedEvents)
            {
                IntPtr handle = new IntPtr(++lastOpenedHandle);
                openedEvents[handle] = file;
                return handle;
            }
        }

        public static bool SetEvent(IntPtr eventHandle)
        {
            string file;
            lock (openedEvents)
            {
                if (!openedEvents.TryGetValue(eventHandle, out file))
                {
                    return false;
                }
            }
            File.AppendAllText(file, "1");
            return true;
        }

        public static bool CloseHandle(IntPtr handle)
        {
            lock (openedEvents)
            {
                return openedEvents.Remove(handle);
            }
        }
    }
}
