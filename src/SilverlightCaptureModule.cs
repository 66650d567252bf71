/*
 * Lets the capture host recognise plugin windows and produce a capture tree for them. IsNETControl
 * decides from the window class name, or for "GeckoPluginWindow" windows from the modules loaded
 * in the owning process. CreateCaptureElement builds a fresh SilverlightSnapshotGenerator per call
 * and hands back its root element.
 */
using System;
using System.Diagnostics;
using System.IO;
using Capture.DNET2;

namespace Capture.Silverlight
{
    public class SilverlightCaptureModule : ICaptureModule
    {
        #region ICaptureModule Members

        public SilverlightCaptureModule()
        { }

        /// <summary>
        /// Returns true for the two class-name forms also patched in SilverlightSnapshotGenerator.
        /// For "GeckoPluginWindow" it returns true only when both agcore.dll and coreclr.dll are
        /// loaded in the window's process. All other windows return false.
        /// </summary>
        public bool IsNETControl(IntPtr windowHandle)
        {
            bool isNETControl = false;
            WindowHandleInfo windowHandleInfo = new WindowHandleInfo(windowHandle);
            if (windowHandleInfo.WindowClassName == "MicrosoftSilverlight" ||
                (windowHandleInfo.WindowClassName.StartsWith("ATL:") && windowHandleInfo.WindowClassName.EndsWith("2ED8")))
            {
                isNETControl = true;
            }
            // if this is Firefox we need to descend into the process and determine if the Silverlight.dll exists as a Module.
            else if (windowHandleInfo.WindowClassName == "GeckoPluginWindow")
            {
                using (Process process = Process.GetProcessById((int)windowHandleInfo.ProcessId))
                {
                    bool foundAgCore = false;
                    bool foundCoreClr = false;
                    foreach (ProcessModule mod in process.Modules)
                    {
                        // Only the file name is compared, case-insensitively, so the modules'
                        // folder does not matter.
                        string reducedModuleName = Path.GetFileName(mod.FileName);
                        foundAgCore = foundAgCore || String.Compare(reducedModuleName, "agcore.dll", true) == 0;
                        foundCoreClr = foundCoreClr || String.Compare(reducedModuleName, "coreclr.dll", true) == 0;
                        // anti-flicker or quirks-mode can cause CoreClr to start loading before agcore.dll, so if we find CoreClr we should immediately
                        // break out and identify this Window as a Silverlight object to prevent seeing an IsNETControl() miss
                        if (foundAgCore)
                        {
                            if (foundCoreClr)
                            {
                                isNETControl = true;
                                break;
                            }
                        }
                    }
                }
            }

            return isNETControl;
        }

        /// <summary>
        /// capElement is nulled first, so it is non-null only on OK. An OK result can still carry a
        /// null element when the walk restarted or found no window element.
        /// </summary>
        public int CreateCaptureElement(IntPtr windowHandle, IntPtr captureConfigHandle, ref CaptureElement capElement)
        {
            int returnVal = Defines.CAPRETURN_OK;
            capElement = null;

            WindowHandleInfo windowHandleInfo = new WindowHandleInfo(windowHandle);
            SilverlightSnapshotGenerator generator = new SilverlightSnapshotGenerator(windowHandleInfo, captureConfigHandle);

            returnVal = generator.GenerateSnapshot();
            if (returnVal == Defines.CAPRETURN_OK)
            {
                capElement = generator.RootSilverlightElement;
            }

            return returnVal;
        }

        public int WriteControlHTML(IntPtr windowHandle, IntPtr stream, string controlId)
        {
            return Defines.CAPRETURN_OK;
        }

        #endregion
    }
}
