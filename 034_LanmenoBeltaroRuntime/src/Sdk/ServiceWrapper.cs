namespace Lanmeno.Beltaro.Runtime.SDK
{
    using System;
    using System.Diagnostics;
    using Lanmeno.Beltaro.Plugin.Common;

    /// <summary>
    /// Wraps a plugin service so that start, stop and failures are logged through the context
    /// before exceptions are rethrown.
    /// </summary>
    public class ServiceWrapper : IService
    {
        /// <summary>
        /// Gets the service context.
        /// </summary>
        public IServiceContext Context { get; private set; }

        /// <summary>
        /// Gets the service identifier.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets whether the service has started.
        /// </summary>
        public bool Started
        {
            get
            {
                return service.Started;
            }
        }

        private Lanmeno.Beltaro.Plugin.Common.IService service;

        public ServiceWrapper
        (
            Lanmeno.Beltaro.Plugin.Common.IService service,
            string name,
            string id
        )
        {
            Trace.Assert(service != null, "Service may not be null.");
            this.service = service;
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Start(IServiceContext context)
        {
            this.Context = context;
            // The start is logged before the service runs, so a failed start still shows both a
            // start entry and an exception entry.
            Context.Log(ServiceLogType.ServiceStart, Id, new object[] { });
            try
            {
                service.Start(context.PluginContext);
            }
            catch (Exception ex)
            {
                Context.Log(ServiceLogType.ServiceException, Id, new object[] { ex });
                // Rethrows with the original stack trace preserved.
                throw;
            }
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void Stop()
        {
            // Stop requires Start to have set Context first, otherwise this throws
            // NullReferenceException.
            Context.Log(ServiceLogType.ServiceStop, Id, new object[] { });
            try
            {
                service.Stop();
            }
            catch (Exception ex)
            {
                Context.Log(ServiceLogType.ServiceException, Id, ex);
                throw;
            }
        }
    }
}
