/*
 * Stand-in for the capture host's native IPC library (OopCaptureIpc.dll), which carries capture
 * requests from the host's main process to the helper program. No main process exists on these
 * machines, so the server starts and stops cleanly and never delivers a message: the message
 * event handed to it is never signalled.
 */
#include <stdint.h>

int StartOopCaptureServer(int oopCaptureType, void *messageAvailableEventHandle,
                          void *iUnknownCaptureModule, const uint16_t *dllPath)
{
    (void)oopCaptureType;
    (void)messageAvailableEventHandle;
    (void)iUnknownCaptureModule;
    (void)dllPath;
    return 0;
}

int ProcessOopCaptureServerMessage(void)
{
    return 0;
}

int StopOopCaptureServer(void)
{
    return 0;
}
