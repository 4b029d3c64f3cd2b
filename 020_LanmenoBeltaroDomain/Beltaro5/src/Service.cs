using System;
using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A service of a plugin (e.g. a timer or a listener) and the functions that run on its events.
    /// </summary>
    public class Service : Component
    {
        private readonly ServiceProvider provider;

        /// <summary>
        /// Creates a service of the provider of the given type name.
        /// </summary>
        /// <param name="name">The name of the service.</param>
        /// <param name="serviceType">The assembly-qualified name of the service provider type.</param>
        /// <param name="additionalParameters">Any additional parameters required to create an instance of the provider type.</param>
        /// <param name="id">The id of the service; a new one is generated if none is given.</param>
        /// <param name="serviceProviderResolver">Creates the provider; by default the type name must load as it is.</param>
        public Service(string name, string serviceType, object[] additionalParameters = null, string id = null, IServiceProviderResolver serviceProviderResolver = null)
            : base(name, id)
        {
            Events = new ObservableCollection<ServiceEvent>();
            Events.CollectionChanged += (x, y) => HandleCollectionChange(y);
            provider = (serviceProviderResolver ?? DefaultProviderResolver.Instance).Create(serviceType, additionalParameters);
        }

        /// <summary>
        /// The data the provider's designer gave, as stored.
        /// </summary>
        public ImmutableServiceData Data { get; private set; }

        public ObservableCollection<ServiceEvent> Events { get; }

        public void SetData(IServiceData data)
        {
            SetData(ImmutableServiceData.From(data));
        }

        public void SetData(ImmutableServiceData data)
        {
            Data = data;
        }

        public override void UpdateExistingData()
        {
            if (Data != null && provider.TryUpdateToLatestVersion(Data, new UpdateContext(this), out var newData))
                SetData(newData);
        }

        /// <summary>
        /// Creates a designer of the provider: on the service's data, or a new one if it has none.
        /// </summary>
        public ServiceDesigner CreateDesigner(IDesignerContext context)
        {
            return Data == null ? provider.CreateDesigner(context) : provider.CreateDesigner(Data, context);
        }

        public override Type GetComponentType()
        {
            return provider.GetType();
        }

        /// <summary>
        /// Gets the data in scope of the service: the settings.
        /// </summary>
        public override ScopedData GetDataInScope()
        {
            return new ScopedData(DataScope.Of(this, false));
        }
    }
}
