/*
 * Runs a capture server for other processes on a background thread and keeps it alive until the
 * main application's process ends. Start launches three threads. One registers a capture module
 * and an event handle with the native library, then loops, running each signalled message on a
 * short-lived thread that it joins. One waits on the main process and sets a shared manual-reset
 * event. One waits on a named stop event and kills the whole process if a message thread is still
 * running one second later. The server thread and the stop monitor share the current message
 * thread through a lock.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Win32.SafeHandles;

using Capture.DNET2;

namespace Capture.Silverlight
{
   internal class SilverlightCaptureServer : IDisposable
   {
      #region Static Fields

      /// <summary>
      /// Shared across processes by name: SignalStopProcessingEvent opens this exact string, so
      /// both sides must agree on it.
      /// </summary>
      private const string STOPPROCESSINGEVENTNAME = "SilverlightCaptureStopProcessingEvent";
      /// <summary>
      /// Passed as the first argument of the native start call.
      /// </summary>
      private const int SILVERLIGHTCAPTURETYPE = 0;
      // SYNCHRONIZE | EVENT_MODIFY_STATE
      private const UInt32 STOPPROCESSINGEVENTACCESS = 0x00100002;
      #endregion

      #region Fields

      /// <summary>
      /// Written by Start and cleared by WaitForServerToShutDown, both under lock(this); a null
      /// value means no server thread has been started or it has been joined.
      /// </summary>
      private Thread serverThread = null;
      /// <summary>
      /// The thread handling the current message, or null between messages; the stop monitor reads
      /// it too, so every access goes through processAMessageThreadLock.
      /// </summary>
      private Thread processAMessageThread = null;
      private readonly string dllPath = string.Empty;
      private readonly int mainAppProcessId = -1;
      /// <summary>
      /// Manual-reset, so once the main process exits it stays signalled and every later WaitAny in
      /// the server loop sees it.
      /// </summary>
      private readonly ManualResetEvent mainAppExitedEvent = new ManualResetEvent(false);
      /// <summary>
      /// Set by the server thread only after the native server starts with result 0; Start blocks
      /// on it.
      /// </summary>
      private AutoResetEvent startedProcessingMessages = new AutoResetEvent(false);
      private object processAMessageThreadLock = new object();
      #endregion

      #region Constructor

      public SilverlightCaptureServer(int mainAppProcessId)
      {
         this.mainAppProcessId = mainAppProcessId;
         dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }


      /// <summary>
      /// Finalizes an instance of the SilverlightCaptureServer class.
      /// </summary>
      ~SilverlightCaptureServer()
      {
         // The finalizer passes false, so the wait handles, which are managed objects, are left to
         // their own finalization.
         Dispose(false);
      }
      #endregion

      #region Method

      /// <summary>
      /// Starts a local server that will communicate with other processes.
      /// </summary>
      public void Start()
      {
         Thread currentServerThread = null;
         lock (this)
         {
            // A non-null copy means Start already ran, and the call returns without starting
            // anything.
            currentServerThread = serverThread;
         }

         if (currentServerThread == null)
         {
            lock (this)
            {
               // Checked again under this lock, so two concurrent calls start one server.
               if (serverThread != null)
               {
                  return;
               }

               serverThread = new Thread(new ThreadStart(ListenForAndProcessMessages));
               serverThread.SetApartmentState(ApartmentState.MTA);
               serverThread.IsBackground = true;
               serverThread.Name = "SilverlightCaptureServerThread";
               serverThread.Start();

               var waitForMainAppToExitThread = new Thread(new ThreadStart(WaitForMainAppToExit));
               waitForMainAppToExitThread.SetApartmentState(ApartmentState.MTA);
               waitForMainAppToExitThread.IsBackground = true;
               waitForMainAppToExitThread.Name = "MainAppExitMonitorThread";
               waitForMainAppToExitThread.Start();

               var waitForStopProcessingEventThread = new Thread(new ThreadStart(WaitForStopProcessingEvent));
               waitForStopProcessingEventThread.SetApartmentState(ApartmentState.MTA);
               waitForStopProcessingEventThread.IsBackground = true;
               waitForStopProcessingEventThread.Name = "StopProcessingEventMonitorThread";
               waitForStopProcessingEventThread.Start();

               // Waits while still holding the lock, so a concurrent WaitForServerToShutDown
               // blocks on the lock until the native server has started, or until the server
               // thread has ended without starting it.
               while (!startedProcessingMessages.WaitOne(100) && serverThread.IsAlive)
               {
               }
            }
         }
      }


      public void WaitForServerToShutDown()
      {
         Thread thread = null;
         lock (this)
         {
            thread = serverThread;
         }

         if (thread != null)
         {
            // Joins outside the lock so Start is not held up for the server's whole lifetime.
            thread.Join();
            lock (this)
            {
               // Clearing the field lets a later Start create a fresh server thread.
               serverThread = null;
            }
         }
      }
      #endregion

      #region IDisposable

      public bool IsDisposed { get; private set; }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool isDisposing)
      {
         if (!IsDisposed)
         {
            if (isDisposing)
            {
               // Runs only from Dispose(), never from the finalizer.
               if (mainAppExitedEvent != null)
               {
                  mainAppExitedEvent.Close();
               }

               if (startedProcessingMessages != null)
               {
                  startedProcessingMessages.Close();
               }
            }

            IsDisposed = true;
         }
      }
      #endregion

      /// <summary>
      /// Entry points of the native library; the callers treat a return of 0 as success.
      /// </summary>
      private static class OopCaptureIpc
      {
         /// <summary>
         /// Receives a raw event handle that is signalled when a message is waiting, the module's
         /// IUnknown pointer and the DLL directory as a wide string.
         /// </summary>
         [DllImport("OopCaptureIpc.dll", EntryPoint = "StartOopCaptureServer")]
         public static extern int StartOopCaptureServer(int oopCaptureType,
            IntPtr messageAvailableEventHandle,
            IntPtr iUnknownCaptureModule,
            [MarshalAs(UnmanagedType.LPWStr)] string dllPath);

         /// <summary>
         /// Handles one pending message; called once per signal on its own thread.
         /// </summary>
         [DllImport("OopCaptureIpc.dll", EntryPoint = "ProcessOopCaptureServerMessage")]
         public static extern int ProcessSilverlightCaptureServerMessage();

         [DllImport("OopCaptureIpc.dll", EntryPoint = "StopOopCaptureServer")]
         public static extern int StopSilverlightCaptureServer();
      }

      private void ListenForAndProcessMessages()
      {
         var processMessageReturnValue = 0;

         // The raw handle goes to the native library, and the using block spans the whole loop and
         // the stop call.
         using (var messageReceivedEvent = new AutoResetEvent(false))
         {
            var messageReceivedHandle = messageReceivedEvent.SafeWaitHandle.DangerousGetHandle();

            var captureModule = new DNETCaptureModule();

            var captureModuleWrappers = new ArrayList();
            captureModuleWrappers.Add(new SilverlightCaptureModuleWrapper(dllPath));

            captureModule.SetOverrideCaptureModuleWrappers(captureModuleWrappers);

            // A non-zero result skips the native start entirely and the thread simply ends.
            processMessageReturnValue = captureModule.SetDllPath(dllPath);
            if (processMessageReturnValue == 0)
            {
               // GetIUnknownForObject adds a COM reference; the Marshal.Release in the finally
               // balances it whether or not the server starts.
               var iUnknownCaptureModule = Marshal.GetIUnknownForObject(captureModule);
               if (iUnknownCaptureModule != IntPtr.Zero)
               {
                  try
                  {
                     processMessageReturnValue = OopCaptureIpc.StartOopCaptureServer(SILVERLIGHTCAPTURETYPE,
                                                                                     messageReceivedHandle,
                                                                                     iUnknownCaptureModule,
                                                                                     dllPath);
                     if (processMessageReturnValue == 0)
                     {
                        startedProcessingMessages.Set();
                        // Cleared by the message thread after an SEHException, so the native stop
                        // call is then skipped.
                        var performCleanShutdown = true;

                        try
                        {
                           var processMessages = true;
                           while (processMessages)
                           {
                              // WaitAny returns the lowest signalled index, so when a message and
                              // the main app's exit are both pending, the message is handled
                              // first.
                              var events = new WaitHandle[] { messageReceivedEvent,
                                                              mainAppExitedEvent };
                              var messageReceived = false;
                              try
                              {
                                 var whichEventSignaled = WaitHandle.WaitAny(events);
                                 messageReceived = (whichEventSignaled == 0);
                              }
                              catch (ArgumentNullException)
                              { }
                              catch (NotSupportedException)
                              { }
                              catch (ApplicationException)
                              { }
                              catch (AbandonedMutexException)
                              { }
                              catch (ArgumentException)
                              { }
                              catch (InvalidOperationException)
                              { }

                              // If WaitAny threw, messageReceived stays false and the loop ends
                              // just as it does on the main app's exit.
                              if (messageReceived)
                              {
                                 processMessageReturnValue = 0;
                                 Exception processAMessageException = null;

                                 // The lambda closes over processMessages, performCleanShutdown
                                 // and processAMessageException, so values it writes are visible
                                 // to this loop after Join returns.
                                 ThreadStart processAMessageThreadStart = new ThreadStart(() =>
                                 {
                                    try
                                    {
                                       try
                                       {
                                          processMessageReturnValue = OopCaptureIpc.ProcessSilverlightCaptureServerMessage();
                                       }
                                       catch (SEHException)
                                       {
                                          processMessages = false;
                                          performCleanShutdown = false;
                                          throw;
                                       }
                                    }
                                    catch (Exception ex)
                                    {
                                       // Recorded so the server thread can rethrow it after the
                                       // join.
                                       processAMessageException = ex;
                                    }
                                 });

                                 try
                                 {
                                    Thread currentProcessAMessageThread = null;
                                    lock (processAMessageThreadLock)
                                    {
                                       // Each message gets its own thread so the stop monitor can
                                       // join it with a timeout; creating and starting it under
                                       // the lock means the monitor sees either null or a started
                                       // thread.
                                       processAMessageThread = new Thread(processAMessageThreadStart);
                                       processAMessageThread.SetApartmentState(ApartmentState.MTA);
                                       processAMessageThread.IsBackground = true;
                                       processAMessageThread.Name = "ProcessAMessageThread";
                                       processAMessageThread.Start();
                                       currentProcessAMessageThread = processAMessageThread;
                                    }

                                    // Joined outside the lock so the stop monitor can read the
                                    // field while the message runs.
                                    currentProcessAMessageThread.Join();
                                 }
                                 finally
                                 {
                                    lock (processAMessageThreadLock)
                                    {
                                       // Cleared before the next wait, so a stop signal arriving
                                       // between messages finds null and does nothing.
                                       processAMessageThread = null;
                                    }

                                    if (processAMessageException != null)
                                    {
                                       // A ThreadAbortException is not rethrown, and the loop goes
                                       // on waiting.
                                       if (!(processAMessageException is ThreadAbortException))
                                       {
                                          throw processAMessageException;
                                       }
                                    }
                                 }
                              }
                              else
                              {
                                 // if we can't wait on the event or the mainApp has exited, then we're done
                                 processMessages = false;
                              }
                           }
                        }
                        finally
                        {
                           if (performCleanShutdown)
                           {
                              // Runs on every exit from the loop unless the native call raised an
                              // SEHException.
                              OopCaptureIpc.StopSilverlightCaptureServer();
                           }
                        }
                     }
                  }
                  finally
                  {
                     Marshal.Release(iUnknownCaptureModule);
                  }
               }
            }
         }
      }

      private void WaitForMainAppToExit()
      {
         try
         {
            // If no process has this id, GetProcessById throws, and the catch below takes the main
            // app as exited.
            using (var process = Process.GetProcessById(mainAppProcessId))
            {
               if (process != null)
               {
                  // Covers a main process that exited before this thread could wait on it.
                  if (process.HasExited)
                  {
                     mainAppExitedEvent.Set();
                  }
                  else
                  {
                     // Polled, since under Mono WaitForExit returns at once for a process that
                     // is not a child of this one.
                     while (!process.HasExited)
                     {
                        Thread.Sleep(100);
                     }
                     mainAppExitedEvent.Set();
                  }
               }
            }
         }
         catch (Exception)
         {
            mainAppExitedEvent.Set();
         }
      }

      private void WaitForStopProcessingEvent()
      {
         var stopProcessingEventHandle = NativeUtils.CreateEvent(IntPtr.Zero,
                                                                 false,
                                                                 false,
                                                                 STOPPROCESSINGEVENTNAME);
         // A zero handle means the named event could not be obtained, and this thread ends without
         // monitoring.
         if (stopProcessingEventHandle != IntPtr.Zero)
         {
            using (var stopProcessingEvent = new AutoResetEvent(false))
            {
               // ownsHandle is true, so disposing the event closes the native handle.
               stopProcessingEvent.SafeWaitHandle = new SafeWaitHandle(stopProcessingEventHandle, true);

               var waitForEvent = true;
               while (waitForEvent)
               {
                  // With no timeout, WaitOne returns true each time, so this loop answers every
                  // signal for the life of the thread.
                  if (stopProcessingEvent.WaitOne())
                  {
                     Thread currentProcessAMessageThread = null;
                     lock (processAMessageThreadLock)
                     {
                        currentProcessAMessageThread = processAMessageThread;
                     }

                     // With no message in progress the signal is ignored and the server keeps
                     // running; the loop ends only on the main app's exit.
                     if (currentProcessAMessageThread != null)
                     {
                        // For example, a message that is still running after 1000 ms causes the
                        // whole process, server included, to be killed.
                        if (!currentProcessAMessageThread.Join(1000))
                        {
                           var currentProcess 
                                        = Process.GetCurrentProcess();
                           try
                           {
                              currentProcess.Kill(); 
                           }
                           finally
                           {
                              if (currentProcess != null)
                              { 
                                 currentProcess.Dispose(); 
                              }
                           }
                        }
                     }
                  }
                  else
                  {
                     waitForEvent = false;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Opens the event rather than creating it, so if no server has created it yet the call does
      /// nothing.
      /// </summary>
      public static void SignalStopProcessingEvent()
      {
         IntPtr eventHandle = NativeUtils.OpenEvent(STOPPROCESSINGEVENTACCESS,
                                                    false,
                                                    STOPPROCESSINGEVENTNAME);
         if (eventHandle != IntPtr.Zero)
         {
            try
            {
               NativeUtils.SetEvent(eventHandle);
            }
            finally
            {
               // The handle from OpenEvent is closed even if SetEvent throws.
               NativeUtils.CloseHandle(eventHandle);
            }
         }
      }
   }
}
