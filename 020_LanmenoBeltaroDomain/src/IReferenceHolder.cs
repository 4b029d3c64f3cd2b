/*
 * Contract for domain items that hold references to processes, service functions, data, custom
 * types, custom type properties, services and a process result type. Each getter is paired with an
 * update that replaces an old reference with a new one. The contract also covers dropping stale
 * property references and reading the data in scope.
 */
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a domain item that can hold references.
    /// </summary>
    internal interface IReferenceHolder
    {
        IEnumerable<ProcessReference> GetProcessReferences();

        IEnumerable<ServiceFunctionReference> GetServiceFunctionReferences();

        IEnumerable<IReference> GetDataReferences();

        IEnumerable<ICustomTypeReference> GetCustomTypeReferences();

        IEnumerable<TypePropertyReference> GetCustomTypePropertyReferences();

        IEnumerable<ServiceReference> GetServiceReferences();

        ITypeReference GetProcessResultTypeReference();

        void UpdateProcessReference(ProcessReference @new, ProcessReference old);

        void UpdateServiceFunctionReference(ServiceFunctionReference @new, ServiceFunctionReference old);

        void UpdateDataReference(IReference @new, IReference old);

        void UpdateCustomTypeReference(ICustomTypeReference @new, ICustomTypeReference old);

        void UpdateCustomTypePropertyReference(TypePropertyReference @new, TypePropertyReference old);

        void RemoveNonExistentPropertyReferences(IEnumerable<TypePropertyReference> currentPropertyReferences);

        void UpdateServiceReference(ServiceReference @new, ServiceReference old);

        void UpdateProcessResultTypeReference(ITypeReference @new, ITypeReference old);

        ScopedData GetDataInScope();
    }
}
