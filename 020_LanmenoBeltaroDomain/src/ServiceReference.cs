using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a service, held as a function property value. It stays behind as invalid
    /// when the service is removed.
    /// </summary>
    [Serializable]
    public class ServiceReference : IServiceReference, ISerializable
    {
        private ServiceReference(string id, string name, string qualifiedPath, bool isValid)
        {
            Id = id;
            Name = name;
            QualifiedPath = qualifiedPath;
            IsValid = isValid;
        }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        protected ServiceReference(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            QualifiedPath = info.GetString("QualifiedPath");
            IsValid = info.GetBoolean("IsValid");
        }

        /// <summary>
        /// The ID of the service.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the service.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The qualified path of the service, by which the reference is found again if the ID no
        /// longer matches.
        /// </summary>
        public string QualifiedPath { get; }

        /// <summary>
        /// Whether the service exists in the solution.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Creates a valid reference to the given service.
        /// </summary>
        public static ServiceReference Create(Service service)
        {
            return new ServiceReference(service.Id, service.Name, service.QualifiedPath, true);
        }

        /// <summary>
        /// Returns a copy of the reference with the given validity.
        /// </summary>
        public ServiceReference WithIsValid(bool isValid)
        {
            return new ServiceReference(Id, Name, QualifiedPath, isValid);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("Name", Name);
            info.AddValue("QualifiedPath", QualifiedPath);
            info.AddValue("IsValid", IsValid);
        }
    }
}
