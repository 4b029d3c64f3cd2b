using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a process, held as a function property value, for example by a function
    /// that runs the process. It keeps the process's parameters and result types, and stays
    /// behind as invalid when the process is removed.
    /// </summary>
    [Serializable]
    public class ProcessReference : IProcessReference, Interfaces.Async.IProcessReference, ISerializable
    {
        private ProcessReference(string id, string name, string qualifiedPath, ITypeReference parameters, ITypeReference result, bool isValid)
        {
            Id = id;
            Name = name;
            QualifiedPath = qualifiedPath;
            Parameters = parameters;
            Result = result;
            IsValid = isValid;
        }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        protected ProcessReference(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            QualifiedPath = info.GetString("QualifiedPath");
            Parameters = (ITypeReference)info.GetValue("Parameters", typeof(ITypeReference));
            Result = (ITypeReference)info.GetValue("Result", typeof(ITypeReference));
            IsValid = info.GetBoolean("IsValid");
        }

        /// <summary>
        /// The ID of the process.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the process.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The qualified path of the process, by which the reference is found again if the ID no
        /// longer matches.
        /// </summary>
        public string QualifiedPath { get; }

        /// <summary>
        /// The parameters type of the process.
        /// </summary>
        public ITypeReference Parameters { get; }

        /// <summary>
        /// The result type of the process.
        /// </summary>
        public ITypeReference Result { get; }

        /// <summary>
        /// Whether the process exists in the solution.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Creates a valid reference to the given process.
        /// </summary>
        public static ProcessReference Create(Process process)
        {
            return new ProcessReference(process.Id, process.Name, process.QualifiedPath, process.Parameters, process.Result, true);
        }

        /// <summary>
        /// Returns a copy of the reference with the given validity.
        /// </summary>
        public ProcessReference WithIsValid(bool isValid)
        {
            return new ProcessReference(Id, Name, QualifiedPath, Parameters, Result, isValid);
        }

        /// <summary>
        /// Returns a copy of the reference pointing at the process with the given ID.
        /// </summary>
        internal ProcessReference WithId(string id)
        {
            return new ProcessReference(id, Name, QualifiedPath, Parameters, Result, IsValid);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("Name", Name);
            info.AddValue("QualifiedPath", QualifiedPath);
            info.AddValue("Parameters", Parameters, typeof(ITypeReference));
            info.AddValue("Result", Result, typeof(ITypeReference));
            info.AddValue("IsValid", IsValid);
        }
    }
}
