// Stand-in for System.ServiceProcess.ServiceBase (System.ServiceProcess.ServiceController), the
// Windows service host base class, whose type throws PlatformNotSupportedException on Linux.
// Run plays the service control manager: it starts the service, waits until the process is asked
// to stop (SIGTERM from systemd, or Ctrl+C) and then stops it.

using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase
    {
        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public static void Run(ServiceBase service)
        {
            using (var stopRequested = new ManualResetEventSlim(false))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopRequested.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stopRequested.Set(); }))
            {
                service.OnStart(Array.Empty<string>());
                try
                {
                    stopRequested.Wait();
                }
                finally
                {
                    service.OnStop();
                }
            }
        }
    }
}
