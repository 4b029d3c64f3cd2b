using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a function of a service, held as a function property value, for example by
    /// a function that calls it. It keeps the function's parameters and result types, and stays
    /// behind as invalid when the function is removed.
    /// </summary>
    [Serializable]
    public class ServiceFunctionReference : IServiceFunctionReference, ISerializable
    {
        private ServiceFunctionReference(string serviceId, string serviceFunctionId, string serviceFunctionName, string qualifiedPath, ITypeReference parameters, ITypeReference result, bool isValid)
        {
            ServiceId = serviceId;
            ServiceFunctionId = serviceFunctionId;
            ServiceFunctionName = serviceFunctionName;
            QualifiedPath = qualifiedPath;
            Parameters = parameters;
            Result = result;
            IsValid = isValid;
        }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        protected ServiceFunctionReference(SerializationInfo info, StreamingContext context)
        {
            ServiceId = info.GetString("ServiceId");
            ServiceFunctionId = info.GetString("ServiceFunctionId");
            ServiceFunctionName = info.GetString("ServiceFunctionName");
            QualifiedPath = info.GetString("QualifiedPath");
            Parameters = (ITypeReference)info.GetValue("Parameters", typeof(ITypeReference));
            Result = (ITypeReference)info.GetValue("Result", typeof(ITypeReference));
            IsValid = info.GetBoolean("IsValid");
        }

        /// <summary>
        /// The ID of the service that holds the function.
        /// </summary>
        public string ServiceId { get; }

        /// <summary>
        /// The ID of the service function.
        /// </summary>
        public string ServiceFunctionId { get; }

        /// <summary>
        /// The name of the service function.
        /// </summary>
        public string ServiceFunctionName { get; }

        /// <summary>
        /// The qualified path of the service function, by which the reference is found again if
        /// the IDs no longer match.
        /// </summary>
        public string QualifiedPath { get; }

        /// <summary>
        /// The parameters type of the service function.
        /// </summary>
        public ITypeReference Parameters { get; }

        /// <summary>
        /// The result type of the service function.
        /// </summary>
        public ITypeReference Result { get; }

        /// <summary>
        /// Whether the service function exists in the solution.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Creates a valid reference to the given service function.
        /// </summary>
        public static ServiceFunctionReference Create(ServiceFunction serviceFunction)
        {
            return new ServiceFunctionReference(serviceFunction.Parent.Id, serviceFunction.Id, serviceFunction.Name, serviceFunction.QualifiedPath,
                serviceFunction.Parameters, serviceFunction.Result, true);
        }

        /// <summary>
        /// Returns a copy of the reference with the given validity.
        /// </summary>
        public ServiceFunctionReference WithIsValid(bool isValid)
        {
            return new ServiceFunctionReference(ServiceId, ServiceFunctionId, ServiceFunctionName, QualifiedPath, Parameters, Result, isValid);
        }

        /// <summary>
        /// Returns a copy of the reference pointing at the service and function with the given IDs.
        /// </summary>
        internal ServiceFunctionReference WithIds(string serviceId, string serviceFunctionId)
        {
            return new ServiceFunctionReference(serviceId, serviceFunctionId, ServiceFunctionName, QualifiedPath, Parameters, Result, IsValid);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ServiceId", ServiceId);
            info.AddValue("ServiceFunctionId", ServiceFunctionId);
            info.AddValue("ServiceFunctionName", ServiceFunctionName);
            info.AddValue("QualifiedPath", QualifiedPath);
            info.AddValue("Parameters", Parameters, typeof(ITypeReference));
            info.AddValue("Result", Result, typeof(ITypeReference));
            info.AddValue("IsValid", IsValid);
        }
    }
}
