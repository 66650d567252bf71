/*
 * Runs the built capture module executable under mono with command-line arguments, then checks its
 * start, stop and argument handling through named events and exit codes. Each named event is
 * created before the helper starts, so the helper and this process share it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Capture.DNET2;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace Capture.Silverlight.Tests
{
    /// <summary>
    /// Runs the built SilverlightCapture.exe under Mono as the host's main process does.
    /// </summary>
    public class HelperProgramTests
    {
        private static Process StartHelper(string arguments)
        {
            // The assembly's CodeBase URI is turned into a local path and quoted, so mono receives
            // it as one argument even if the path contains spaces.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + new Uri(typeof(SilverlightCaptureModule).Assembly.CodeBase).LocalPath + "\" " + arguments);
            startInfo.UseShellExecute = false;
            return Process.Start(startInfo);
        }

        private static int RunToEnd(string arguments)
        {
            using (Process helper = StartHelper(arguments))
            {
                // Fails instead of hanging if the helper runs longer than 20 seconds.
                Assert.True(helper.WaitForExit(20000));
                return helper.ExitCode;
            }
        }

        private static AutoResetEvent CreateEvent(string name)
        {
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            // The handle from NativeUtils.CreateEvent replaces the AutoResetEvent's own, so waits
            // on this object watch the named event the helper signals. Passing false means the
            // SafeWaitHandle does not own that handle.
            waitHandle.SafeWaitHandle = new SafeWaitHandle(NativeUtils.CreateEvent(IntPtr.Zero, false, false, name), false);
            return waitHandle;
        }

        [Fact]
        public void StartsTheServerSignalsTheStartEventAndKeepsRunning()
        {
            AutoResetEvent started = CreateEvent("HelperProgramTestsStarted");
            // The arguments are this process's ID and the name of the event to signal once the
            // server has started.
            using (Process helper = StartHelper(Process.GetCurrentProcess().Id + " HelperProgramTestsStarted"))
            {
                try
                {
                    Assert.True(started.WaitOne(20000));
                    // The helper must still be running a second later. The finally block kills it
                    // so it does not outlive the fact.
                    Assert.False(helper.WaitForExit(1000));
                }
                finally
                {
                    helper.Kill();
                }
            }
        }

        [Fact]
        public void StopSignalsTheRunningServersStopEvent()
        {
            AutoResetEvent stop = CreateEvent("SilverlightCaptureStopProcessingEvent");
            Assert.Equal(0, RunToEnd("STOP"));
            Assert.True(stop.WaitOne(5000));
        }

        [Fact]
        public void NonNumericProcessIdEndsWithAnErrorBeforeSignalling()
        {
            AutoResetEvent started = CreateEvent("HelperProgramTestsNotStarted");
            // "main" is not a process ID, so the helper must exit nonzero and leave the event
            // unsignalled.
            Assert.NotEqual(0, RunToEnd("main HelperProgramTestsNotStarted"));
            Assert.False(started.WaitOne(500));
        }
    }
}
