using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base class for the items that run a sequence of functions with parameters and a
    /// result, i.e. processes and service events.
    /// </summary>
    public abstract class ProcessBase : FunctionContainer, IReferenceHolder
    {
        private ITypeReference parameters;
        private ITypeReference result;

        /// <summary>
        /// Constructs a new instance of a ProcessBase.
        /// </summary>
        protected ProcessBase(string name, string id = null)
            : base(name, id)
        {
            TypeRegister = TypeRegister.Create();
            ParametersId = IdGenerator.Generate();
            ResultId = IdGenerator.Generate();
        }

        /// <summary>
        /// Constructs a copy of a ProcessBase.
        /// </summary>
        protected ProcessBase(ProcessBase copyFrom, ref Dictionary<string, string> idMap)
            : base(copyFrom, ref idMap)
        {
            // As for components, the copy owns its own register but keeps the generated type ids
            // of the source.
            TypeRegister = TypeRegister.Create();
            TypeRegister.UpdateGeneratedIds(copyFrom.TypeRegister.GeneratedIds);
            ParametersId = IdGenerator.Generate();
            ResultId = IdGenerator.Generate();
            // Registered in the map so that data references to the source's parameters and result
            // are pointed at the copy's.
            idMap.Add(copyFrom.ParametersId, ParametersId);
            idMap.Add(copyFrom.ResultId, ResultId);
            parameters = copyFrom.parameters;
            result = copyFrom.result;
        }

        /// <summary>
        /// Holds the Types generated within this item, such as its parameters and result types.
        /// </summary>
        public TypeRegister TypeRegister { get; }

        /// <summary>
        /// The ID by which data references refer to the parameters.
        /// </summary>
        public string ParametersId { get; }

        /// <summary>
        /// The ID by which the result is referred to.
        /// </summary>
        public string ResultId { get; }

        /// <summary>
        /// The type of the parameters passed in when the item runs, or null if it takes none.
        /// </summary>
        public ITypeReference Parameters
        {
            get { return parameters; }
            set { ChangeProperty(ref parameters, value); }
        }

        /// <summary>
        /// The type of the value the item returns, or null if it returns none.
        /// </summary>
        public ITypeReference Result
        {
            get { return result; }
            set { ChangeProperty(ref result, value); }
        }

        /// <summary>
        /// All functions of the item, including those within the execution paths of other functions.
        /// </summary>
        public IEnumerable<Function> AllFunctions => GetDescendantsOfType<Function>();

        #region IReferenceHolder

        // The parameters and result types are the only references a process holds: the custom
        // types they use.

        IEnumerable<ProcessReference> IReferenceHolder.GetProcessReferences() => Enumerable.Empty<ProcessReference>();

        IEnumerable<ServiceFunctionReference> IReferenceHolder.GetServiceFunctionReferences() => Enumerable.Empty<ServiceFunctionReference>();

        IEnumerable<IReference> IReferenceHolder.GetDataReferences() => Enumerable.Empty<IReference>();

        IEnumerable<ICustomTypeReference> IReferenceHolder.GetCustomTypeReferences()
        {
            return CustomTypeReferenceHelpers.GetCustomTypeReferences(parameters)
                .Concat(CustomTypeReferenceHelpers.GetCustomTypeReferences(result))
                .Distinct(new ICustomTypeReferenceComparer());
        }

        IEnumerable<TypePropertyReference> IReferenceHolder.GetCustomTypePropertyReferences() => Enumerable.Empty<TypePropertyReference>();

        IEnumerable<ServiceReference> IReferenceHolder.GetServiceReferences() => Enumerable.Empty<ServiceReference>();

        ITypeReference IReferenceHolder.GetProcessResultTypeReference() => null;

        void IReferenceHolder.UpdateProcessReference(ProcessReference @new, ProcessReference old) { }

        void IReferenceHolder.UpdateServiceFunctionReference(ServiceFunctionReference @new, ServiceFunctionReference old) { }

        void IReferenceHolder.UpdateDataReference(IReference @new, IReference old) { }

        void IReferenceHolder.UpdateCustomTypeReference(ICustomTypeReference @new, ICustomTypeReference old)
        {
            if (CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(parameters, @new, old, TypeRegister, out var updatedParameters))
            {
                Parameters = updatedParameters;
            }
            if (CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(result, @new, old, TypeRegister, out var updatedResult))
            {
                Result = updatedResult;
            }
        }

        void IReferenceHolder.UpdateCustomTypePropertyReference(TypePropertyReference @new, TypePropertyReference old) { }

        void IReferenceHolder.RemoveNonExistentPropertyReferences(IEnumerable<TypePropertyReference> currentPropertyReferences) { }

        void IReferenceHolder.UpdateServiceReference(ServiceReference @new, ServiceReference old) { }

        void IReferenceHolder.UpdateProcessResultTypeReference(ITypeReference @new, ITypeReference old) { }

        ScopedData IReferenceHolder.GetDataInScope()
        {
            return new ScopedData(DataOutputBuilder.GetDataInScope(this));
        }

        #endregion
    }
}
