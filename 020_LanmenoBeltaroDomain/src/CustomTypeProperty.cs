using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The <see cref="CustomTypeProperty"/> class represents a properties of user defined Types.
    /// </summary>
    public class CustomTypeProperty : DomainItem, IReferenceHolder
    {
        private ITypeReference typeReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTypeProperty" /> class.
        /// </summary>
        public CustomTypeProperty()
            : this("CustomType", Resolver.Get<ITypeReferenceFactory>().CreateCompiled(typeof(string)), "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTypeProperty" /> class.
        /// </summary>
        public CustomTypeProperty(string name, ITypeReference typeReference, string id = null)
            : base(name, id)
        {
            // A property always has a type; null is rejected here, and the default constructor
            // supplies string.
            this.typeReference = typeReference ?? throw new ArgumentNullException(nameof(typeReference));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTypeProperty" /> class.
        /// </summary>
        /// <param name="copyFrom">The component to copy from.</param>
        /// <param name="idMap">A dictionary that will be filled with old-id to new-id mappings.</param>
        private CustomTypeProperty(CustomTypeProperty copyFrom, ref Dictionary<string, string> idMap)
            : base(copyFrom, ref idMap)
        {
            // The type reference is shared with the source rather than copied.
            typeReference = copyFrom.typeReference;
        }

        /// <summary>
        /// Get or sets the Type of this property.
        /// </summary>
        public ITypeReference TypeReference
        {
            get { return typeReference; }
            // Goes through ChangeProperty so the change is raised as a property change rather than
            // a silent assignment.
            set { this.ChangeProperty(ref typeReference, value); }
        }

        /// <summary>
        /// Get the data in the scope of this component.
        /// </summary>
        /// <returns>The data.</returns>
        public ScopedData GetDataInScope()
        {
            // A property exposes no data to expressions, so its scope is always empty.
            return new ScopedData(Enumerable.Empty<IReference>());
        }

        /// <summary>
        /// <see cref="DomainItem.Copy(ref Dictionary{string, string}, string)"/>
        /// </summary>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            // Return a copy
            return new CustomTypeProperty(this, ref idMap);
        }

        IEnumerable<ProcessReference> IReferenceHolder.GetProcessReferences() { return Enumerable.Empty<ProcessReference>(); }
        IEnumerable<ServiceFunctionReference> IReferenceHolder.GetServiceFunctionReferences() { return Enumerable.Empty<ServiceFunctionReference>(); }
        IEnumerable<IReference> IReferenceHolder.GetDataReferences() { return Enumerable.Empty<IReference>(); }
        /// <summary>
        /// The only reference kind a property holds is the custom types found within its type
        /// reference.
        /// </summary>
        IEnumerable<ICustomTypeReference> IReferenceHolder.GetCustomTypeReferences() { return CustomTypeReferenceHelpers.GetCustomTypeReferences(TypeReference); }
        IEnumerable<TypePropertyReference> IReferenceHolder.GetCustomTypePropertyReferences() { return Enumerable.Empty<TypePropertyReference>(); }
        IEnumerable<ServiceReference> IReferenceHolder.GetServiceReferences() { return Enumerable.Empty<ServiceReference>(); }
        ITypeReference IReferenceHolder.GetProcessResultTypeReference() { return null; }

        void IReferenceHolder.UpdateProcessReference(ProcessReference @new, ProcessReference old) { }
        void IReferenceHolder.UpdateServiceFunctionReference(ServiceFunctionReference @new, ServiceFunctionReference old) { }
        void IReferenceHolder.UpdateDataReference(IReference @new, IReference old) { }

        void IReferenceHolder.UpdateCustomTypeReference(ICustomTypeReference @new, ICustomTypeReference old)
        {
            // The update is tried only when the old custom type actually occurs in this property's
            // type; a throwaway register is passed, so any types generated during the update are
            // not kept.
            if (CustomTypeReferenceHelpers.GetCustomTypeReferences(TypeReference).Any(t => t.Equals(old)) &&
                CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(TypeReference, @new, old, TypeRegister.Create(),
                    out var newTypeReference))
            {
                TypeReference = newTypeReference;
            }
        }

        void IReferenceHolder.UpdateCustomTypePropertyReference(TypePropertyReference @new, TypePropertyReference old) { }
        void IReferenceHolder.RemoveNonExistentPropertyReferences(IEnumerable<TypePropertyReference> currentPropertyReferences) { }
        void IReferenceHolder.UpdateServiceReference(ServiceReference @new, ServiceReference old) { }
        void IReferenceHolder.UpdateProcessResultTypeReference(ITypeReference @new, ITypeReference old) { }
    }
}
