/*
 * Wraps a plugin service provider, created by reflection, and keeps an immutable data snapshot
 * next to observable Events and ServiceFunctions collections that mirror it. SetData replaces the
 * snapshot and then reconciles both collections against it by PluginId. The IReferenceHolder
 * members build a new snapshot with TryUpdateProperties and local helpers. They then either pass
 * it to the provider's ReferencesChanged and feed the result back through SetData, or assign Data
 * directly. Copying goes through a private constructor that reuses the same provider instance and
 * data snapshot and copies each event and function with a shared id map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a service in the Beltaro application.
    /// </summary>
    public class Service : Component, IReferenceHolder
    {
        /// <summary>
        /// Assigned only in the constructors. Every designer, code generator, version-update and
        /// references-changed call is sent to this instance.
        /// </summary>
        private readonly IServiceProvider provider;

        /// <summary>
        /// Stays unset after the public constructor until SetData or the Data setter runs;
        /// CreateNew fills it straight away from a fresh designer. Several members check it for
        /// null before use.
        /// </summary>
        private ImmutableServiceData data;

        /// <summary>
        /// The service-level events defined by this service.
        /// </summary>
        public ObservableCollection<ServiceEvent> Events { get; } = new ObservableCollection<ServiceEvent>();

        /// <summary>
        /// The service functions defined by this service.
        /// </summary>
        public ObservableCollection<ServiceFunction> ServiceFunctions { get; } = new ObservableCollection<ServiceFunction>();

        /// <summary>
        /// A null additionalParameters becomes an empty array, so Activator picks the provider's
        /// parameterless constructor. If the created object does not implement IServiceProvider,
        /// the `as` cast yields null and the throw expression raises an exception naming the type.
        /// </summary>
        public Service(string name, Type providerType, object[] additionalParameters = null, string id = null)
            : base(name, id)
        {
            // The collection change handlers are attached before anything can be added to Events
            // or ServiceFunctions, so every later add or remove is forwarded.
            Initialize();
            provider = Activator.CreateInstance(providerType, additionalParameters ?? Array.Empty<object>()) as IServiceProvider ??
                throw new Exception($"[{providerType.Name}] is not a service provider type.");
        }

        /// <summary>
        /// Used only by Copy. The base copy receives the same idMap by reference, so ids it remaps
        /// can be seen by the event and function copies below.
        /// </summary>
        private Service(Service copyFrom, ref Dictionary<string, string> idMap) : base(copyFrom, ref idMap)
        {
            Initialize();
            data = copyFrom.data;
            provider = copyFrom.provider;
            foreach (var serviceEvent in copyFrom.Events)
            {
                // Each event copies itself with the shared idMap, so old-to-new id pairs stay
                // consistent across the whole copied tree.
                Events.Add(serviceEvent.Copy(ref idMap) as ServiceEvent);
            }
            foreach (var serviceFunction in copyFrom.ServiceFunctions)
            {
                ServiceFunctions.Add(serviceFunction.Copy(ref idMap) as ServiceFunction);
            }
        }

        /// <summary>
        /// The service's immutable data.
        /// </summary>
        public ImmutableServiceData Data
        {
            get => data;
            // Assigning Data directly does not touch Events or ServiceFunctions; only SetData
            // reconciles those collections with the new snapshot.
            internal set => ChangeProperty(ref data, value);
        }

        /// <summary>
        /// Sets the service's data.
        /// </summary>
        /// <param name="data">The IServiceData instance to set.</param>
        public void SetData(IServiceData data)
        {
            // The mutable data is converted to the immutable form using this component's
            // TypeRegister, then handled by the overload below.
            SetData(data.ToImmutableServiceData(TypeRegister));
        }

        /// <summary>
        /// Sets the service's data.
        /// </summary>
        /// <param name="data">The ImmutableServiceData instance to set.</param>
        public void SetData(ImmutableServiceData data)
        {
            // Reconciles Events against the snapshot by PluginId. For example, existing events A
            // and B with incoming data B and C: B is updated in place, A is removed, and a new
            // event for C is created and appended. Objects that survive keep their identity.
            void UpdateEvents(ImmutableServiceData data)
            {
                var existingEvents = new List<ServiceEvent>();
                var newEvents = new List<ImmutableEventData>();
                foreach (var eventData in data.Events)
                {
                    // Matches on the first event with the same PluginId, so duplicate PluginIds in
                    // the data would all update the same existing event.
                    var serviceEvent = Events.FirstOrDefault(x => x.PluginId == eventData.PluginId);
                    if (serviceEvent == null)
                    {
                        newEvents.Add(eventData);
                    }
                    else
                    {
                        existingEvents.Add(serviceEvent);
                        serviceEvent.Name = eventData.Name;
                        // Parameters go through SetEventParameters, so an unchanged parameter set
                        // keeps the existing generated type instead of creating a new one.
                        SetEventParameters(serviceEvent, eventData.Parameters);
                        serviceEvent.Result = eventData.Result;
                    }
                }
                // Except is evaluated lazily over Events. ToArray materialises it first, because
                // removing from the collection while it is being enumerated would throw.
                foreach (var serviceEvent in Events.Except(existingEvents).ToArray())
                {
                    Events.Remove(serviceEvent);
                }
                // New events are appended after the survivors, so the order of Events can differ
                // from the order in the data.
                foreach (var eventData in newEvents)
                {
                    var serviceEvent = new ServiceEvent(eventData.Name)
                    {
                        PluginId = eventData.PluginId
                    };
                    SetEventParameters(serviceEvent, eventData.Parameters);
                    serviceEvent.Result = eventData.Result;
                    Events.Add(serviceEvent);
                }
            }

            // Same reconcile-by-PluginId approach as UpdateEvents. Function parameters are
            // assigned as a single type reference directly, with no generated-type comparison.
            void UpdateServiceFunctions(ImmutableServiceData data)
            {
                var existingServiceFunctions = new List<ServiceFunction>();
                var newServiceFunctions = new List<ImmutableServiceFunctionData>();
                foreach (var serviceFunctionData in data.ServiceFunctions)
                {
                    var serviceFunction = ServiceFunctions.FirstOrDefault(f => f.PluginId == serviceFunctionData.PluginId);
                    if (serviceFunction == null)
                    {
                        newServiceFunctions.Add(serviceFunctionData);
                    }
                    else
                    {
                        existingServiceFunctions.Add(serviceFunction);
                        serviceFunction.Name = serviceFunctionData.Name;
                        serviceFunction.Parameters = serviceFunctionData.Parameters;
                        serviceFunction.Result = serviceFunctionData.Result;
                    }
                }
                // Materialised with ToArray for the same reason as the event removal loop.
                foreach (var serviceFunction in ServiceFunctions.Except(existingServiceFunctions).ToArray())
                {
                    ServiceFunctions.Remove(serviceFunction);
                }
                foreach (var serviceFunctionData in newServiceFunctions)
                {
                    var serviceFunction = new ServiceFunction(serviceFunctionData.Name)
                    {
                        PluginId = serviceFunctionData.PluginId,
                        Parameters = serviceFunctionData.Parameters,
                        Result = serviceFunctionData.Result
                    };
                    ServiceFunctions.Add(serviceFunction);
                }
            }

            // The snapshot is stored before the collections are reconciled, so handlers reacting
            // to collection changes already see the new Data.
            Data = data;
            UpdateEvents(data);
            UpdateServiceFunctions(data);
        }

        /// <summary>
        /// Updates the data of this service when the version of the service provider used to create this instance does not match
        /// the current version of that provider. If the provider can update the data to be consistent with the latest version of
        /// that provider, this method will call SetData with the updated data.
        /// </summary>
        public override void UpdateExistingData()
        {
            // The provider receives a mutable copy of the data and a context for this service. The
            // data is replaced only when it reports that an update was made.
            if (provider.TryUpdateToLatestVersion(Data.ToServiceData(), new UpdateContext(this), out var updatedData))
            {
                SetData(updatedData);
            }
        }

        /// <summary>
        /// Gets the data that is in scope at the root scope level of this component.
        /// </summary>
        /// <returns>A ScopedData instance that represents the data that is in scope at the root scope level of this component.</returns>
        public override ScopedData GetDataInScope()
        {
            return new ScopedData(DataOutputBuilder.GetDataInScope(this, false));
        }

        /// <summary>
        /// Creates a service designer instance for this service.
        /// </summary>
        public IServiceDesigner CreateDesigner(IServiceDesignerContext context = null)
        {
            // When no context is given, one bound to this service is created. If no data has been
            // set yet, null is passed, the same as when CreateNew asks for initial data.
            return provider.CreateDesigner(context ?? new ServiceDesignerContext(this), data?.ToServiceData());
        }

        /// <summary>
        /// Creates a service code generator instance for this service.
        /// </summary>
        public IServiceCodeGenerator CreateCodeGenerator()
        {
            return provider.CreateCodeGenerator();
        }

        /// <summary>
        /// Gets the service's data as an IServiceData instance.
        /// </summary>
        /// <returns>The service's data as an IServiceData instance.</returns>
        public IServiceData GetServiceData()
        {
            return data.ToServiceData();
        }

        /// <summary>
        /// Gets the type of the service provider that services an instance of this Service class.
        /// </summary>
        /// <returns>The type of the service provider that services an instance of this Service class.</returns>
        public override Type GetComponentType()
        {
            return provider.GetType();
        }

        /// <summary>
        /// Gets the name of the service provider that services an instance of this Service class.
        /// </summary>
        /// <returns>The name of the service provider that services an instance of this Service class.</returns>
        public override string GetComponentName()
        {
            return provider.Name;
        }

        /// <summary>
        /// Static method to create a new Service instance with a given service provider type.
        /// </summary>
        public static Service CreateNew(Type serviceType, object[] additionalParameters = null)
        {
            // Every new service starts with the fixed name "Service1". The designer is created
            // with null data so the provider supplies its initial data. SetData then fills Data,
            // Events and ServiceFunctions from that data.
            var service = new Service("Service1", serviceType, additionalParameters);
            var designer = service.provider.CreateDesigner(new ServiceDesignerContext(service), null);
            service.SetData(designer.GetServiceData());
            return service;
        }

        /// <summary>
        /// Gets whether or not the service has any data references.
        /// </summary>
        public bool HasReferences => Data?.Properties.Select(p => p.Value).OfType<IExpression>().Any(ex => ex.HasReferences) == true;

        #region Copying

        /// <summary>
        /// newId is not used here. The copy keeps ids mapped only through idMap in the private
        /// constructor.
        /// </summary>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new Service(this, ref idMap);
        }

        #endregion

        #region Helper methods

        private void Initialize()
        {
            // Both handlers forward the change arguments along with the name of the collection
            // that raised them.
            Events.CollectionChanged += (x, y) => HandleCollectionChange(y, nameof(Events));
            ServiceFunctions.CollectionChanged += (x, y) => HandleCollectionChange(y, nameof(ServiceFunctions));
        }

        /// <summary>
        /// Sets the parameters of the given ServiceEvent instance based on the given immutable event parameter data.
        /// </summary>
        private void SetEventParameters(ServiceEvent serviceEvent, IEnumerable<ImmutableEventParameterData> parameters)
        {
            // No parameters clears the event's parameter type entirely, rather than leaving an
            // empty generated type.
            if (!parameters.Any())
            {
                serviceEvent.Parameters = null;
                return;
            }

            // Compares parameters as sets of (Name, TypeReference) pairs, so order and duplicates
            // are ignored. For example, existing (a,int),(b,string) and incoming
            // (b,string),(a,int) match, and the current type is kept. Equality depends on the type
            // references' own Equals and GetHashCode.
            bool TypesMatch()
            {
                // At this point the incoming parameters are non-empty, so a null existing type
                // always counts as a mismatch.
                if (serviceEvent.Parameters == null) return !parameters.Any();

                var serviceEventParameters = new HashSet<(string Name, ITypeReference TypeReference)>(
                    serviceEvent.Parameters.GetProperties().Select(p => (p.Name, p.TypeReference)));
                var eventParameters = parameters.Select(p => (p.Name, p.TypeReference));

                return serviceEventParameters.SetEquals(eventParameters);
            }

            if (!TypesMatch())
            {
                // On a mismatch a new generated type is registered, with one read-write property
                // for each incoming parameter. This replaces the event's previous parameter type.
                serviceEvent.Parameters = TypeRegister.CreateGenerated(parameters.Select(
                    p => TypeRegister.CreateTypeProperty(
                        new TypePropertyDetail(p.Name, p.TypeReference, Lanmeno.Beltaro.Interfaces.Plugin.Types.AccessType.ReadWrite)))
                    .ToArray());
            }
        }

        #endregion
        #region IReferenceHolder

        /// <summary>
        /// A service holds no process, service-function or service references, so those getters
        /// return empty sequences and the matching update methods do nothing.
        /// </summary>
        IEnumerable<ProcessReference> IReferenceHolder.GetProcessReferences()
        {
            return Enumerable.Empty<ProcessReference>();
        }

        IEnumerable<ServiceFunctionReference> IReferenceHolder.GetServiceFunctionReferences()
        {
            return Enumerable.Empty<ServiceFunctionReference>();
        }

        IEnumerable<IReference> IReferenceHolder.GetDataReferences()
        {
            // Data references come only from property values that are expressions. Other property
            // values add nothing.
            return data == null ? Enumerable.Empty<IReference>() : data.Properties.Select(p => p.Value).OfType<IExpression>().SelectMany(x => x.References);
        }

        IEnumerable<ICustomTypeReference> IReferenceHolder.GetCustomTypeReferences()
        {
            // Custom type references are gathered from property values, property types, event
            // parameters, event results, function parameters and function results. Distinct with
            // the comparer removes repeats found in more than one place.
            if (data == null) return Enumerable.Empty<ICustomTypeReference>();
            var customTypeReferences = new List<ICustomTypeReference>();
            customTypeReferences.AddRange(data.Properties.SelectMany(p => p.Value.GetCustomTypeReferences()));
            customTypeReferences.AddRange(data.Properties.SelectMany(p => p.TypeReference.GetCustomTypeReferences()));
            customTypeReferences.AddRange(data.Events.SelectMany(e => e.Parameters.SelectMany(p => p.TypeReference.GetCustomTypeReferences())));
            customTypeReferences.AddRange(data.Events.SelectMany(e => e.Result.GetCustomTypeReferences()));
            customTypeReferences.AddRange(data.ServiceFunctions.SelectMany(f => f.Parameters.GetCustomTypeReferences()));
            customTypeReferences.AddRange(data.ServiceFunctions.SelectMany(f => f.Result.GetCustomTypeReferences()));
            return customTypeReferences.Distinct(new ICustomTypeReferenceComparer());
        }

        IEnumerable<TypePropertyReference> IReferenceHolder.GetCustomTypePropertyReferences()
        {
            // Each property's value is parsed according to its declared type reference to find the
            // type-property references it contains.
            return data == null
                ? Enumerable.Empty<TypePropertyReference>()
                : data.Properties.SelectMany(p => p.Value.GetTypePropertyReferenceParser(p.TypeReference).GetTypePropertyReferences());
        }

        IEnumerable<ServiceReference> IReferenceHolder.GetServiceReferences()
        {
            return Enumerable.Empty<ServiceReference>();
        }

        ITypeReference IReferenceHolder.GetProcessResultTypeReference()
        {
            return null;
        }

        void IReferenceHolder.UpdateProcessReference(ProcessReference @new, ProcessReference old)
        {
        }

        void IReferenceHolder.UpdateServiceFunctionReference(ServiceFunctionReference @new, ServiceFunctionReference old)
        {
        }

        void IReferenceHolder.UpdateDataReference(IReference @new, IReference old)
        {
            // Only properties whose expression currently contains the old reference are rewritten.
            // All other properties report no change.
            var updatePropertyDelegate = new UpdatePropertyDelegate(delegate (ref ImmutablePropertyData property)
            {
                if (property.Value is IExpression expression && expression.References.Contains(old))
                {
                    // Update references
                    var newExpression = expression.UpdateReference(@new, old);
                    // Only update the runtime value if the new expression is not a C# expression which represents a successful result
                    if (!(newExpression is CSharpExpression) || !(newExpression as CSharpExpression).HasSuccessResult)
                    {
                        // Can't update runtime value for a C# expression, C# expressions always return their last runtime value
                        newExpression.RefreshRuntimeValues(GetDataInScope());
                    }
                    // WithValue produces a replacement property. Assigning it through the ref
                    // parameter is how TryUpdateProperties collects the change.
                    property = property.WithValue(newExpression);
                    return true;
                }
                return false;
            });

            // When something changed, the provider can adjust the rewritten data through
            // ReferencesChanged. Its result goes through SetData, so Events and ServiceFunctions
            // are reconciled too.
            if (data != null && TryUpdateProperties(data, out var updatedData, updatePropertyDelegate))
            {
                var serviceData = updatedData.ToServiceData();
                SetData(provider.ReferencesChanged(serviceData, new ReferenceContext(this)));
            }
        }

        void IReferenceHolder.UpdateCustomTypeReference(ICustomTypeReference @new, ICustomTypeReference old)
        {
            if (data == null) return;

            // Properties, events and functions are updated in three stages that build on
            // updatedData. TryUpdateProperties returns the original data when nothing changed, so
            // updatedData is always usable by the later stages.
            var typePropertiesUpdated = TryUpdateProperties(data, out var updatedData, delegate (ref ImmutablePropertyData property)
            {
                bool TypeReferenceMatches(ICustomTypeReference t) => t.Equals(old);

                var propertyUpdated = false;

                // The cheap Any check skips properties that do not mention the old type. A
                // property counts as updated only if the helper also reports success.
                if (property.Value.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                    CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(property.Value, @new, old, TypeRegister, out var updatedTypeReference))
                {
                    property = property.WithValue(updatedTypeReference);
                    propertyUpdated = true;
                }
                // The declared type is checked separately from the value, so a single property can
                // have both its value and its type rewritten.
                if (property.TypeReference.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                    CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(property.TypeReference, @new, old, TypeRegister, out updatedTypeReference))
                {
                    property = property.WithTypeReference(updatedTypeReference);
                    propertyUpdated = true;
                }
                return propertyUpdated;
            });

            // Events are read from the original data, but the result is applied to updatedData,
            // which may already carry rewritten properties.
            var eventsUpdated = TryUpdateEvents(data.Events, out var updatedEvents);
            if (eventsUpdated)
            {
                updatedData = updatedData.WithEvents(updatedEvents);
            }

            bool TryUpdateEvents(IEnumerable<ImmutableEventData> events, out List<ImmutableEventData> updatedEvents)
            {
                bool TypeReferenceMatches(ICustomTypeReference t) => t.Equals(old);

                var serviceEventsUpdated = false;
                updatedEvents = new List<ImmutableEventData>();
                foreach (var serviceEvent in events)
                {
                    var updatedEvent = serviceEvent;
                    var updatedParameters = new List<ImmutableEventParameterData>();
                    bool parametersUpdated = false;
                    // Only parameters whose type reference was successfully rewritten are rebuilt;
                    // the rest are reused. The parameter list is replaced only if at least one
                    // changed.
                    foreach (var parameter in serviceEvent.Parameters)
                    {
                        if (parameter.TypeReference.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                            CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(parameter.TypeReference, @new, old, TypeRegister, out var updatedTypeReference))
                        {
                            updatedParameters.Add(new ImmutableEventParameterData(parameter.Name, updatedTypeReference));
                            parametersUpdated = true;
                        }
                        else
                        {
                            updatedParameters.Add(parameter);
                        }
                    }
                    if (parametersUpdated)
                    {
                        updatedEvent = updatedEvent.WithParameters(updatedParameters);
                        serviceEventsUpdated = true;
                    }
                    // The result is checked on updatedEvent, so an event whose parameters were
                    // just rewritten keeps those changes when its result is rewritten too.
                    if (updatedEvent.Result.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                        CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(updatedEvent.Result, @new, old, TypeRegister, out var updatedResultTypeReference))
                    {
                        updatedEvent = updatedEvent.WithResult(updatedResultTypeReference);
                        serviceEventsUpdated = true;
                    }
                    updatedEvents.Add(updatedEvent);
                }
                return serviceEventsUpdated;
            }

            // Functions are updated last, again applied on top of whatever updatedData holds after
            // the property and event stages.
            var serviceFunctionsUpdated = TryUpdateServiceFunctions(data.ServiceFunctions, out var updatedServiceFunctions);
            if (serviceFunctionsUpdated)
            {
                updatedData = updatedData.WithServiceFunctions(updatedServiceFunctions);
            }

            bool TryUpdateServiceFunctions(IEnumerable<ImmutableServiceFunctionData> serviceFunctions, out List<ImmutableServiceFunctionData> updatedServiceFunctions)
            {
                bool TypeReferenceMatches(ICustomTypeReference t) => t.Equals(old);

                var serviceFunctionsUpdated = false;
                updatedServiceFunctions = new List<ImmutableServiceFunctionData>();
                foreach (var serviceFunction in serviceFunctions)
                {
                    var updatedServiceFunction = serviceFunction;
                    // A function's parameters are a single type reference, so it is rewritten as a
                    // whole rather than one parameter at a time.
                    if (serviceFunction.Parameters.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                        CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(serviceFunction.Parameters, @new, old, TypeRegister, out var updatedTypeReference))
                    {
                        updatedServiceFunction = updatedServiceFunction.WithParameters(updatedTypeReference);
                        serviceFunctionsUpdated = true;
                    }
                    if (updatedServiceFunction.Result.GetCustomTypeReferences().Any(TypeReferenceMatches) &&
                        CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(updatedServiceFunction.Result, @new, old, TypeRegister, out updatedTypeReference))
                    {
                        updatedServiceFunction = updatedServiceFunction.WithResult(updatedTypeReference);
                        serviceFunctionsUpdated = true;
                    }
                    updatedServiceFunctions.Add(updatedServiceFunction);
                }
                return serviceFunctionsUpdated;
            }

            // The provider is notified once, after all three stages, and only if at least one
            // stage changed something.
            if (typePropertiesUpdated || eventsUpdated || serviceFunctionsUpdated)
            {
                SetData(provider.ReferencesChanged(updatedData.ToServiceData(), new ReferenceContext(this)));
            }
        }

        /// <summary>
        /// Type-property references are matched by Id only.
        /// </summary>
        void IReferenceHolder.UpdateCustomTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
        {
            var updatePropertyDelegate = new UpdatePropertyDelegate(delegate (ref ImmutablePropertyData property)
            {
                var typePropertyReferenceParser = property.Value.GetTypePropertyReferenceParser(property.TypeReference);
                if (typePropertyReferenceParser.GetTypePropertyReferences().Any(r => r.Id == old.Id))
                {
                    property = property.WithValue(typePropertyReferenceParser.UpdateTypePropertyReference(@new, old));
                    return true;
                }
                return false;
            });

            // The rewritten data is assigned directly to Data. The provider is not notified, and
            // Events and ServiceFunctions are not reconciled.
            if (data != null && TryUpdateProperties(data, out var updatedData, updatePropertyDelegate))
            {
                Data = updatedData;
            }
        }
        void IReferenceHolder.RemoveNonExistentPropertyReferences(IEnumerable<TypePropertyReference> currentPropertyReferences)
        {
        }

        void IReferenceHolder.UpdateServiceReference(ServiceReference @new, ServiceReference old)
        {
        }

        void IReferenceHolder.UpdateProcessResultTypeReference(ITypeReference @new, ITypeReference old)
        {
        }

        /// <summary>
        /// The ref parameter lets an update replace the property in place. The return value reports
        /// whether it did.
        /// </summary>
        private delegate bool UpdatePropertyDelegate(ref ImmutablePropertyData property);

        /// <summary>
        /// Visits every property once and builds a full new list. For example, with three
        /// properties where only the second changes, the list holds the original first, the updated
        /// second and the original third. When nothing changes, the same data instance is returned
        /// and the new list is discarded.
        /// </summary>
        private static bool TryUpdateProperties(ImmutableServiceData data, out ImmutableServiceData updatedData, UpdatePropertyDelegate updateDelegate)
        {
            var hasUpdatedProperties = false;
            var updatedProperties = new List<ImmutablePropertyData>();
            foreach (var property in data.Properties)
            {
                var updatedProperty = property;
                // The delegate is called before the || so that it runs for every property.
                // Reversing the operands would short-circuit and skip the properties after the
                // first change.
                hasUpdatedProperties = updateDelegate(ref updatedProperty) || hasUpdatedProperties;
                updatedProperties.Add(updatedProperty);
            }
            updatedData = hasUpdatedProperties ? data.WithProperties(updatedProperties) : data;
            return hasUpdatedProperties;
        }

        #endregion
    }
}
