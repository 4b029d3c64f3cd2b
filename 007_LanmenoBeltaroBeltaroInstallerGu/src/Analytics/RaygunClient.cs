/*
 * Holds one process-wide IRaygunLogger. It starts as a nested logger that ignores every exception,
 * until SetClient replaces it.
 */
using System;

namespace Lanmeno.Beltaro.BeltaroInstallerGui.Analytics
{
    public static class RaygunClient
    {
        public static void SetClient(IRaygunLogger client) { RaygunClient.client = client; }
        public static IRaygunLogger Logger { get { return client; } }
        static IRaygunLogger client = new DisabledRaygunLogger();

        class DisabledRaygunLogger : IRaygunLogger
        {
            public void Send(Exception exception) { }
        }
    }
}
