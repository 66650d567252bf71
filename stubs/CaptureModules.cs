/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): the interface of a capture
 * module, the wrapper that registers one, and the COM-visible module that the helper program hands
 * to the native IPC library. No main process sends requests here, so nothing is dispatched through
 * them. Only what the module calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Capture.DNET2
{
    public interface ICaptureModule
    {
        bool IsNETControl(IntPtr windowHandle);

        int CreateCaptureElement(IntPtr windowHandle, IntPtr captureConfigHandle, ref CaptureElement capElement);

        int WriteControlHTML(IntPtr windowHandle, IntPtr stream, string controlId);
    }

    public class CaptureModuleWrapper
    {
        protected ICaptureModule captureModule;

        public CaptureModuleWrapper(Predicate<Assembly> acceptAssembly, string executableName, string typeName)
        {
        }
    }

    [ComVisible(true)]
    public class DNETCaptureModule
    {
        private ArrayList overrideCaptureModuleWrappers = new ArrayList();
        private string dllPath = string.Empty;

        public void SetOverrideCaptureModuleWrappers(ArrayList wrappers)
        {
            overrideCaptureModuleWrappers = wrappers;
        }

        /// <summary>
        /// 0 for an existing folder, an argument error otherwise.
        /// </summary>
        public int SetDllPath(string path)
        {
            if (!Directory.Exists(path))
            {
                return ErrorCodes.CAPTURE_ERROR_ARGUMENTS;
            }
            dllPath = path;
            return ErrorCodes.CAPTURE_ERROR_NONE;
        }
    }
}
