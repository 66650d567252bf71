using System.Reflection;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Registers SilverlightCaptureModule with the base wrapper. It passes a predicate that accepts
    /// every assembly, plus the executable and type names, and then sets captureModule directly to
    /// a new instance.
    /// </summary>
    public class SilverlightCaptureModuleWrapper : CaptureModuleWrapper
    {
        public SilverlightCaptureModuleWrapper(string dllPath)
            : base(DummyReturnsTrue, "SilverlightCapture.exe", "SilverlightCapture.SilverlightCaptureModule")
        {
            captureModule = new SilverlightCaptureModule();
        }

        private static bool DummyReturnsTrue(Assembly assembly)
        {
            return true;
        }
    }
}
